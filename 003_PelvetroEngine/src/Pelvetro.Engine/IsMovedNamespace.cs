/*
 * Returns logical true only when the single argument is data and the executable, settings and
 * regions comparer includes it. Every other case returns false.
 */
#nullable disable
using System.Collections.Generic;

namespace Pelvetro.Engine;

public class IsMovedNamespaceFunction : FunctionBase
{
    public IsMovedNamespaceFunction()
        : base(NamesInternal.IsMovedNamespace)
    {
    }

    protected override IEnumerable<MathOnlyObj> GetTypes()
    {
        // The argument type is Object and the result type is Bool.
        yield return new MathOnlyObj(NamesTypes.Object);
        yield return new MathOnlyObj(NamesTypes.Bool);
    }

    public override MathInfo Execute(MathInfo exprInfo, MathBindingList bindings, MathContext context, DetailBuilder details)
    {
        if (exprInfo.ParameterCount != 1)
        {
            context.AddError(new ErrorMessage("The IsMovedNamespace function must have one parameter."));
            return null;
        }

        MathInfo expr = exprInfo.Parameter(1);
        // Any expression that is not data is false without consulting the comparer.
        if (!expr.IsData)
        {
            return Predefined.LogicFalse;
        }

        var comparer = new CompareExecutableAndSettingsAndRegions(context.TypeComparer);
        // The comparer checks a SymComparerItem wrapping the expression. It uses the same comparer
        // class that ToData and Execute use for moving namespaces.
        var symtypes = new SymComparerItem(expr);
        if (!comparer.IsIncluded(symtypes))
        {
            return Predefined.LogicFalse;
        }

        return Predefined.LogicTrue;
    }
}
