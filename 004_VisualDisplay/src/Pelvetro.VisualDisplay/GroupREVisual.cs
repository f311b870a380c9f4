/*
 * Visual for a group object. It places and scales itself from the group's top-left corner and
 * relative scale, draws the group background and adorners, and then asks each child visual to
 * render.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace Pelvetro.VisualDisplay
{
    public class GroupREVisual : REVisualBase
    {
        private readonly MathGroupObj group;

        public GroupREVisual(MathGroupObj group) : base(group)
        {
            this.group = group;
        }

        protected override void InitializeTransform()
        {
            // This reads displayObject rather than group because the base constructor calls this
            // method before the group field is assigned.
            MathGroupObj obj = displayObject as MathGroupObj;
            if (obj != null)
            {
                translate = new TranslateTransform(obj.GetCornerX(DispBoxCorner.TL),
                    obj.GetCornerY(DispBoxCorner.TL));
                scale = new ScaleTransform(obj.RelativeScale, obj.RelativeScale);
                TransformGroup transfm = new TransformGroup();

                // Children apply in order, so the content is scaled first and the translation is
                // then applied unscaled.
                transfm.Children.Add(scale);
                transfm.Children.Add(translate);
                Transform = transfm;
            }
            else
            {
                throw new Exception("Invalid displayObject");
            }
        }

        protected override void Render()
        {
            translate.X = group.GetCornerX(DispBoxCorner.TL);
            translate.Y = group.GetCornerY(DispBoxCorner.TL);
            scale.ScaleX = group.RelativeScale;
            scale.ScaleY = group.RelativeScale;

            // RenderOpen replaces whatever this visual drew before.
            using (DrawingContext dc = RenderOpen())
                    RenderBackground(dc);

            RenderChildren();
        }
    }
}
