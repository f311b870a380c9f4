/*
 * Pairs each old display object with the one that replaces it, and finds the replacement for a
 * given old object by reference identity.
 */
using System.Collections.Generic;

namespace Pelvetro.VisualDisplay
{
    public class MathOffset
    {
        public MathDispObj OldItem;
        public MathDispObj NewItem;

        public MathOffset(MathDispObj oldItem, MathDispObj newItem)
        {
            OldItem = oldItem;
            NewItem = newItem;
        }
    }
    /// <summary>
    /// Searches linearly and returns the first matching pair, or null when there is none.
    /// </summary>
    public class OffsetCollection : List<MathOffset>
    {
        private MathOffset LookupMatchesOldItem(MathDispObj oldItem)
        {
            foreach (var store in this)
            {
                // Compares by reference, so equal but distinct objects do not match.
                if (ReferenceEquals(oldItem, store.OldItem))
                {
                    return store;
                }
            }
            return null;
        }

        public MathDispObj Lookup(MathDispObj oldItem)
        {
            var offset = LookupMatchesOldItem(oldItem);
            return offset?.NewItem;
        }
    }
}
