/*
 * Pairs a highlighted content item with an index and resolves the math expression behind it, for
 * clearing or reapplying that highlight.
 */
using System;

namespace Pelvetro.WPF
{
    public class HighlightItem
    {
        public int Index;
        public ContentBase Highlight;
        /// <summary>
        /// Returns the content itself when it is a math expression, or the expression held by an
        /// autocomplete content; any other type gives null.
        /// </summary>
        public MathExpressionContent Expression
        {
            get
            {
                if (Highlight is MathExpressionContent expressionContent)
                    return expressionContent;
                else if (Highlight is AutocompleteContent autocompleteContent)
                    return autocompleteContent.Expression;
                else
                    return null;
            }
        }

        public HighlightItem(int index, ContentBase highlight)
        {
            Index = index;
            Highlight = highlight;
        }

        internal void ClearHighlight()
        {
            Highlight.ClearHighlight(null);
        }
        /// <summary>
        /// Reapplies the expression's current highlight as its highlighted sub-expression, and does
        /// nothing when Expression is null.
        /// </summary>
        internal void SetHighlight()
        {
            Expression?.SetHighlightSubExpr(Expression.HighlightExpression);
        }
    }
}
