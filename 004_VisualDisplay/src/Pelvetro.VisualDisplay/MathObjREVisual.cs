/*
 * Visual for a general math object. Each render moves it to the object's current top-left corner,
 * redraws its background and adorners in place of the previous content, and then renders its child
 * visuals.
 */
using System.Windows;
using System.Windows.Media;

namespace Pelvetro.VisualDisplay
{
    public class MathObjREVisual : REVisualBase
    {
        protected MathObj expr;

        public MathObjREVisual(MathObj math) : base(math)
        {
            expr = math;
        }

        protected override void Render()
        {
            translate.X = displayObject.GetCornerX(DispBoxCorner.TL);
            translate.Y = displayObject.GetCornerY(DispBoxCorner.TL);
            using (DrawingContext dc = RenderOpen())
                RenderBackground(dc);
            RenderChildren();
        }
    }
}
