/*
 * A base for visuals tied to a view-model display object that adds dirty tracking, position
 * syncing, a background fill and a margin marker. UpdatePosition copies the object's absolute
 * position and scale into the shared transforms, and Update triggers the subclass Render.
 * RenderMarginAdorner looks up a margin for the object or its parent expression, using its margin
 * alignment and the owner's module settings, and then draws a small green marker at the matching
 * edge.
 */
using System.Windows;
using System.Windows.Media;
using Zenlavik.Engine;

namespace Zenlavik.VisualDisplay;

public abstract class ViewModelVisual : SymVisualBase
{
    /// <summary>
    /// A public static counter that every RenderBackground call on any instance increments.
    /// </summary>
    public static int backgroundCount;

    public abstract bool HasChanged   { get; set; }

    /// <summary>
    /// This is looked up again on every margin render; it stays null when no matching margin is
    /// found.
    /// </summary>
    private SymExpression marginExpr;

    private const  double marginAdornerWidth = 6;

    private static readonly Brush marginFillBrush;
    private static readonly Pen   marginOutlinePen;

    static ViewModelVisual()
    {
        marginOutlinePen        = new Pen(Brushes.Green, 1);
        marginFillBrush         = new SolidColorBrush(Colors.Green);
        marginFillBrush.Opacity = 0.3;
    }

    protected ViewModelVisual(VisualPaintObj displayObject)
        : base(displayObject)
    { }

    public override void UpdateDisplayObject(VisualPaintObj displayObject)
    {
        // Clear runs before the swap, so a subclass can release state that belongs to the old
        // object.
        Clear();
        base.UpdateDisplayObject(displayObject);
    }

    public abstract void Clear();

    public void Update()
    {
        Render();
    }

    public virtual void UpdatePosition()
    {
        if(displayObject == null) return;

        // The scale is uniform: the object's single Scale value is applied to both axes.
        translate.X = displayObject.AbsX;
        translate.Y = displayObject.AbsY;
        scale.ScaleX = displayObject.Scale;
        scale.ScaleY = displayObject.Scale;
    }

    protected virtual void RenderBackground(DrawingContext dc, Color color)
    {
        backgroundCount++;
        var brush   = ResourceManager.GetBrush(color);
        var xSize   = displayObject.XSize;
        var ySize   = displayObject.YSize;
        // The size is divided by the scale so that the rectangle covers exactly XSize by YSize
        // once the scale transform has been applied.
        var bgRect = new Rect(0, 0, xSize / scale.ScaleX, ySize / scale.ScaleY);

        dc.DrawRectangle(brush, null, bgRect);
    }

    /// <summary>
    /// Draws a marker 6 wide and 4 tall around y = 0. For XSize 100, Left spans -6..0, Centered
    /// spans 47..53 and Right spans 100..106.
    /// </summary>
    protected void RenderMarginAdorner(DrawingContext drawingContext)
    {
        UpdateMarginExpr();
        if(marginExpr == null) return;

        double alignOffset = 0;

        switch(GetAlignmentType())
        {
            case AlignmentType.Left:
                alignOffset += -marginAdornerWidth;
                break;
            case AlignmentType.Centered:
                alignOffset += -(marginAdornerWidth / 2) + (displayObject.XSize / 2);
                break;
            case AlignmentType.Right:
                alignOffset += (displayObject.XSize);
                break;
        }

        var p1 = new Point(alignOffset, -2);
        var p2 = new Point(alignOffset + marginAdornerWidth, 2);
        var r  = new Rect(p1, p2);

        drawingContext.DrawRectangle(marginFillBrush, marginOutlinePen, r);
    }

    /// <summary>
    /// Only a single parameter named Center or Right changes the result; anything else gives Left.
    /// </summary>
    private AlignmentType GetAlignmentType()
    {
        if(marginExpr.MathExpr.ParameterCount == 1)
        {
            var nameExpr = marginExpr.MathExpr.Parameter(1);
            if(nameExpr.NameID == NamesHidden.Center)
            {
                return AlignmentType.Centered;
            }
            if(nameExpr.NameID == NamesHidden.Right)
            {
                return AlignmentType.Right;
            }
        }
        return AlignmentType.Left;
    }

    /// <summary>
    /// An expression container supplies its own margin alignment, while a selected MathObj uses its
    /// parent SymExpression's alignment.
    /// </summary>
    private void UpdateMarginExpr()
    {
        if(displayObject is ExpressionContainer container)
        {
            UpdateMarginExprAlignment(container);
        }

        if(displayObject is MathObj)
        {
            //MathObj is selected, check parent object.
            if(displayObject.ParentObj is SymExpression expression)
            {
                UpdateMarginExprAlignment(expression);
            }
        }
    }

    private void UpdateMarginExprAlignment(PositionedPaintObj positionedObject)
    {
        // This is reset first, so an alignment outside the three cases, or a margin that is not
        // found, leaves it null and no marker is drawn.
        marginExpr = null;
        switch(positionedObject.MarginAlignment)
        {
            case AlignmentType.Left:
                marginExpr = positionedObject.Owner.ModuleSettings.GetMarginByName(NamesHidden.LeftMargin);
                break;
            case AlignmentType.Centered:
                marginExpr = positionedObject.Owner.ModuleSettings.GetMarginByName(NamesHidden.CenterMargin);
                break;
            case AlignmentType.Right:
                marginExpr = positionedObject.Owner.ModuleSettings.GetMarginByName(NamesHidden.RightMargin);
                break;
        }
    }
}
