/*
 * Pairs an expression with the Guid of its container and finds the subexpressions carrying a given
 * NameID. The search is a depth-first walk of the tree in parameter order.
 */
using System;
using System.Collections.Generic;

namespace Pelvetro.Engine
{
    public class ExprIndexerItem
    {
        public MathOnlyObj MathOnly;
        public Guid ContainerId;

        public ExprIndexerItem(MathOnlyObj expr, Guid id)
        {
            MathOnly = expr;
            ContainerId = id;
        }
        
        public IEnumerable<MathOnlyObj> GetExpressionsByNameID(int nameId)
        {
            return GetExpressionsByNameID(MathOnly, nameId);
        }
        private static IEnumerable<MathOnlyObj> GetExpressionsByNameID(MathOnlyObj expr, int nameId)
        {
            // A matching node is yielded without searching its parameters, so searching Add(Add(a,
            // b), c) for Add yields only the outer Add.
            if (expr.NameID == nameId)
            {
                yield return expr;
            }
            else
            {
                foreach (MathOnlyObj param in expr)
                {
                    foreach (MathOnlyObj expr2 in GetExpressionsByNameID(param, nameId))
                    {
                        yield return expr2;
                    }
                }
            }
        }
    }
}
