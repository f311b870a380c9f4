/*
 * Draws the highlight for a math expression and its parameters, recursing into each parameter's
 * display expression. Render runs only when the display object is a MathObj. It paints every
 * background rectangle from BuildHighlightList, then a frame when the parent expression has
 * position adorners on, then the adorners of each group. HasChanged is cleared only after such a
 * render.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using Pelvetro.Engine;

namespace Pelvetro.VisualDisplay
{
  public class HighlightVisual : HighlightVisualBase
  {
    public static readonly Brush FillBrush;
    public static readonly Pen   ExprOutlinePen;

    static HighlightVisual()
    {
      // A light-gray fill at 20% opacity, so what lies underneath stays visible.
      Brush fillBrush = new SolidColorBrush(Colors.LightGray);
      fillBrush.Opacity = 0.2;
      FillBrush          = fillBrush;
      ExprOutlinePen     = new Pen(Brushes.LightGray, 1);
    }

    public HighlightVisual(VisualPaintObj displayObject) : base(displayObject)
    {
    }

    protected override void Render()
    {
      if (displayObject is MathObj expr)
      {
        using (DrawingContext dc = RenderOpen())
        {
          foreach (HighlightRect highlight in BuildHighlightList(expr))
            RenderHighlightRect(dc, highlight);

          if (expr.ParentObj is SymExpression { PositionAdorners: true })
            RenderPositionAdorners(dc);
          RenderAdorners(dc, expr);
        }

        HasChanged = false;
      }
    }

    private void RenderPositionAdorners(DrawingContext drawingContext)
    {
      double dispWidth  = displayObject.XSize;
      double dispHeight = displayObject.YSize;
      // Unlike the container frame, this rectangle is not divided by Scale and is not inflated.
      Rect   displayRect = new Rect(displayObject.AbsX, displayObject.AbsY, dispWidth, dispHeight);
      drawingContext.DrawRectangle(FillBrush, ExprOutlinePen, displayRect);

      RenderMarginAdorner(drawingContext);
    }

    private static void RenderAdorners(DrawingContext dc, MathObj expr)
    {
      // Draws the expression's own group adorners before its parameters' adorners, going
      // depth-first through the parameters.
      foreach (IMathAdorner adorner in expr.Group.Adorners)
        adorner.Render(dc);
      foreach (ParamDispObj param in expr.Parameters)
        RenderAdorners(dc, param.MExpr.DisplayExpr);
    }

    private static IEnumerable<HighlightRect> BuildHighlightList(MathObj expr)
    {  
      // Yields rectangles lazily in drawing order: the transparent background, then one per
      // background layer, then each parameter's rectangles, so later ones paint over earlier ones.
      if (expr.RenderTransparentBackground)
        yield return new HighlightRect(expr.GetDispRect(), expr.BackgroundColor);

      foreach (BackgroundLayer layer in expr.BackgroundLayers)
        yield return new HighlightRect(expr.GetDispRect(), layer.Color);

      foreach (ParamDispObj param in expr.Parameters)
        foreach (HighlightRect highlight in BuildHighlightList(param.MExpr.DisplayExpr))
          yield return highlight;

    }
  }
}
