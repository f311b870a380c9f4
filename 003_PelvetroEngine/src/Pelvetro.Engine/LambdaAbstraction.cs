/*
 * Takes three arguments: a declaration, an id and an expression. It builds the declaration and the
 * expression under the current bindings, substitutes with VariableFunctions.Substitute, and then
 * builds the result once more.
 */
#nullable disable
using System.Collections.Generic;

namespace Pelvetro.Engine;

internal class LambdaAbstractionFunction : CodeFunctionBase
{
    public LambdaAbstractionFunction()
        : base(NamesInternal.LambdaAbstraction)
    {
    }

    protected override IEnumerable<MathOnlyObj> GetTypes()
    {
        // Four entries in the pattern U, V, U, V. The result entry repeats the name of the first
        // entry.
        int nameIdU = MathCommon.NameList.RegisterName("U", "Variables");
        int nameIdV = MathCommon.NameList.RegisterName("V", "Variables");
        yield return new MathOnlyObj(nameIdU);
        yield return new MathOnlyObj(nameIdV);
        yield return new MathOnlyObj(nameIdU);
        yield return new MathOnlyObj(nameIdV);
    }

    public override MathInfo Execute(MathInfo exprInfo, MathBindingList bindings, MathContext context, DetailBuilder details)
    {
        if (exprInfo.ParameterCount != 3)
        {
            context.AddError(new ErrorMessage("The LambdaAbstraction function call must have three parameters."));
            return null;
        }

        MathInfo declaration = exprInfo.Parameter(1);
        MathInfo id = exprInfo.Parameter(2);
        MathInfo expressionToSubstitute = exprInfo.Parameter(3);

        // A null from the builder means the input is used unbuilt. Both inputs are built before
        // substitution, so the substitution works on evaluated forms.
        MathInfo builtDeclaration = context.Builder.Build(declaration, bindings, context, details) ?? declaration;
        MathInfo builtExpressionToSubstitute = context.Builder.Build(expressionToSubstitute, bindings, context, details) ?? expressionToSubstitute;

        // Arguments are passed in the same order that SubstituteFunction passes its three
        // parameters: id first, then the declaration, then the expression.
        MathInfo substedExpr = VariableFunctions.Substitute(id, builtDeclaration, builtExpressionToSubstitute, context.TypeComparer);

        // There is no fallback here, unlike the two builds above, so whatever this build returns
        // is the function's result.
        substedExpr = context.Builder.Build(substedExpr, bindings, context, details);

        return substedExpr;
    }
}
