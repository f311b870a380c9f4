/*
 * Finds the quick-access subexpressions inside indexed expressions and keeps them as a set that is
 * replaced only when its contents change. Update walks every indexer item's expression and wraps
 * each found subexpression, together with its indexer item, in a QuickAccessItem. It then compares
 * the new set with the stored one through the item's Equals and GetHashCode.
 */
using System;
using System.Collections.Generic;
using Pelvetro.Engine;

namespace Pelvetro.DataController
{
    public class QuickAccessItem
    {
        public Engine.ExprIndexerItem IndexerItem {get; set;}
        public MathOnlyObj Expression {get; set;}

        public QuickAccessItem(MathOnlyObj expression, Engine.ExprIndexerItem indexerItem)
        {
            IndexerItem = indexerItem;
            Expression = expression;
        }

        /// <summary>
        /// Adds the container ID hash to the inferencing hashes of both expressions, the same three
        /// parts that Equals compares, so equal items land in the same HashSet bucket.
        /// </summary>
        public override int GetHashCode()
        {
            return IndexerItem.ContainerId.GetHashCode() + IndexerItem.MathOnly.GetHashCodeForInferencing() + Expression.GetHashCodeForInferencing();
        }

        public override bool Equals(object obj)
        {
            if (obj is QuickAccessItem item)
            {
                if (item.IndexerItem.ContainerId != IndexerItem.ContainerId) return false;
                if (!item.IndexerItem.MathOnly.IsSameAs(IndexerItem.MathOnly)) return false;
                if (!Expression.IsSameAs(item.Expression)) return false;
            }
            return true;
        }
    }

    public class QuickAccessList
    {
        private HashSet<QuickAccessItem> quickAccessList = new HashSet<QuickAccessItem>();

        public IEnumerable<QuickAccessItem> Items {get {return quickAccessList;}}

        /// <summary>
        /// Returns true and swaps in the new set when any item was added or dropped; otherwise the
        /// old set object is kept. Example: stored {A, B} and found {B, C} give changes {C, A}, so
        /// the stored set becomes {B, C} and the method returns true.
        /// </summary>
        public bool Update(IEnumerable<Engine.ExprIndexerItem> list)
        {
            HashSet<QuickAccessItem> updatedList = new HashSet<QuickAccessItem>();
            foreach (Engine.ExprIndexerItem indexerItem in list)
            {
                foreach (MathOnlyObj expression in GetQuickAccessObjects(indexerItem.MathOnly))
                {
                    // ClearHighlight runs on the new MathOnlyObj built from the found expression,
                    // not on the expression held by the indexer item.
                    MathOnlyObj clone = new MathOnlyObj(expression);
                    clone.ClearHighlight();
                    updatedList.Add(new QuickAccessItem(clone, indexerItem));
                }
            }
            HashSet<QuickAccessItem> changes = new HashSet<QuickAccessItem>();
            foreach (QuickAccessItem item in updatedList)
            {
                if (!quickAccessList.Contains(item)) changes.Add(item);
            }
            foreach (QuickAccessItem item in quickAccessList)
            {
                if (!updatedList.Contains(item)) changes.Add(item);
            }
            if (changes.Count > 0) quickAccessList = updatedList;
            return changes.Count > 0;
        }

        /// <summary>
        /// Depth-first search that yields a node named NamesCore.QuickAccessList without looking
        /// inside it. Any other node is searched through each of its parameters in order.
        /// </summary>
        private static IEnumerable<MathOnlyObj> GetQuickAccessObjects(MathOnlyObj expr)
        {
            if (expr.NameID == NamesCore.QuickAccessList)
            {
                yield return expr;
            }
            else
            {
                foreach (MathOnlyObj parm in expr)
                {
                    foreach (MathOnlyObj found in GetQuickAccessObjects(parm)) yield return found;
                }
            }
        }
    }
}
