/*
 * Draws highlight rectangles and a small green marker for a margin beside the displayed object.
 * Before each marker render, the margin expression is looked up in the owner's module settings.
 * The lookup is keyed by the MarginAlignment of the container, or of a MathObj's parent
 * SymExpression, and the result is stored in marginExpr. The marker's side then comes from that
 * expression's own parameter.
 */
using System.Windows;
using System.Windows.Media;
using Pelvetro.Engine;

namespace Pelvetro.VisualDisplay
{
  public abstract class HighlightVisualBase : ViewModelVisual
  {
    /// <summary>
    /// Shared by all instances: green outline and 30% opaque green fill for the margin marker.
    /// </summary>
    private static readonly Brush  marginFillBrush;
    private static readonly Pen    marginOutlinePen;
    private const           double marginAdornerWidth = 6;
    /// <summary>
    /// Null means no marker is drawn.
    /// </summary>
    private                 SymExpression marginExpr;

    static HighlightVisualBase()
    {
      marginOutlinePen = new Pen(Brushes.Green, 1);
      Brush fillBrush = new SolidColorBrush(Colors.Green) { Opacity = 0.3 };
      marginFillBrush = fillBrush;
    }

    public override bool HasChanged { get; set; } = true;

    public HighlightVisualBase(VisualPaintObj displayObject) : base(displayObject)
    {

    }

    protected override void InitializeTransform()
    {
    }

    public override void Clear()
    {
    }

    public override void UpdatePosition()
    {
      // Only marks the visual dirty; drawing happens on the next render.
      HasChanged = true;
    }

    protected static void RenderHighlightRect(DrawingContext dc, HighlightRect highlight)
    {
      // No pen is passed, so the highlight has no outline.
      Brush brush = ResourceManager.GetBrush(highlight.Color);
      dc.DrawRectangle(brush, null, highlight.Rect);
    }

    protected void RenderMarginAdorner(DrawingContext drawingContext)
    {
      UpdateMarginExpr();
      if (marginExpr != null)
      {
        double posX = displayObject.AbsX;
        switch (GetAlignmentType())
        {
          case AlignmentType.Left:
            posX -= marginAdornerWidth;
            break;
          case AlignmentType.Center:
            // Centers the marker on the object: for XSize 20, posX = AbsX - (3 - 10) = AbsX + 7,
            // spanning AbsX+7 to AbsX+13.
            posX -= marginAdornerWidth / 2 - displayObject.XSize / 2;
            break;
          case AlignmentType.Right:
            posX += displayObject.XSize;
            break;
        }

        // The marker is 4 units tall, centered vertically on AbsY.
        Point topLeft = new Point(posX, displayObject.AbsY - 2);
        Point bottomRight = new Point(posX + marginAdornerWidth, displayObject.AbsY + 2);
        Rect rect = new Rect(topLeft, bottomRight);
        drawingContext.DrawRectangle(marginFillBrush, marginOutlinePen, rect);
      }
    }

    private AlignmentType GetAlignmentType()
    {
      // Only a single-parameter expression can select Center or Right; anything else falls back to
      // Left.
      if (marginExpr.MathExpr.ParameterCount == 1)
      {
        MathOnlyObj param = marginExpr.MathExpr.Parameter(1);
        if (param.NameID == NamesHidden.Center) return AlignmentType.Center;
        if (param.NameID == NamesHidden.Right) return AlignmentType.Right;
      }

      return AlignmentType.Left;
    }

    private void UpdateMarginExpr()
    {
      if (displayObject is ExpressionContainer container)
        UpdateMarginExprAlignment(container);
      if (displayObject is MathObj)
      {
        if (displayObject.ParentObj is SymExpression expr)
          UpdateMarginExprAlignment(expr);
      }
    }

    private void UpdateMarginExprAlignment(PositionedPaintObj positionedObject)
    {
      // Cleared first, so an alignment with no case leaves marginExpr null and suppresses the
      // marker.
      marginExpr = null;
      switch (positionedObject.MarginAlignment)
      {
        default:
          return;
        case AlignmentType.Left:
          marginExpr = positionedObject.Owner.ModuleSettings.GetMarginByName(NamesHidden.LeftMargin);
          break;
        case AlignmentType.Center:
          marginExpr = positionedObject.Owner.ModuleSettings.GetMarginByName(NamesHidden.CenterMargin);
          break;
        case AlignmentType.Right:
          marginExpr = positionedObject.Owner.ModuleSettings.GetMarginByName(NamesHidden.RightMargin);
          break;
      }
    }
  }
}
