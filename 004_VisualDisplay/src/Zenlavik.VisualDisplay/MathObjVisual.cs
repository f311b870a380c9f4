/*
 * Renders a whole math object onto its own visual. Render syncs the transform, removes the child
 * visuals left by the previous pass, and redraws the object's children through the base class,
 * which may add new scaled child visuals. Render is timed under "Render". HasChanged is cleared
 * only after a MathObj has been drawn.
 */
using System.Windows.Media;
using Zenlavik.Engine;

namespace Zenlavik.VisualDisplay;

public class MathObjVisual : ViewModelVisual
{
    /// <summary>
    /// These static brushes are public, so they are shared by every instance and by any outside
    /// code that reads them.
    /// </summary>
    public static readonly Brush FillBrush;
    public static readonly Pen   ExprOutlinePen;

    public override bool HasChanged { get; set; } = true;

    static MathObjVisual()
    {
        FillBrush         = new SolidColorBrush(Colors.LightGray);
        FillBrush.Opacity = 0.2;

        ExprOutlinePen = new Pen(Brushes.LightGray, 1);
    }

    public MathObjVisual(MathObj math)
        : base(math)
    { }

    public override void Clear()
    {}

    protected override void Render()
    {
        var timer = SymTimer.StartTotal("Render");
        UpdatePosition();
        if(displayObject is MathObj symExpr)
        {
            // Children holds the ScaledVisual children made by the last pass; without this clear,
            // every render would stack another set.
            Children.Clear();
            using(var dc = RenderOpen())
            {
                RenderMathObj(dc, symExpr);
                dc.Close();
            }
            HasChanged = false;
        }
        // The timer runs even when the display object is not a MathObj, so those calls are still
        // measured.
        timer.Stop();
    }
}
