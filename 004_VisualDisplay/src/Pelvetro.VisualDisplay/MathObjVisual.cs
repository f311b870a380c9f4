/*
 * Visual for a whole math object. Each render places the visual at the object's absolute
 * coordinates and scale, then draws the object's children through the base-class helpers and times
 * the pass.
 */
using Pelvetro.Engine;
using System.Windows.Media;
using System.Windows;

namespace Pelvetro.VisualDisplay
{
    public class MathObjVisual : ViewModelVisual
    {
        public override bool HasChanged {get; set; } = true;
        public static readonly Brush FillBrush;
        public static readonly Pen ExprOutlinePen;

        static MathObjVisual()
        {
            FillBrush = new SolidColorBrush(Colors.LightGray) { Opacity = 0.2 };
            ExprOutlinePen = new Pen(Brushes.LightGray, 1);
        }

        public MathObjVisual(MathObj math) : base(math)
        {
        }

        public override void Clear()
        {
        }

        protected override void Render()
        {
            TotalTimer timer = SymTimer.StartTotal("Render");
            UpdatePosition();
            if(displayObject is MathObj math)
            {
                // Children at another scale are added as child visuals on every render, so the
                // ones from the last pass are removed first to avoid duplicates.
                Children.Clear();
                using (DrawingContext dc = RenderOpen())
                {
                    RenderMathObj(dc, math);
                    dc.Close();
                }
                // HasChanged stays true when the display object is not a MathObj.
                HasChanged = false;
            }
            timer.Stop();
        }
    }
}
