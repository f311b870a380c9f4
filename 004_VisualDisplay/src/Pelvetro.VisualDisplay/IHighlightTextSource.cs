using System.Collections.Generic;
using System.Windows;
using Pelvetro.Engine;

namespace Pelvetro.VisualDisplay
{
  /// <summary>
  /// Interface for a highlightable text source.
  /// </summary>
  public interface IHighlightTextSource : ITextSource
  {
    /// <summary>
    /// Controls if the caret moves in text mode if true otherwise show the caret off screen at the far right.
    /// </summary>
    bool PositionCaretAsText { get; }

    /// <summary>
    /// Called when the current editmode has changed.
    /// </summary>
    /// <param name="editmode"></param>
    void UpdateEditMode(EditType editmode);

    /// <summary>
    /// Updates the highlight to mark the start of the expression.
    /// </summary>
    /// <param name="expr"></param>
    /// <returns></returns>
    bool UpdateHighlight(MathOnlyObj expr);

    /// <summary>
    /// Returns the location of the caret for a character position.
    /// </summary>
    /// <param name="caretCharacter"></param>
    /// <returns></returns>
    Point GetCaretPosFromCharacter(int caretCharacter);

    /// <summary>
    /// Returns the caret position closes to the clicks location.
    /// </summary>
    /// <param name="position"></param>
    /// <returns></returns>
    int GetCaretPosition(Point position);

    /// <summary>
    /// Returns caret position for a given expression
    /// </summary>
    /// <param name="expr"></param>
    /// <returns></returns>
    int GetCaretPosition(MathOnlyObj expr);

    /// <summary>
    /// Builds a Highlight mark for a given expression and caret position.
    /// </summary>
    /// <param name="expr"></param>
    /// <param name="charPos"></param>
    /// <returns></returns>
    HighlightMark BuildCaretMark(MathOnlyObj expr, int charPos);

    /// <summary>
    /// Returns char position for a given expression
    /// </summary>
    /// <param name="expr"></param>
    /// <returns></returns>
    int GetCharacterPosition(MathOnlyObj expr);

    /// <summary>
    /// Return the size of the caret to display. This is often the height of the current line of text.
    /// </summary>
    /// <param name="charPos"></param>
    /// <returns></returns>
    double GetCaretSize(int charPos);

    /// <summary>
    /// Returns true if a the caret should be drawn for this expression.
    /// </summary>
    /// <param name="expr"></param>
    /// <returns></returns>
    bool IsCaretEnabled(MathOnlyObj expr);

    /// <summary>
    /// Returns true if highlighted for a given expression if sub-highlighting is enabled.
    /// </summary>
    /// <param name="editMode"></param>
    /// <param name="expr"></param>
    /// <returns></returns>
    bool IsSubExpr(EditType editMode, MathOnlyObj expr);

    /// <summary>
    /// Adjusts the highlighted item so that it is at least as large as a text region.
    /// </summary>
    /// <param name="expr"></param>
    void AdjustHighlightToTextMode(MathOnlyObj expr);

    /// <summary>
    /// Adjusts the highlighted item to be only a segment.
    /// </summary>
    /// <param name="expr"></param>
    void AdjustHighlightToSegment(MathOnlyObj expr);

    /// <summary>
    /// Adjusts the highlighted item based on the expression type it expects.
    /// </summary>
    /// <param name="expr"></param>
    /// <returns>Can return either the same expression passed in may return an expression is changed based on user input.</returns>
    MathOnlyObj AdjustHighlightToExpressionMode(MathOnlyObj expr);

    /// <summary>
    /// Returns all text location which match a particular math location.
    /// </summary>
    /// <param name="location"></param>
    /// <returns></returns>
    IEnumerable<MathLocation> BuildTextLocations(MathLocation location);
  }
}
