/*
 * Contract that decides whether a given comparer item should be included.
 */
namespace Zenlavik.Engine
{
    public interface ISymComparer
    {
        bool IsIncluded(SymComparerItem item);
    }
}
