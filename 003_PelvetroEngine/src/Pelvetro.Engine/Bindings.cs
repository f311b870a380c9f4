/*
 * Builds a code list of equalities from the current bindings, one for each bound variable. Each
 * equality pairs the variable, moved into the data namespace, with the value it is bound to.
 * Execute checks that there are no arguments, GetBindings yields the equalities lazily, and
 * MathCommon.NewCodeList collects them into the result.
 */
#nullable disable
using System.Collections.Generic;

namespace Pelvetro.Engine;

internal class BindingsFunction : CodeFunctionBase
{
    public BindingsFunction()
        : base(NamesCode.Bindings)
    {
    }

    protected override IEnumerable<MathOnlyObj> GetTypes()
    {
        yield return new MathOnlyObj(NamesTypes.Object);
    }

    public override MathInfo Execute(MathInfo exprInfo, MathBindingList bindings, MathContext context, DetailBuilder details)
    {
        // Any argument at all is an error, which is recorded on the context before null is
        // returned.
        if (exprInfo.ParameterCount != 0)
        {
            context.AddError(new ErrorMessage("The Bindings function must have zero parameters."));
            return null;
        }

        IEnumerable<MathInfo> list = GetBindings(bindings, context.TypeComparer);

        var result = MathCommon.NewCodeList(list, context.TypeComparer);

        return result;
    }

    /// <summary>
    /// A null binding list yields nothing, so Execute then returns an empty code list.
    /// </summary>
    private static IEnumerable<MathInfo> GetBindings(MathBindingList bindings, ITypeComparer typeComparer)
    {
        if (bindings != null)
        {
            foreach (MathInfo variableExpr in bindings.Keys)
            {
                MathBindingBase binding = bindings.Lookup(variableExpr);

                // The variable is converted twice, once for the Variables namespace and once for
                // VariableArrays, so that either kind of bound variable ends up in data form.
                var nsCompare = new CompareNamespace("Variables");
                MathInfo dataVariableExpr = variableExpr.ToDataNamespace(nsCompare);

                nsCompare = new CompareNamespace("VariableArrays");
                dataVariableExpr = dataVariableExpr.ToDataNamespace(nsCompare);

                // Each equality is Equal(variable, value), typed Bool.
                MathInfo output = new MathInfo(
                    NamesLogic.Equal,
                    MathCommon.GetParameters(dataVariableExpr, binding.Value),
                    null,
                    Predefined.TypeBool,
                    typeComparer);

                yield return output;
            }
        }
    }
}
