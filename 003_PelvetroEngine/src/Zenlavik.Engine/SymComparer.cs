/*
 * Thin wrapper that forwards each IsIncluded query unchanged to the ISymComparer it was
 * constructed with.
 */
namespace Zenlavik.Engine
{
    public class SymComparer
    {
        private readonly ISymComparer comparer;

        public SymComparer(ISymComparer comparer)
        {
            this.comparer = comparer;
        }

        public bool IsIncluded(SymComparerItem item)
        {
            return comparer.IsIncluded(item);
        }
    }
}
