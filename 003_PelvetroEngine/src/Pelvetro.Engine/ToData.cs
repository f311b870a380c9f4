/*
 * Moves the symbols that CompareExecutableAndSettingsAndRegions selects into the data namespace
 * for the single argument. Execute reverses this with FromDataNamespace, using the same comparer.
 */
#nullable disable
using System.Collections.Generic;

namespace Pelvetro.Engine;

public class ToDataFunction : FunctionBase
{
    public ToDataFunction()
        : base(NamesInternal.ToData)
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
            context.AddError(new ErrorMessage("The ToData function must have one parameter."));
            return null;
        }

        // The comparer decides which symbols are moved. The converted argument is returned without
        // being built.
        var comparer = new CompareExecutableAndSettingsAndRegions(context.TypeComparer);
        return exprInfo.Parameter(1).ToDataNamespace(comparer);
    }
}
