/*
 * Positions an expression's visual at its top-left corner and re-renders the child visuals; it
 * draws no content of its own, not even a background.
 */
using System.Windows;
using Zenlavik.Engine;

namespace Zenlavik.VisualDisplay
{
  public class MathExprREVisual : REVisualBase
  {
    public MathExprREVisual (SymExpression mathExpr)
      : base(mathExpr)
    {
    }

    protected override void Render()
    {
      translate.X = displayObject.GetCornerX(DispBoxCorner.TL);
      translate.Y = displayObject.GetCornerY(DispBoxCorner.TL);

      RenderChildren();
    }
  }
}
