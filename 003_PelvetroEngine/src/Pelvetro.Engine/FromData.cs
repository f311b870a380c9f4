/*
 * Applies MathInfo.MoveNamespaceUp to the single argument and then, recursively, to each of its
 * subexpressions, rebuilding every node from its processed parameters.
 */
#nullable disable
using System.Collections.Generic;

namespace Pelvetro.Engine;

public class FromDataFunction : FunctionBase
{
    public FromDataFunction()
        : base(NamesInternal.FromData)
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
            context.AddError(new ErrorMessage("The FromData function must have one parameter."));
            return null;
        }

        return MoveNamespaceUp(exprInfo.Parameter(1));
    }

    /// <summary>
    /// Moves this node up first, then processes each parameter of the moved node. If a recursive
    /// call returns null, the original parameter is kept in that slot.
    /// </summary>
    private static MathInfo MoveNamespaceUp(MathInfo expr)
    {
        MathInfo result = MathInfo.MoveNamespaceUp(expr);
        bool atLeastOne = false;
        var parameters = new List<MathInfo>();
        foreach (MathInfo param in result.Parameters)
        {
            MathInfo newParam = MoveNamespaceUp(param);
            if (newParam != null)
            {
                parameters.Add(newParam);
                atLeastOne = true;
            }
            else
            {
                parameters.Add(param);
            }
        }

        // atLeastOne stays false only when every recursive call returned null or there were no
        // parameters. In that case the moved node is returned without calling Replace.
        if (!atLeastOne)
        {
            return result;
        }

        return result.Replace(parameters);
    }
}
