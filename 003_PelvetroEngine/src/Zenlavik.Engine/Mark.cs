/*
 * Kinds of mark; None is zero and Start one, so Caret through ExprInputMarker take 2 to 4.
 */
namespace Zenlavik.Engine
{
    public enum MarkType
    {
        None = 0,
        Start = 1,
        Caret,
        TextPointer,
        ExprInputMarker,
    }
}
