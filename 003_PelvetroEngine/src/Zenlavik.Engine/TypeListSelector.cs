/*
 * Selects all types, only explicit ones, or only generic ones.
 */
namespace Zenlavik.Engine
{
    public enum TypeListSelector
    {
        All = 0,
        ExplicitTypes = 1,
        GenericTypes = 2,
    }
}
