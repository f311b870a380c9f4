/*
 * Runs a single build step on the one argument through BuildStep. Unlike Execute, it does not
 * remove a highlight or move symbols out of the data namespace. A result with the same ID as the
 * built input is returned as null.
 */
#nullable disable
using System.Collections.Generic;

namespace Pelvetro.Engine;

internal class ExecuteStepFunction : CodeFunctionBase
{
    public ExecuteStepFunction()
        : base(NamesInternal.ExecuteStep)
    {
    }

    protected override IEnumerable<MathOnlyObj> GetTypes()
    {
        int nameId = MathCommon.NameList.RegisterName("U", "Variables");
        yield return new MathOnlyObj(nameId);
        yield return new MathOnlyObj(nameId);
    }

    public override MathInfo Execute(MathInfo exprInfo, MathBindingList bindings, MathContext context, DetailBuilder details)
    {
        if (exprInfo.ParameterCount != 1)
        {
            context.AddError(new ErrorMessage("The ExecuteStep function must have one parameter."));
            return null;
        }

        MathInfo exprToExecute = exprInfo.Parameter(1);

        exprToExecute = ExprBuilder.BuildExecutableExpr(exprToExecute, context);

        // BuildStep gets null bindings, like Build in Execute.
        MathInfo result = context.Builder.BuildStep(exprToExecute, null, context, details);

        // Same-ID check as in Execute: an unchanged expression returns null.
        if (result != null && result.ID == exprToExecute.ID)
        {
            result = null;
        }

        return result;
    }
}
