using Pelvetro;

namespace Pelvetro.VisualDisplay
{
	/// <summary>
	/// Draw Element to draw symbol types that are not rendered with the text formatter
	/// </summary>
	public class MathExprREVisual : REVisualBase
    {
        public MathExprREVisual(SymExpression mathExpr) : base(mathExpr)
        {
        }

        /// <summary>
        /// This visual has no content of its own. Only its position is updated, and then its
        /// children render.
        /// </summary>
        protected override void Render()
        {
            translate.X = displayObject.GetCornerX(DispBoxCorner.TL);
            translate.Y = displayObject.GetCornerY(DispBoxCorner.TL);
            RenderChildren();
        }
    }
}
