/*
 * Draws a thin outline around a display object's box, plus small filled square grips at a range of
 * its corners. Both the line width and the grip size shrink as the scale rises. The clone shares
 * the same display object and expression.
 */
using System.Windows;
using System.Windows.Media;
using Pelvetro.Engine;

namespace Pelvetro.VisualDisplay
{
    /// <summary>
    /// Simple rectangle adorner
    /// </summary>
    public class ConnectFrameAdorner : MathAdornerBase
    {
        private readonly double penThickness;
        private readonly MathObj expr;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="displayObj">DisplayObject we are adorning</param>
        /// <param name="scale">scale mode</param>
        public ConnectFrameAdorner(MathDispObj displayObj, double scale, MathObj expr)
            : base(displayObj, scale)
        {
            this.expr = expr;
            // The pen width is the inverse of the scale, so scale 4 gives a 0.25-wide line.
            this.penThickness = 1/scale;
        }

        /// <inheritdoc />
        public override void Render(DrawingContext dc)
        {
            // The frame and the grips take separate colours from the display object, so the
            // outline and the grips can differ.
            Pen pen = ResourceManager.GetPen(displayObj.GetColor(ColorLocation.ConnectFrame), penThickness, null);
            Brush brush = ResourceManager.GetBrush(displayObj.GetColor(ColorLocation.ConnectGrip));
            var noPen = (Pen)null;
            double x = displayObj.GetCornerX(DispBoxCorner.TL);
            double y = displayObj.GetCornerY(DispBoxCorner.TL);
            dc.DrawRectangle(null, pen, new Rect(x, y, displayObj.XSize, displayObj.YSize));
            // Steps through the corner enum from TL up to and including CR, relying on the enum's
            // numeric order; each corner in that range gets one grip.
            for (DispBoxCorner corner = DispBoxCorner.TL; corner <= DispBoxCorner.CR; ++corner)
            {
                double cornerX = displayObj.GetCornerX(corner);
                double cornerY = displayObj.GetCornerY(corner);
                double dotSize = 0.4;
                if (scale > 10)
                {
                    // Above scale 10 the grip half-size shrinks in proportion to the scale: scale
                    // 20 gives 0.4 × 10/20 = 0.2, so the grip is 0.4 wide.
                    dotSize *= 10 / scale;
                }

                // A square of side 2 × dotSize centred on the corner point, drawn with no outline.
                Rect gripPoint = new Rect(cornerX - dotSize, cornerY - dotSize, 2 * dotSize, 2 * dotSize);
                dc.DrawRectangle(brush, noPen, gripPoint);
            }
        }

        /// <summary>
        /// Clone operator
        /// </summary>
        public override IMathAdorner CloneMe()
        {
            return new ConnectFrameAdorner(displayObj, scale, expr);
        }
    }
}
