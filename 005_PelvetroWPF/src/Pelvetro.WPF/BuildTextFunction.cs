/*
 * Builds a styled text expression from two arguments. The name of the first argument becomes the
 * text, and the second argument is attached as a stylesheet class. The built expression then goes
 * through type inference before it is returned.
 */
using System.Collections.Generic;
using Pelvetro.Engine;

namespace Pelvetro.WPF;

class BuildTextFunction : FunctionBase
{
    public BuildTextFunction()
        : base(NamesInternal.BuildText) { }

    protected override IEnumerable<MathOnlyObj> GetTypes()
    {
        yield return new MathOnlyObj(NamesTypes.Object);
        yield return new MathOnlyObj(NamesTypes.ClassName);
        yield return new MathOnlyObj(NamesTypes.Text);
    }

    public override MathInfo Execute(
        MathInfo exprInfo,
        MathBindingList bindings,
        MathContext context,
        DetailBuilder details
    )
    {
        if (exprInfo.ParameterCount != 2)
        {
            context.AddError(
                new ErrorMessage(
                    "The BuildText function must have two parameters."
                )
            );
            return null;
        }

        // Parameters are indexed from 1, so the two arguments that were checked above are
        // Parameter(1) and Parameter(2).
        MathInfo what = exprInfo.Parameter(1);
        MathInfo className = exprInfo.Parameter(2);

        MathOnlyObj styleSheetClass = new MathOnlyObj(NamesStyleSheets.Class);
        styleSheetClass.Add(new MathOnlyObj(className));
        // Only the NameID of the first argument is read, so its own parameters are dropped. For
        // example, an argument foo(x) produces text from the name "foo" alone.
        MathOnlyObj expr = MathCommon.BuildText(
            MathCommon.NameList.GetName(what.NameID),
            styleSheetClass
        );
        return TypeInferencer.Inference(expr, context.TypeComparer);
    }
}
