/*
 * Runs an expression that was passed as data. Execute removes a Highlight wrapper, moves the
 * executable, settings and region symbols out of the data namespace, and turns the result into an
 * executable expression. It then builds that expression with no bindings. A result that is null or
 * has the same ID as its input comes back as null.
 */
#nullable disable
using System.Collections.Generic;

namespace Pelvetro.Engine;

internal class ExecuteFunction : CodeFunctionBase
{
    public ExecuteFunction()
        : base(NamesInternal.Execute)
    {
    }

    protected override IEnumerable<MathOnlyObj> GetTypes()
    {
        // The same registered name is yielded for both type entries, so the two entries refer to
        // one name.
        int nameId = MathCommon.NameList.RegisterName("U", "Variables");
        yield return new MathOnlyObj(nameId);
        yield return new MathOnlyObj(nameId);
    }

    public override MathInfo Execute(MathInfo exprInfo, MathBindingList bindings, MathContext context, DetailBuilder details)
    {
        if (exprInfo.ParameterCount != 1)
        {
            context.AddError(new ErrorMessage("The Execute function must have one parameter."));
            return null;
        }

        MathInfo exprToExecute = exprInfo.Parameter(1);

        // If Execute is called with an input expression that is highlighted, remove the highlight before
        // executing the expression.
        if (exprToExecute.NameID == NamesSettings.Highlight && exprToExecute.ParameterCount == 1)
        {
            exprToExecute = exprToExecute.Parameter(1);
        }

        // This comparer decides which symbols FromDataNamespace moves back. The move has to happen
        // before BuildExecutableExpr sees the expression.
        ISymComparer comparer = new CompareExecutableAndSettingsAndRegions(context.TypeComparer);
        exprToExecute = exprToExecute.FromDataNamespace(comparer);
        exprToExecute = ExprBuilder.BuildExecutableExpr(exprToExecute, context);

        // Null bindings mean the expression is built without the caller's bindings.
        MathInfo result = context.Builder.Build(exprToExecute, null, context, details);

        // A result with the input's ID counts as no progress and is reported as null.
        if (result != null && result.ID == exprToExecute.ID)
        {
            result = null;
        }

        return result;
    }
}
