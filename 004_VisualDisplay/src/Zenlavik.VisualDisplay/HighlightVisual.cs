/*
 * Paints selection feedback for a math expression. Render walks the selected expression and,
 * recursively, each parameter's display expression. It fills one colored rectangle per transparent
 * background and one per background layer, optionally draws a translucent position outline, and
 * then draws the adorners on top. HasChanged starts true and is cleared only after a render that
 * found a MathObj.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using Zenlavik.Engine;

namespace Zenlavik.VisualDisplay
{
  /// <summary>
  /// A rectangle together with the color it is filled with.
  /// </summary>
  public class HighlightRect
  {
    public Rect Rect { get; set; }
    public Color Color { get; set; }
    public HighlightRect(Rect rect, Color color)
    {
      Rect = rect;
      Color = color;
    }
  }

  public class HighlightVisual : ViewModelVisual
  {
    /// <summary>
    /// Cleared only when Render actually draws a MathObj; for any other display object it stays
    /// true.
    /// </summary>
    public override bool HasChanged { get; set; } = true;
    public static readonly Brush FillBrush;
    public static readonly Pen ExprOutlinePen;

    static HighlightVisual()
    {
      FillBrush = new SolidColorBrush(Colors.LightGray) { Opacity = 0.2 };
      ExprOutlinePen = new Pen(Brushes.LightGray, 1.0);
    }

		public HighlightVisual(VisualPaintObj displayObject) : base(displayObject)
    {
    }

    /// <summary>
    /// Does nothing; the drawn content stays until the next Render replaces it.
    /// </summary>
    public override void Clear()
    {
      return;
    }

    public override void UpdatePosition()
    {
      Render();
    }

    protected override void Render()
    {
      if (displayObject is MathObj)
      {
        MathObj selectedExpr = (MathObj)displayObject;

        using (DrawingContext dc = RenderOpen())
        {
          // Rectangles are drawn in the order they are yielded, so later layers and nested
          // parameters paint over earlier ones.
          foreach (HighlightRect highlight in BuildHighlightList (selectedExpr))
          {
            RenderHighlightRect(dc, highlight);
          }

          // Only if expression also display position adorners
          if (selectedExpr.ParentObj is SymExpression &&  ((SymExpression)selectedExpr.ParentObj).PositionAdorners)
          {
            RenderPositionAdorners(dc);
          }

          RenderAdorners(dc, selectedExpr);
        }
        HasChanged = false;
      }
    }
    private void RenderPositionAdorners(DrawingContext drawingContext)
    {
      double width = displayObject.XSize;
      double height = displayObject.YSize;

      double x = displayObject.AbsX;
      double y = displayObject.AbsY;
      // The size is divided by the current scale, so an object 100 wide at ScaleX 2 gives a
      // rectangle 50 wide at (AbsX, AbsY).
      Rect outerRect = new Rect(x, y, width / scale.ScaleX, height / scale.ScaleY);
      drawingContext.DrawRectangle(FillBrush, ExprOutlinePen, outerRect);

      RenderMarginAdorner(drawingContext);
    }

    private void RenderAdorners(DrawingContext dc, MathObj expr)
    {
      // Adorners come from the expression's group. Each parameter's display expression is then
      // visited in the same way, depth first.
      foreach (IMathAdorner adorner in expr.Group.Adorners)
      {
        adorner.Render(dc);
      }

      foreach (ParamDispObj paraObj in expr.Parameters)
      {
        RenderAdorners(dc, paraObj.MExpr.DisplayExpr);
      }
    }
    private void RenderHighlightRect (DrawingContext dc, HighlightRect highlight)
    {
      Brush useBrush = ResourceManager.GetBrush(highlight.Color);
      dc.DrawRectangle(useBrush, null, highlight.Rect);
    }

    private IEnumerable<HighlightRect> BuildHighlightList(MathObj expr)
    {
			// A background rectangle is yielded only when RenderTransparentBackground is true, and
			// each background layer adds another rectangle over the same display rect. For
			// example, a transparent background, two layers and one parameter with one layer yield
			// four rectangles, with the parameter's rectangle last.
			if (expr.RenderTransparentBackground == true)
			{
				yield return new HighlightRect (expr.GetDispRect(), expr.BackgroundColor);
			}

      foreach (BackgroundLayer layer in expr.BackgroundLayers)
      {
        yield return new HighlightRect (expr.GetDispRect(), layer.Color);
      }

      // Nested results are yielded lazily, parameter by parameter, depth first.
      foreach (ParamDispObj paraObj in expr.Parameters)
      {
        foreach (HighlightRect highlight in BuildHighlightList(paraObj.MExpr.DisplayExpr))
        {
          yield return highlight;
        }
      }
    }
	}
}
