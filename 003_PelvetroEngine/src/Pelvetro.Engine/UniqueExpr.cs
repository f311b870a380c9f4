/*
 * Marks repeated leaf terms so that identical terms can be told apart, and removes those marks
 * again. ConvertToUniqueExpr tracks the leaves it has seen in a dictionary and wraps each repeat
 * as Unique(term, counter). ConvertFromUniqueExpr strips every wrapper and returns the original
 * term.
 */
#nullable disable
using System.Collections.Generic;

namespace Pelvetro.Engine;

public static class UniqueExpr
{
    /// <summary>
    /// The hidden wrapper name is registered with an empty namespace string.
    /// </summary>
    public static readonly int RE_HiddenUniqueID = MathCommon.NameList.RegisterName("Unique", "");

    public static MathInfo ConvertToUniqueExpr(MathInfo exprInfo, ITypeComparer typeComparer)
    {
        // A new dictionary for each call means counters start over for every conversion.
        var termList = new Dictionary<MathInfo, int>();
        MathInfo result = BuildUniqueTerms(exprInfo, termList, typeComparer);

        return result;
    }

    /// <summary>
    /// Unwraps a top-level wrapper to its first parameter and then recurses through the parameters.
    /// The node is rebuilt only when some child came back as a different reference.
    /// </summary>
    public static MathInfo ConvertFromUniqueExpr(MathInfo exprInfo)
    {
        MathInfo ui = exprInfo;
        if (ui.NameID == RE_HiddenUniqueID)
        {
            ui = ui.Parameter(1);
        }

        bool changed = false;
        var plist = new List<MathInfo>();
        foreach (MathInfo param in ui.Parameters)
        {
            MathInfo newParam = ConvertFromUniqueExpr(param);
            if (!ReferenceEquals(newParam, param))
            {
                changed = true;
            }

            plist.Add(newParam);
        }

        if (changed)
        {
            ui = ui.Replace(plist);
        }

        return ui;
    }

    /// <summary>
    /// Only leaf parameters are tracked, and the root itself is never wrapped. For f(x, x, x), the
    /// first x stays and is recorded as 0. The second becomes Unique(x, 0) and the count moves to
    /// 1. The third becomes Unique(x, 1). Repeats are detected by the dictionary's equality on
    /// MathInfo.
    /// </summary>
    private static MathInfo BuildUniqueTerms(MathInfo exprInfo, Dictionary<MathInfo, int> termList, ITypeComparer typeComparer)
    {
        bool changed = false;
        var plist = new List<MathInfo>();
        foreach (MathInfo param in exprInfo.Parameters)
        {
            if (param.ParameterCount == 0)
            {
                if (!termList.TryGetValue(param, out int id))
                {
                    termList.Add(param, 0);
                    plist.Add(param);
                }
                else
                {
                    IEnumerable<MathInfo> term = MathCommon.GetParameters(param, MathCommon.NewNumber(id, typeComparer));
                    MathInfo idTerm = new MathInfo(RE_HiddenUniqueID, term, null, param.ExpressionType, typeComparer);

                    termList[param] = ++id;

                    plist.Add(idTerm);
                    changed = true;
                }
            }
            else
            {
                MathInfo param2 = BuildUniqueTerms(param, termList, typeComparer);
                // A change in a child is detected by comparing IDs.
                if (param2.ID != param.ID)
                {
                    changed = true;
                }

                plist.Add(param2);
            }
        }

        if (changed)
        {
            // Rebuilds the node with the new parameters and keeps its own expression type.
            return exprInfo.ReplaceParameterAndType(plist, exprInfo.ExpressionType);
        }

        return exprInfo;
    }
}
