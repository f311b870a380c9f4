/*
 * Visual for a line object. It only translates to the object's top-left corner, and it converts
 * the line's start and end points to coordinates relative to that corner. It then draws the line
 * through ResourceManager.DrawLine using the object's line type. A background rectangle is drawn
 * only when the object's background differs from its parent visual's, and adorners are drawn last.
 */
using System.Windows;
using System.Windows.Media;

namespace Pelvetro.VisualDisplay
{
	/// <summary>
	/// REVisual to draw a symbol line
	/// </summary>
	public class SymbolLineREVisual : REVisualBase
    {
        public SymbolLineREVisual(PelvetroLineObj line) : base(line)
        {
        }

        protected override void InitializeTransform()
        {
            // There is no null check here. Because this runs from the base constructor, the line
            // object must be non-null when the visual is built.
            translate = new TranslateTransform(displayObject.GetCornerX(DispBoxCorner.TL),
                displayObject.GetCornerY(DispBoxCorner.TL));
            Transform = translate;
        }

        protected override void Render()
        {
            PelvetroLineObj lineObj = displayObject as PelvetroLineObj;
            if (lineObj != null)
            {
                using (DrawingContext dc = RenderOpen())
                {
                    translate.X = lineObj.GetCornerX(DispBoxCorner.TL);
                    translate.Y = lineObj.GetCornerY(DispBoxCorner.TL);
                    double tlx = lineObj.GetCornerX(DispBoxCorner.TL);
                    double tly = lineObj.GetCornerY(DispBoxCorner.TL);
                    RenderLineBackground(dc);
                    // A top-left corner at (5,5) and a start point at (8,10) give local (3,5).
                    Point sp = new Point(lineObj.StartPoint.X - tlx, lineObj.StartPoint.Y - tly);
                    Point ep = new Point(lineObj.EndPoint.X - tlx, lineObj.EndPoint.Y - tly);
                    ResourceManager.DrawLine(dc, sp, ep, lineObj);
                    foreach (IMathAdorner adorner in displayObject.Adorners)
                        adorner.Render(dc);
                }
            }
        }

        private void RenderLineBackground(DrawingContext dc)
        {
            Color pbkg = Colors.Transparent;

            // Without a math visual as parent, the parent background is taken as transparent, so
            // any other background color is drawn.
            REVisualBase parent = Parent as REVisualBase;
            if (parent != null)
            {
                pbkg = parent.DisplayObject.GetColor(ColorLocation.CurrentBackground);
            }

            if (pbkg != displayObject.GetColor(ColorLocation.CurrentBackground))
            {
                double xscale = displayObject.Scale;
                double yscale = displayObject.Scale;
                Brush brush = ResourceManager.GetBrush(displayObject.GetColor(ColorLocation.CurrentBackground));
                // The size is divided by the object's Scale, so XSize 20 at Scale 2 gives a width
                // of 10.
                dc.DrawRectangle(brush, null, new Rect(0, 0, displayObject.XSize/xscale, displayObject.YSize/yscale));
                drawRectCount++;
            }
        }
    }
}
