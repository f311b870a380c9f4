namespace Zenlavik.Engine
{
    public enum MarkType
    {
        None = 0,
        Start = 1,
        Caret,
        End,
        First,
        Last,
        Default,
        Text,
        TextCaret,
        TextPointer,
        Highlight,
        TextHighlight,
        Original,
        Pending,
        ExprInputMarker,
        NoMark,
        MouseOrShift,
        CurPos,
        Anchor,
        SubExpressionA,
        SubExpressionB,
        MarkStart,
        MarkEnd,
        EditBoundry,
        Autocomplete,
    }
}
