/*
 * Draws a margin marker while Enabled is set: a vertical goldenrod line at the visual's origin and
 * a translucent band 8 units wide beside it. The constructor takes the side of the band from the
 * margin expression's single parameter and the height from the host element. HighlightRect only
 * holds a rectangle and a color.
 */
using Pelvetro.Engine;
using System.Windows;
using System.Windows.Media;

namespace Pelvetro.VisualDisplay
{
    public class MarginVisual : ViewModelVisual
    {
        public bool Enabled { get; set; }
        public const double AdornerWidth = 8;
        private readonly double height;
        private readonly AlignmentType alignment = AlignmentType.Left;
        private static readonly Pen linePen;
        private static readonly Brush fillBrush;
        public override bool HasChanged { get; set; } = true;
        
        static MarginVisual()
        {
            linePen = new Pen(Brushes.Goldenrod, 1);
            fillBrush = new SolidColorBrush(Colors.Moccasin) { Opacity = .4 };
        }

        public MarginVisual(UIElement element, SymExpression marginExpr) : base(marginExpr)
        {

            // Only an expression with exactly one parameter sets the alignment. Any other
            // parameter count, or an unrecognized name, keeps the default Left.
            if(marginExpr.MathExpr.ParameterCount == 1)
            {
                MathOnlyObj param = marginExpr.MathExpr.Parameter(1);
                if(param.NameID == NamesHidden.Left)
                {
                    alignment = AlignmentType.Left;
                }
                else if (param.NameID == NamesHidden.Center)
                {
                    alignment = AlignmentType.Center;
                }
                else if (param.NameID == NamesHidden.Right)
                {
                    alignment = AlignmentType.Right;
                }
            }
            // The line and band run 1000 units past the element's rendered height at construction.
            // The height is fixed here and is not updated by later renders.
            height = element.RenderSize.Height + 1000;

        }

        public override void Clear()
        {
            
        }

        protected override void Render()
        {
            using(DrawingContext dc = RenderOpen())
            {
                // The context is opened and closed even when the margin is disabled, so a disabled
                // margin replaces its earlier drawing with nothing.
                if (Enabled)
                {
                    double leftOffset;
                    // leftOffset sets where the band sits against the line: Left spans x from -8
                    // to 0, Center from -4 to 4, and Right from 0 to 8.
                    switch (alignment)
                    {
                        case AlignmentType.Left:
                            leftOffset = -AdornerWidth;
                            break;
                        case AlignmentType.Center:
                            leftOffset = -AdornerWidth / 2;
                            break;
                        case AlignmentType.Right:
                            leftOffset = 0;
                            break;
                        default:
                            leftOffset = 0;
                            break;
                    }
                    
                    var vertStart = new Point(0, 0);
                    var vertEnd = new Point(0, height);

                    var rectStart = new Point(leftOffset, 0);
                    var rectEnd = new Point(leftOffset + AdornerWidth, height);
                    var rect = new Rect(rectStart, rectEnd);
                    dc.DrawLine(linePen, vertStart, vertEnd);
                    dc.DrawRectangle(fillBrush, null, rect);
                }
            
                HasChanged = false;
            }
        }
    }

    public class HighlightRect(Rect rect, Color color)
    {
        public Rect Rect { get; set; } = rect;
        public Color Color { get; set; } = color;
    }
}
