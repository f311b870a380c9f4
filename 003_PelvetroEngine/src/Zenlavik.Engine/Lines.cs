/*
 * Line drawing styles; Solid is zero and therefore the default value.
 */
namespace Zenlavik.Engine
{
    public enum LineTypes
    {
        Solid = 0,
        DashDot,
        DashDotDot,
        Dot,
        Dash,
        Wavy,
    }
}
