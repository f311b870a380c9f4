/*
 * Three-valued answer; Yes is zero, so default(TriState) means Yes rather than Maybe.
 */
namespace Zenlavik.Engine
{
    public enum TriState
    {
        Yes = 0,
        No,
        Maybe,
    }
}
