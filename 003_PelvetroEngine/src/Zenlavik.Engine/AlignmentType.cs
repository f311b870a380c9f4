/*
 * Alignment choices: None, horizontal Left/Center/Right, and vertical Top/Middle/Bottom.
 */
namespace Zenlavik.Engine
{
    public enum AlignmentType
    {
        None,
        Left,
        Center,
        Right,
        Top,
        Middle,
        Bottom
    }
}
