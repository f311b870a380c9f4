/*
 * Draws the editing adorners and background of an expression container. Render syncs the transform
 * to the container's position and scale, then, if the container asks for position adorners, draws
 * a dashed outline, the inherited margin marker and, for content-list containers only, connectors
 * between vertically stacked children. The background is drawn last. Geometry is given in this
 * visual's local units, so absolute positions are first made relative to the container.
 */
using System.Windows;
using System.Windows.Media;
using Zenlavik.Engine;

namespace Zenlavik.VisualDisplay;

public class ExpressionContainerVisual : ViewModelVisual
{
    /// <summary>
    /// Shared by all instances: a transparent fill with a dashed light-gray outline for the
    /// container frame, and a half-opaque orange fill with a dark-gray pen for the connector dots
    /// and lines.
    /// </summary>
    private static readonly Brush fillBrush;
    private static readonly Pen   outlinePen;

    private static readonly Brush verticalFillBrush;
    private static readonly Pen   verticalOutlinePen;

    static ExpressionContainerVisual()
    {
        fillBrush = Brushes.Transparent;

        outlinePen = new Pen(Brushes.LightGray, 1)
        {
            DashStyle = new DashStyle(new double[] { 4.0, 5.0 }, 0.0)
        };

        verticalFillBrush            = new SolidColorBrush(Colors.Orange);
        verticalFillBrush.Opacity    = 0.5;
        verticalOutlinePen           = new Pen(Brushes.DarkGray, 1);
    }

    /// <summary>
    /// Starts true so that a newly built visual counts as needing a render; Render sets it back to
    /// false.
    /// </summary>
    public          override bool HasChanged   { get; set; } = true;

    public ExpressionContainerVisual(ExpressionContainer container)
        : base(container)
    { }

    protected override void Render()
    {
        // The display object is null after Disconnect, and nothing can be drawn without it.
        if(displayObject == null) return;

        // This must run before drawing, because the frame size is divided by the scale this call
        // sets.
        UpdatePosition();
        using(var drawingContext = RenderOpen())
        {
            if(displayObject.PositionAdorners)
            {
                RenderPositionAdorners(drawingContext);
            }
            RenderBackground(drawingContext, displayObject.BackgroundColor);
        }
        HasChanged = false;
    }

    /// <summary>
    /// The frame is built in local units: XSize 100 at ScaleX 2 gives a width of 50, and Inflate
    /// widens it to -2..52, which the scale transform draws as -4..104.
    /// </summary>
    private void RenderPositionAdorners(DrawingContext drawingContext)
    {
        double xSize = displayObject.XSize;
        double ySize = displayObject.YSize;

        var p = new Rect(0, 0, xSize / scale.ScaleX, ySize / scale.ScaleY);
        p.Inflate(2, 2);
        drawingContext.DrawRectangle(fillBrush, outlinePen, p);

        RenderMarginAdorner(drawingContext);
        RenderVerticalAdorners(drawingContext);
    }

    /// <summary>
    /// Draws one connector for each adjacent pair of children. The earlier child is the reference
    /// and the later one the target, so n children give n-1 connectors, and zero or one child give
    /// none.
    /// </summary>
    private void RenderVerticalAdorners(DrawingContext drawingContext)
    {
        if(displayObject is not ExpressionContainer exprContainer) return;
        // Only containers whose expression is named ContentList get vertical connectors.
        if(exprContainer.ContainerExpr.NameID != NamesRegions.ContentList) return;  
        double hPos = exprContainer.CalculateHorizontalAdornerPosition();

        // Starts out null so that the first child becomes the reference without a connector being
        // drawn.
        PositionedPaintObj referenceObject = null;

        foreach(PositionedPaintObj positionedObject in exprContainer)
        {
            if(referenceObject != null)
            {
                RenderVerticalAdorner(drawingContext, positionedObject, referenceObject, hPos);
            }
            referenceObject = positionedObject;
        }
    }

    /// <summary>
    /// Draws a vertical line from the bottom edge of the reference child up to the top edge of the
    /// next child, at hPos plus 9 in container-relative coordinates. Each end gets a dot of radius
    /// 3. If the line falls outside a child's horizontal span, a horizontal tick joins that child's
    /// nearer edge to the line, running 9 units past it.
    /// </summary>
    private void RenderVerticalAdorner(DrawingContext drawingContext, PositionedPaintObj positionedObject,
                                       PositionedPaintObj referenceObject, double hPos)
    {
        // Both Y values are made relative to the container: bottomY is the lower edge of the
        // reference child and topY is the upper edge of the target child.
        double bottomY = referenceObject.AbsY + referenceObject.YSize - displayObject.AbsY;
        double topY = positionedObject.AbsY - displayObject.AbsY;

        // For example, hPos 100 and container AbsX 40 put the line at x = 69.
        const double tickHOffset = 9;
        var bottomP = new Point(hPos + tickHOffset - displayObject.AbsX, bottomY);
        var topP = new Point(hPos + tickHOffset - displayObject.AbsX, topY);

        // Render tickmarks traveling outside of individual expressions
        if(bottomP.X < (positionedObject.AbsX - displayObject.AbsX))
        {
            // The line is left of the target's left edge, so the tick runs from 9 units left of
            // the line to that edge.
            var p1 = new Point(bottomP.X - tickHOffset, topY);
            var p2 = new Point(positionedObject.AbsX - displayObject.AbsX, topY);
            drawingContext.DrawLine(verticalOutlinePen, p1, p2);
        }
        else if(bottomP.X > (positionedObject.AbsX + positionedObject.XSize - displayObject.AbsX))
        {
            // The line is right of the target's right edge. For example, with the line at 69 and
            // the target spanning 40..60, the tick runs from 60 to 78.
            var p1 = new Point((positionedObject.AbsX + positionedObject.XSize - displayObject.AbsX), topY);
            var p2 = new Point(bottomP.X + tickHOffset, topY);
            drawingContext.DrawLine(verticalOutlinePen, p1, p2);
        }

        // The same edge test is applied to the reference child at its bottom edge, bottomY.
        if(bottomP.X < (referenceObject.AbsX - displayObject.AbsX))
        {
            var p1 = new Point((referenceObject.AbsX - displayObject.AbsX), bottomY);
            var p2 = new Point((bottomP.X - tickHOffset), bottomY);
            drawingContext.DrawLine(verticalOutlinePen, p1, p2);
        }
        else if(bottomP.X > (referenceObject.AbsX + referenceObject.XSize - displayObject.AbsX))
        {
            var p1 = new Point((bottomP.X + tickHOffset), bottomY);
            var p2 = new Point(referenceObject.AbsX + referenceObject.XSize - displayObject.AbsX, bottomY);
            drawingContext.DrawLine(verticalOutlinePen, p1, p2);
        }

        // The vertical segment and its two end dots are drawn last, so they sit on top of any
        // ticks.
        drawingContext.DrawLine(verticalOutlinePen, bottomP, topP);
        drawingContext.DrawEllipse(verticalFillBrush, verticalOutlinePen, bottomP, 3, 3);
        drawingContext.DrawEllipse(verticalFillBrush, verticalOutlinePen, topP, 3, 3);
    }

    /// <summary>
    /// Nothing is cached here, because every Render rebuilds the drawing with RenderOpen.
    /// </summary>
    public override void Clear()
    { }
}
