/*
 * Lists three type comparer operations: union, intersection and subtype.
 */
namespace Zenlavik.Engine
{
    internal enum TypeComparerFunction
    {
        TypeUnion,
        TypeIntersection,
        Subtype
    }
}
