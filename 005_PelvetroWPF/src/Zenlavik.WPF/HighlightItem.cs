/*
 * Pairs a position index with a highlighted content item and resolves that item to the math
 * expression whose sub-expression highlight is set or cleared.
 */
namespace Zenlavik.WPF
{
    using Zenlavik.DataController;

    public class HighlightItem
    {
        public int Index;

        public ContentBase Highlight;

        public MathExpressionContent Expression
        {
            get
            {
                // Autocomplete content resolves to its underlying expression; any other content
                // gives null.
                switch (this.Highlight)
                {
                    case MathExpressionContent mathExpression:
                        return mathExpression;

                    case AutocompleteContent autoExpression:
                        return autoExpression.Expression;

                    default:
                        return null;
                }
            }
        }

        public HighlightItem(int index, ContentBase highlight)
        {
            this.Index = index;
            this.Highlight = highlight;
        }

        internal void ClearHighlight()
        {
            this.Highlight.ClearHighlight(null);
        }

        internal void SetHighlight()
        {
            // Reapplies the expression's current HighlightExpression; nothing happens when
            // Expression is null.
            this.Expression?.SetHighlightSubExpr(this.Expression.HighlightExpression);
        }
    }
}
