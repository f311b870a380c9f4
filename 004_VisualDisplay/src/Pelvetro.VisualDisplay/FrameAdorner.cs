using System.Windows;
using System.Windows.Media;

namespace Pelvetro.VisualDisplay
{
    /// <summary>
    /// Simple rectangle adorner
    /// </summary>
    public class FrameAdorner : MathAdornerBase
    {
        private readonly double penThickness;
        private readonly Color color;
        private readonly double offset;
        private readonly DashStyle dashStyle;
    
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="displayObj">DisplayObject we are adorning</param>
        /// <param name="penThickness">thickness of the pen</param>
        /// <param name="color">color to outline in</param>
        /// <param name="offset">offset size</param>
        /// <param name="dashStyle">Style of the dashes offset</param>
        /// <param name="scale">scale factor</param>
        public FrameAdorner(MathDispObj displayObj, double penThickness, 
            Color color, double offset, DashStyle dashStyle, double scale = 1)
            : base (displayObj, scale)
        {     
            this.penThickness = penThickness;
            this.color = color;
            this.offset = offset;
            this.dashStyle = dashStyle;
        }
        
        /// <summary>
        /// Renders an outline frame
        /// </summary>
        public override void Render(DrawingContext dc)
        {
            // Thickness is divided by scale, so with penThickness 2 and scale 4 the pen is 0.5
            // units wide in the drawing context's coordinates.
            var pen = ResourceManager.GetPen(color, penThickness/scale, dashStyle);
            // The frame grows by offset on every side: a 10 x 6 object with offset 2 gets a 14 x
            // 10 rectangle starting at (-2, -2). An offset below minus half the smaller size gives
            // a negative width or height, which Rect rejects.
            var rect = new Rect(-offset, -offset, displayObj.XSize + 2*offset, displayObj.YSize + 2*offset);
            // Sized in object-local coordinates first, then moved to the object's absolute
            // position.
            rect.Offset(displayObj.AbsX, displayObj.AbsY);
            // A null brush leaves the inside unfilled, so only the outline is drawn.
            dc.DrawRectangle(null, pen, rect);
        }

        /// <summary>
        /// Clone operator
        /// </summary>
        public override IMathAdorner CloneMe()
        {
            return new FrameAdorner(displayObj, penThickness, color, offset, dashStyle, scale);
        }
    }
}
