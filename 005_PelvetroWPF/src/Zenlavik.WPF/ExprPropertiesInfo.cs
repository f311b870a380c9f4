/*
 * Gathers type-inference results for an expression's properties view. When a subexpression is set,
 * inference runs over the whole highlighted expression using the content's required type and
 * comparer, and the subexpression's share of that result is picked out; without a subexpression
 * both results stay null.
 */
namespace Zenlavik.WPF
{
    internal class ExprPropertiesInfo : IPropertiesInfo
    {
        public MathExpressionContent OriginalExpression { get; private set; }

        public MathInfo ExprInfo { get; private set; }
        public MathInfo SubExprInfo { get; private set; }

        public ExprPropertiesInfo(MathExpressionContent exprContent)
        {
            OriginalExpression = exprContent;
            if (exprContent.SubExpr != null)
            {
                var comparer = exprContent.TypeComparer;
                var exprInfo = new TypeInferenceConfig(OriginalExpression.GetRequiredType(OriginalExpression.TypeComparer), default(Engine.TypeInferenceProcessing));
                ExprInfo = TypeInferencer.Inference(exprContent.HighlightExpression.MathExpr, comparer, exprInfo);

                // Update the MathInfo at the subexpression location if needed.
                var loc = MathLocation.Create(exprContent.HighlightExpression.MathExpr, exprContent.SubExpr.MathExpr);
                // If the subexpression cannot be located inside the highlighted expression, the
                // whole expression's info is used for it.
                SubExprInfo = loc != null ? loc.Get(ExprInfo) : ExprInfo;     
            }
            else
                ExprInfo = null;
        }

        public PropertiesInfoType Type => PropertiesInfoType.Expression;
    }
}
