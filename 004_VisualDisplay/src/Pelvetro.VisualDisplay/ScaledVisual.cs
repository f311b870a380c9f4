/*
 * Child visual for a part drawn at a different scale from its parent. It replaces the base
 * transform with the part's own scale followed by a move to its offset from the parent, then draws
 * the part once, in the constructor.
 */
using System.Windows;
using System.Windows.Media;

namespace Pelvetro.VisualDisplay
{
    public class ScaledVisual : SymVisualBase
    {
        public ScaledVisual(double xOffset, double yOffset, MathDispObj dispObj)
            : base(dispObj)
        {
            TransformGroup transformGroup = new TransformGroup();
            scale = dispObj.BuildScale();
            TranslateTransform translate = new TranslateTransform(xOffset, yOffset);
            transformGroup.Children.Add(scale);
            transformGroup.Children.Add(translate);
            Transform = transformGroup;
            Render();
        }

        protected override void Render()
        {
            using (DrawingContext dc = RenderOpen())
            {
                RenderChild(dc, displayObject);
            }
        }
    }
}
