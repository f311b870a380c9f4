/*
 * Result of comparing locations; Undefined is zero, so an unset comparison reads as Undefined.
 */
namespace Zenlavik.Engine
{
    public enum LocationCompare
    {
        Undefined = 0,
        Equal = 1,
        GreaterThan = 2,
        LessThan = 3,
    }
}
