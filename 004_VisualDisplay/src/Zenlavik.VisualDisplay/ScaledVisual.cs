/*
 * A child visual for an object whose scale differs from the surface that holds it. It uses the
 * object's own scale followed by a fixed offset within the parent, and it draws once, in the
 * constructor.
 */
using System.Windows.Media;

namespace Zenlavik.VisualDisplay;

public class ScaledVisual : SymVisualBase
{
    public ScaledVisual(double xOffset, double yOffset, MathDispObj dispObj)
        : base(dispObj)
    {
        var group = new TransformGroup();

        // This replaces the unit scale set up by the base constructor; the base's translate field
        // stays unused because Transform is overwritten below.
        scale = dispObj.BuildScale();

        var translate = new TranslateTransform(xOffset, yOffset);

        // Scale is applied before translate, so the offset from the parent is not multiplied by
        // the child's scale.
        group.Children.Add(scale);
        group.Children.Add(translate);
        Transform = group;

        Render();
    }

    protected override void Render()
    {
        using var dc = RenderOpen();
        RenderChild(dc, displayObject);
    }
}
