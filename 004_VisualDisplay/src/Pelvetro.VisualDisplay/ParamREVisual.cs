/*
 * Visual for a parameter display object that draws nothing itself; each render only moves it to
 * the object's top-left corner and renders its child visuals.
 */
namespace Pelvetro.VisualDisplay
{
    public class ParamREVisual : REVisualBase
    {
        public ParamREVisual(ParamDispObj param) : base(param)
        {
        }

        protected override void Render()
        {
            ParamDispObj param = (ParamDispObj) displayObject;
            translate.X = param.GetCornerX(DispBoxCorner.TL);
            translate.Y = param.GetCornerY(DispBoxCorner.TL);
            RenderChildren();
        }
    }
}
