/*
 * Test functions that check whether an autocomplete entry fits the types at a location inside an
 * expression. The three subclasses differ only in the AutocompleteListMode they set. Execute
 * resolves the location and validates the entry. It then returns a List whose items are a True or
 * False flag, followed by the built expression, the required type and its instance lists when they
 * exist, run through type inference.
 */
#nullable disable

namespace Pelvetro.Engine;

internal abstract class TypeCompatibleBase : FunctionBase
{
    /// <summary>
    /// Set by each subclass constructor and passed to TypeCompatibleInfo.
    /// </summary>
    protected AutocompleteListMode exprMode;

    public TypeCompatibleBase(int nameId)
        : base(nameId)
    {
    }

    public override MathInfo Execute(MathInfo exprInfo, MathBindingList bindings, MathContext context, DetailBuilder details)
    {
        if (exprInfo.ParameterCount != 3)
        {
            context.AddError(new ErrorMessage("This function must have three parameters."));
            return null;
        }

        MathInfo expr = exprInfo.Parameter(1);
        // Parameter 2 is an At expression that must resolve to a subexpression of parameter 1.
        // Otherwise the error is recorded and null is returned.
        var location = MathLocation.CreateFromAtExpr(exprInfo.Parameter(2));
        if (location.Get(expr) == null)
        {
            context.AddError(new ErrorMessage("Invalid location"));
            return null;
        }

        var typeInfo = new TypeCompatibleInfo(expr, location, exprMode, context.TypeComparer);

        MathInfo autoListExpr = exprInfo.Parameter(3);

        var autoList = new AutocompleteEntry(autoListExpr);
        // The flag is always the first item. Later items appear only when present, so their
        // positions shift when one is missing.
        var code = new MathOnlyObj(NamesCode.List);
        if (typeInfo.ValidateTypes(autoList, context.TypeComparer))
        {
            code.Add(new MathOnlyObj(NamesLogic.True));
        }
        else
        {
            code.Add(new MathOnlyObj(NamesLogic.False));
        }

        // BuiltExpression and RequiredType are read from the entry after ValidateTypes has run.
        if (autoList.BuiltExpression != null)
        {
            code.Add(autoList.BuiltExpression);
        }

        if (autoList.RequiredType != null)
        {
            code.Add(new MathOnlyObj(autoList.RequiredType));

            if (autoList.RequiredType.Properties != null)
            {
                foreach (IProperty property in autoList.RequiredType.Properties)
                {
                    // Only properties that are MathInfoProperty and whose expression is headed by
                    // InstanceList are appended.
                    if (property is MathInfoProperty property2 && property2.Expression.NameID == NamesCore.InstanceList)
                    {
                        code.Add(new MathOnlyObj(property2.Expression));
                    }
                }
            }
        }

        // The assembled list is passed through TypeInferencer.Inference before it is returned.
        MathInfo result = TypeInferencer.Inference(code, context.TypeComparer);
        return result;
    }
}

internal class TypeCompatibleExpressionFunction : TypeCompatibleBase
{
    public TypeCompatibleExpressionFunction()
        : base(MathCommon.NameList.RegisterName("TypeCompatibleExpression", "Test"))
    {
        exprMode = AutocompleteListMode.Expression;
    }
}

internal class TypeCompatibleSpaceFunction : TypeCompatibleBase
{
    public TypeCompatibleSpaceFunction()
        : base(MathCommon.NameList.RegisterName("TypeCompatibleSpace", "Test"))
    {
        exprMode = AutocompleteListMode.Space;
    }
}

internal class TypeCompatibleCtrlSpaceFunction : TypeCompatibleBase
{
    public TypeCompatibleCtrlSpaceFunction()
        : base(MathCommon.NameList.RegisterName("TypeCompatibleCtrlSpace", "Test"))
    {
        exprMode = AutocompleteListMode.CtrlSpace;
    }
}
