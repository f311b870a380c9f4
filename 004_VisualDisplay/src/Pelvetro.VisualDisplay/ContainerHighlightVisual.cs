/*
 * Draws the highlight for an expression container into a DrawingVisual. Render draws optional
 * position adorners first, then the container's background rectangle on top, and clears HasChanged
 * only when there is a display object to draw. When position adorners are on, a dashed frame
 * surrounds the container, the base class draws the margin adorner, and, for content-list
 * containers only, a connector with dots links each child to the child before it. The brushes and
 * pens are static, so every instance shares them.
 */
using System.Windows;
using System.Windows.Media;
using Pelvetro.Engine;

namespace Pelvetro.VisualDisplay
{
  public class ContainerHighlightVisual : HighlightVisualBase
  {
    private static readonly Brush fillBrush;
    private static readonly Pen   outlinePen;

    private static readonly Brush verticalFillBrush;
    private static readonly Pen   verticalOutlinePen;

    /// <summary>
    /// Sets up the shared drawing tools once per type: a transparent fill with a light-gray dashed
    /// outline (4 units drawn, 5 skipped) for the frame, and a half-transparent orange fill with a
    /// dark-gray pen for the connector dots and lines.
    /// </summary>
    static ContainerHighlightVisual()
    {
      fillBrush    = Brushes.Transparent;
      outlinePen   = new Pen(Brushes.LightGray, 1) { DashStyle = new DashStyle(new double[] { 4, 5 }, 0) };
      
      var adornerBrush = new SolidColorBrush(Colors.Orange);
      adornerBrush.Opacity = 0.5;
      verticalFillBrush = adornerBrush;
      verticalOutlinePen = new Pen(Brushes.DarkGray, 1);
    }
    public ContainerHighlightVisual(ExpressionContainer container)
      : base(container)
    {

    }

    /// <summary>
    /// Starts as true, so a new visual counts as changed until its first successful Render.
    /// </summary>
    public override bool HasChanged { get; set; } = true;

    protected override void Render()
    {
      // With no display object nothing is drawn and HasChanged stays as it was.
      if (displayObject != null)
      {
        using (DrawingContext dc = RenderOpen())
        {
          // The adorners are drawn before the highlight rectangle, so the highlight is painted
          // over them.
          if (displayObject.PositionAdorners) RenderPositionAdorners(dc);

          HighlightRect highlight = new HighlightRect(displayObject.GetDispRect(), displayObject.BackgroundColor);
          RenderHighlightRect(dc, highlight);
        }

        HasChanged = false;
      }
    }

    private void RenderPositionAdorners(DrawingContext drawingContext)
    {
      double dispWidth = displayObject.XSize;
      double dispHeight = displayObject.YSize;
      // Size is divided by Scale but the position is not; for example, XSize 100 at Scale 2 gives
      // a width of 50, which Inflate then widens to 54 by moving each edge out by 2.
      Rect displayRect = new Rect(displayObject.AbsX, displayObject.AbsY, dispWidth / displayObject.Scale, dispHeight / displayObject.Scale);
      displayRect.Inflate(2, 2);

      drawingContext.DrawRectangle(fillBrush, outlinePen, displayRect);

      RenderMarginAdorner(drawingContext);
      RenderVerticalAdorners(drawingContext);
    }

    private void RenderVerticalAdorners(DrawingContext drawingContext)
    {
      // Only containers whose expression is a content list get vertical connectors; every other
      // container draws none.
      if (displayObject is ExpressionContainer container && container.ContainerExpr.NameID == NamesRegions.ContentList)
      {
        double hPos = container.CalculateHorizontalAdornerPosition();
        PositionedPaintObj referenceObject = null;

        // Pairs each child with the one before it, so n children give n-1 connectors, and zero or
        // one child draws nothing.
        foreach (PositionedPaintObj positionedObject in container)
        {
            if (referenceObject != null)
                RenderVerticalAdorner(drawingContext, positionedObject, referenceObject, hPos);
            referenceObject = positionedObject;
        }
      }
    }


    /// <summary>
    /// Draws a vertical line at x = hPos + 9 from the bottom of the reference object to the top of
    /// the positioned object. Where that x falls outside an object's horizontal span, a horizontal
    /// stub joins the line to the nearer edge. For example, with hPos 40 the line sits at x 49; if
    /// the positioned object starts at x 60, a stub runs from x 40 to x 60 at its top. If x lies
    /// inside the span, no stub is drawn.
    /// </summary>
    private static void RenderVerticalAdorner(DrawingContext drawingContext, PositionedPaintObj positionedObject, PositionedPaintObj referenceObject, double hPos)
    {
      // btm = bottom of reference object
      // top = top of positioned object
      // pos = x position of middle of group
      // mid = middle of obj
      double DiscMargin = 9;              // Vertical Adorner extension beyond mid
      double btmY = referenceObject.AbsY + referenceObject.YSize;
      double topY = positionedObject.AbsY;
      Point btmPt = new Point(hPos + DiscMargin, btmY);
      Point topPt = new Point(hPos + DiscMargin, topY);

      // positioned object right side/left edge
      if (btmPt.X < positionedObject.AbsX)
        // bump right
        drawingContext.DrawLine(verticalOutlinePen,
          new Point(btmPt.X - DiscMargin, topY),
          new Point(positionedObject.AbsX, topY));
      else if (btmPt.X > positionedObject.AbsX + positionedObject.XSize)
        // bump left
        drawingContext.DrawLine(verticalOutlinePen,
          new Point(positionedObject.AbsX + positionedObject.XSize, topY),
          new Point(btmPt.X + DiscMargin, topY));

      // reference object right side/left edge
      if (btmPt.X < referenceObject.AbsX)
        // bump right
        drawingContext.DrawLine(verticalOutlinePen,
          new Point(referenceObject.AbsX, btmY),
          new Point(btmPt.X - DiscMargin, btmY));
      else if (btmPt.X > referenceObject.AbsX + referenceObject.XSize)
        // bump left
        drawingContext.DrawLine(verticalOutlinePen,
          new Point(btmPt.X + DiscMargin, btmY),
          new Point(referenceObject.AbsX + referenceObject.XSize, btmY));

      // reference object to positioned object adornment
      drawingContext.DrawLine(verticalOutlinePen, btmPt, topPt);

      // reference object to positioned object adornment polka dots
      drawingContext.DrawEllipse(verticalFillBrush, verticalOutlinePen, btmPt, 3, 3);
      // The radius-3 dots mark both ends of the vertical connector.
      drawingContext.DrawEllipse(verticalFillBrush, verticalOutlinePen, topPt, 3, 3);
         

    }

    public override void Clear() { }
  }
}
