/*
 * Tests whether the first argument appears in the current document's reference list and returns
 * the logical true or false value. Exactly two arguments are required. Otherwise an error is
 * reported and null is returned.
 */
using System.Collections.Generic;
using Pelvetro.DataController;
using Pelvetro.Engine;

namespace Pelvetro.WPF;

class IsInReferenceListFunction : FunctionBase
{
    public IsInReferenceListFunction()
        : base(NamesInternal.IsInReferenceList) { }

    protected override IEnumerable<MathOnlyObj> GetTypes()
    {
        yield return new MathOnlyObj(NamesTypes.Object);
        yield return new MathOnlyObj(NamesTypes.Setting);
        yield return new MathOnlyObj(NamesTypes.Bool);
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
                    "The IsInReferenceList call must have two parameters."
                )
            );
            return null;
        }

        MathInfo reference = exprInfo.Parameter(1);

        // The data provider is cast to IContentEditor, so this throws InvalidCastException for a
        // provider without that interface. The argument is wrapped in a new MathOnlyObj before the
        // lookup.
        if (((IContentEditor)context.DataProvider).Doc.DocumentReferenceList.HasReference(new MathOnlyObj(reference)))
        {
            return Predefined.LogicTrue;
        }

        return Predefined.LogicFalse;
    }
}
