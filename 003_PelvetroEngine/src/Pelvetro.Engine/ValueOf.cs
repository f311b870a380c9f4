/*
 * Builds its single argument, and then builds that result a second time with the same bindings and
 * context.
 */
#nullable disable
using System.Collections.Generic;

namespace Pelvetro.Engine;

internal class ValueOfFunction : CodeFunctionBase
{
    public ValueOfFunction()
        : base(NamesInternal.ValueOf)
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
            context.AddError(new ErrorMessage("The ValueOf function call must have one parameters."));
            return null;
        }

        var expr = exprInfo.Parameter(1);
        var middle = context.Builder.Build(expr, bindings, context, details);
        // The second build evaluates whatever the first build produced, so an argument that
        // evaluates to another expression is evaluated once more.
        var result = context.Builder.Build(middle, bindings, context, details);
        return result;
    }
}
