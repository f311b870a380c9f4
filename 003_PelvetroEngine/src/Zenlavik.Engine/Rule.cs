/*
 * Internal categories of type terms, from explicit and generic types through several kinds of
 * variable to maps, result types and compounds.
 */
namespace Zenlavik.Engine
{
    internal enum TypeCategory
    {
        ExplicitType = 0,
        GenericType,
        TypeVariable,
        TypeMultipleVariable,
        TypeLocationVariable,
        UndefinedVariable,
        MapType,
        TypeFunction,
        Map,
        ResultType,
        Compound,
    }
}
