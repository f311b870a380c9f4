/*
 * Evaluates the first argument and compares the result with the second. It returns
 * UnitTestResult(flag, output, expected), where the flag is logical true or false.
 */
#nullable disable
using System.Collections.Generic;

namespace Pelvetro.Engine;

internal class UnitTestFunction : CodeFunctionBase
{
    public UnitTestFunction()
        : base(NamesCode.UnitTest)
    {
    }

    protected override IEnumerable<MathOnlyObj> GetTypes()
    {
        yield return new MathOnlyObj(NamesTypes.Object);
        yield return new MathOnlyObj(NamesTypes.Object);
        yield return new MathOnlyObj(NamesTypes.Void);
    }

    public override MathInfo Execute(MathInfo exprInfo, MathBindingList bindings, MathContext context, DetailBuilder details)
    {
        if (exprInfo.ParameterCount != 2)
        {
            context.AddError(new ErrorMessage("The UnitTest function must have two parameters."));
            return null;
        }

        MathInfo expectedResult = exprInfo.Parameter(2);
        MathInfo testExpr = exprInfo.Parameter(1);

        // A null build is replaced by CodeNull, so the output slot is never null and can be
        // compared.
        MathInfo output = context.Builder.Build(testExpr, bindings, context, details) ?? Predefined.CodeNull;
        // The comparison uses IsSameAs on the expected value against the output.
        MathInfo successFlag = expectedResult.IsSameAs(output) ? Predefined.LogicTrue : Predefined.LogicFalse;

        var exprInfoResult = new MathInfo(
            NamesCode.UnitTestResult,
            MathCommon.GetParameters(successFlag, output, expectedResult),
            null,
            Predefined.TypeVoid,
            context.TypeComparer);

        return exprInfoResult;
    }
}
