/*
 * Draws a margin guide: a vertical goldenrod line at local x = 0 with a translucent band beside
 * it, both much taller than the host element. The band's side is fixed at construction from the
 * margin expression's single parameter name. Render draws only when Enabled is set, and it clears
 * the drawing otherwise.
 */
using System.Windows;
using System.Windows.Media;
using Zenlavik.Engine;

namespace Zenlavik.VisualDisplay;

public class MarginVisual : ViewModelVisual
{
    /// <summary>
    /// The width of the band; alignment decides where the band sits relative to the line.
    /// </summary>
    public    const  double AdornerWidth = 8;

    public override bool HasChanged { get; set; } = true;
    public bool Enabled { get; set; }

    /// <summary>
    /// Left is kept unless the constructor finds exactly one parameter named Center or Right; other
    /// parameter counts and other names also leave Left.
    /// </summary>
    private readonly AlignmentType alignment = AlignmentType.Left;
    private readonly double        height;

    private static readonly    Pen   linePen;
    
    private static readonly Brush fillBrush;

    static MarginVisual()
    {
        linePen = new Pen(Brushes.Goldenrod, 1);
        fillBrush = new SolidColorBrush(Colors.Moccasin) { Opacity = 0.4 };
    }

    public MarginVisual(UIElement element, SymExpression marginExpr)
        : base(marginExpr)
    {
        if(marginExpr.MathExpr.ParameterCount == 1)
        {
            var nameExpr = marginExpr.MathExpr.Parameter(1);
            if(nameExpr.NameID == NamesHidden.Left)
            {
                alignment = AlignmentType.Left;
            }
            else if(nameExpr.NameID == NamesHidden.Center)
            {
                alignment = AlignmentType.Centered;
            }
            else if(nameExpr.NameID == NamesHidden.Right)
            {
                alignment = AlignmentType.Right;
            }
        }

        // The height is read once from the element's size at construction and padded by 1000 so
        // the guide runs past the element's current bottom; it is not updated when the element is
        // resized.
        height = element.RenderSize.Height + 1000;
    }

    public override void Clear()
    { }

    /// <summary>
    /// RenderOpen always replaces the previous drawing, so rendering while disabled leaves an empty
    /// visual.
    /// </summary>
    protected override void Render()
    {
        using var drawingContext = RenderOpen();
        if(Enabled)
        {
            double xOffset = 0;
            // With a width of 8, Left puts the band at -8..0, Centered at -4..4 and Right at 0..8
            // around the line.
            switch(alignment)
            {
                case AlignmentType.Left:
                    xOffset = -AdornerWidth;
                    break;
                case AlignmentType.Centered:
                    xOffset = -(AdornerWidth / 2);
                    break;
                case AlignmentType.Right:
                    xOffset = 0;
                    break;
            }

            var p1 = new Point(0,0);
            var p2 = new Point(0, height);
            drawingContext.DrawLine(linePen, p1, p2);


            var p3 = new Point(xOffset, 0);
            var p4 = new Point(xOffset + AdornerWidth, height);
            var r = new Rect(p3, p4);

            drawingContext.DrawRectangle(fillBrush, null, r);
        }
        // This is cleared even when nothing was drawn, because the disabled state has also been
        // rendered.
        HasChanged = false;
    }
}
