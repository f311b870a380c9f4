/*
 * Passes its three arguments unevaluated to VariableFunctions.Substitute and returns the result as
 * it comes. Unlike LambdaAbstraction, nothing is built before or after the substitution.
 */
#nullable disable
using System.Collections.Generic;

namespace Pelvetro.Engine;

internal class SubstituteFunction : CodeFunctionBase
{
    public SubstituteFunction()
        : base(NamesInternal.Substitute)
    {
    }

    protected override IEnumerable<MathOnlyObj> GetTypes()
    {
        // Four entries: U, then Object twice, then U. The first entry and the last entry share one
        // registered name.
        int nameId = MathCommon.NameList.RegisterName("U", "Variables");
        yield return new MathOnlyObj(nameId);
        yield return new MathOnlyObj(NamesTypes.Object);
        yield return new MathOnlyObj(NamesTypes.Object);
        yield return new MathOnlyObj(nameId);
    }

    public override MathInfo Execute(MathInfo exprInfo, MathBindingList bindings, MathContext context, DetailBuilder details)
    {
        if (exprInfo.ParameterCount != 3)
        {
            context.AddError(new ErrorMessage("The Substitute function call must have three parameters."));
            return null;
        }

        MathInfo expressionWithVariable = exprInfo.Parameter(1);
        MathInfo sourceExpr = exprInfo.Parameter(2);
        MathInfo destinationExpr = exprInfo.Parameter(3);

        // Parameters are passed in order (expression with the variable, source, destination), with
        // the context's type comparer.
        var result = VariableFunctions.Substitute(
            expressionWithVariable,
            sourceExpr,
            destinationExpr,
            context.TypeComparer);

        return result;
    }
}
