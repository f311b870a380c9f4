/*
 * Adds caret and highlight handling to ITextSource. It maps between caret character indices and
 * points, builds caret marks from a click location or a character position, and moves a highlight
 * between text, segment and expression modes. Callers learn the outcome through UpdateHighlight's
 * bool result and the expression returned by AdjustHighlightToExpressionMode. It also enumerates
 * text locations around a given location.
 */
using System.Collections.Generic;
using System.Windows;
using Zenlavik.Engine;

namespace Zenlavik.VisualDisplay
{
    public interface IHighlightTextSource : ITextSource
    {
        bool UpdateHighlight(MathOnlyObj expr);
        Point GetCaretPosFromCharacter(int caretCharacter);
        int GetCaretPosition(Point position);
        int GetCaretPosition(MathOnlyObj expr);
        HighlightMark BuildCaretMark(MathOnlyObj expr, MathLocation clickedLoc, Point offsetInExpr);
        HighlightMark BuildCaretMark(MathOnlyObj expr, int charPos);
        int GetCharacterPosition(MathOnlyObj expr);
        double GetCaretSize(int charPos);

        bool IsCaretEnabled(MathOnlyObj expr);
        bool IsSubExpr(EditType editMode, MathOnlyObj expr);
        void AdjustHighlightToTextMode(MathOnlyObj expr);
        void AdjustHighlightToSegment(MathOnlyObj expr);
        MathOnlyObj AdjustHighlightToExpressionMode(MathOnlyObj expr);
        IEnumerable<MathLocation> BuildTextLocations(MathLocation location);
    }
}
