using Pelvetro.DataController;
using Pelvetro.Engine;
using Pelvetro.VisualDisplay;

namespace Pelvetro.WPF
{
  // Keep track of a change to the style of a SymExpression.
  // Location is the path of a MathOnlyObj array to the expression
  // that has been changed. The new/old styles are the style MathOnlyObj objects
  // before and after the change.
  public class StyleChange
  {
    readonly MathLocation Location;   // Path to style expression
    readonly MathOnlyObj ExistingStyle;   // Style before change
    readonly MathOnlyObj NewStyle;        // Style after change

    public StyleChange (MathLocation location, MathOnlyObj existingStyle, MathOnlyObj newStyle)
    {
      Location = location;
      ExistingStyle = existingStyle;
      NewStyle = newStyle;
    }

    // Create a StyleChange with the new style and the existing style swapped.
    // sc.Reverse().Reverse() = sc.
    public StyleChange Reverse ()
    {
      return new StyleChange(Location, NewStyle, ExistingStyle);
    }
  }

  /// <summary>
  /// A snapshot of a highlight that SetHighlight can reapply later.
  /// </summary>
  public class HighlightInfo : IHighlightInfo
  {
    private readonly ContentBase highlightedContent;
    private readonly MathLocation location;
    private readonly int highlightStart;
    private readonly int highlightEnd;
    /// <summary>
    /// These defaults stay in place when the content is not a math expression.
    /// </summary>
    private readonly MarkType markStart = MarkType.Start;
    private readonly MarkType markEnd = MarkType.Caret;

    /// <summary>
    /// For math content, the range, the marks and the path to the highlighted object are copied
    /// now. Storing the path lets SetHighlight look the object up again in the current MathExpr.
    /// Other content keeps only the reference.
    /// </summary>
    public HighlightInfo(ContentBase highlightedContent)
    {
      this.highlightedContent = highlightedContent;
      if (highlightedContent is MathExpressionContent content)
      {
        var obj = content.HighlightExpression.MathExpr.FindHighlightProperty();
        HighlightProperty highlight = obj.GetHighlightProperty();
        highlightStart = highlight.HighlightStart;
        highlightEnd = highlight.HighlightEnd;
        markStart = highlight.MarkStart;
        markEnd = highlight.MarkEnd;
        location = MathLocation.Create(content.HighlightExpression.MathExpr, obj);
      }
    }

    public void SetHighlight()
    {
      if (highlightedContent is MathExpressionContent content)
      {
        // The stored path may resolve to nothing. The highlight is then skipped, but the rendering
        // is still marked changed.
        var obj = location.Get(content.HighlightExpression.MathExpr);
        obj?.SetHighlightProperty(highlightStart, highlightEnd, markStart, markEnd);
      }
      else
      {
        highlightedContent.SetHighlight();
      }
      highlightedContent.SetRenderingChanged(true);
    }
  }
}
