/*
 * Makes repeated leaf terms of an expression distinguishable, and converts them back.
 * ConvertToUniqueExpr walks the tree with one shared dictionary, so a leaf already seen anywhere
 * in the walk is wrapped with the hidden Unique name and a counter. ConvertFromUniqueExpr removes
 * those wrappers. Both rebuild a node only when one of its children changed.
 */
using MathCommon;
using System.Collections.Generic;

namespace Zenlavik.Engine
{
    public static class UniqueExpr
    {
        public static readonly int RE_HiddenUniqueID = MathCommon.NameList.RegisterName("Unique", "");

        public static MathInfo ConvertToUniqueExpr(MathInfo exprInfo, ITypeComparer typeComparer)
        {
            // One dictionary serves the whole walk, so counts are kept per distinct leaf across
            // the tree, not per parent. The root itself is never wrapped.
            var termList = new Dictionary<MathInfo, int>();
            return BuildUniqueTerms(exprInfo, termList, typeComparer);
        }

        public static MathInfo ConvertFromUniqueExpr(MathInfo exprInfo)
        {
            var expr = exprInfo;
            // A wrapper is replaced by its first parameter, the original leaf, which drops the
            // counter before the walk continues.
            if (expr.NameID == RE_HiddenUniqueID)
                expr = expr.Parameter(1);

            bool changed = false;
            List<MathInfo> parameters = new List<MathInfo>();
            foreach (MathInfo p in expr.Parameters)
            {
                var newParam = ConvertFromUniqueExpr(p);
                if (!ReferenceEquals(newParam, p))
                    changed = true;
                parameters.Add(newParam);
            }

            if (changed)
                expr = expr.Replace(parameters);

            return expr;
        }

        private static MathInfo BuildUniqueTerms(MathInfo exprInfo, Dictionary<MathInfo, int> termList, ITypeComparer typeComparer)
        {
            bool changed = false;
            List<MathInfo> parameters = new List<MathInfo>();
            foreach (MathInfo p in exprInfo.Parameters)
            {
                if (p.ParameterCount == 0)
                {
                    if (!termList.ContainsKey(p))
                    {
                        termList.Add(p, 0);
                        parameters.Add(p);
                    }
                    else
                    {
                        // Second and later occurrences get the current count, starting at 0. In
                        // f(x, g(x), x), the first x stays plain, the next becomes Unique(x, 0)
                        // and the last becomes Unique(x, 1).
                        var pars = MathCommon.GetParameters(p, MathCommon.NewNumber(termList[p], typeComparer));
                        MathInfo paramInfo = new MathInfo(RE_HiddenUniqueID, pars, null, p.ExpressionType, typeComparer);
                        termList[p]++;
                        parameters.Add(paramInfo);
                        changed = true;
                    }
                }
                else
                {
                    MathInfo newParam = BuildUniqueTerms(p, termList, typeComparer);
                    if (newParam.ID != p.ID)
                        changed = true;
                    parameters.Add(newParam);
                }
            }

            if (changed)
                return exprInfo.ReplaceParameterAndType(parameters, exprInfo.ExpressionType);

            return exprInfo;
        }
    }
}
