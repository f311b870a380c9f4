/*
 * Adds text-style editing inside a highlighted sub-expression: the constructor positions the
 * caret, Home and End with or without Shift delegate to the sub-expression, and helpers update or
 * clear text highlight marks in the MathExpr. After an unshifted Home or End that the
 * sub-expression reports as handled, every other highlight in the document and in the expression
 * is cleared.
 */
using System.Collections.Generic;
using Pelvetro.Engine;
using Pelvetro.VisualDisplay;

namespace Pelvetro.WPF
{
    public abstract class SymHighlightTextBase : SymHighlightExpressionBase
    {
        #region Constructors
        public SymHighlightTextBase(SymHighlightBase previousHighlight) : base(previousHighlight)
        {
            ExprContent?.SetCaretPosition();
        }
        #endregion

        #region Methods

        #region Highlighting
        /// <summary>
        /// Does nothing unless ExprContent and both marks are set. The expression's own MathExpr is
        /// passed as the root, textLocations may be null, and the content is flagged as changed for
        /// rendering.
        /// </summary>
        protected void UpdateTextHighlighting(HighlightMark startMark, HighlightMark caretMark, List<MathLocation> textLocations = null)
        {
            if (ExprContent != null && startMark != null && caretMark != null)
            {
                ExprContent.HighlightExpression.MathExpr.UpdateTextHighlight(startMark, caretMark, ExprContent.HighlightExpression.MathExpr, textLocations);
                ExprContent.SetRenderingChanged(true);
            }
        }

        /// <summary>
        /// Keeps ExprContent highlighted in the document, then clears highlights outside the
        /// current sub-expression's MathExpr. ExprContent and SubExpr must be non-null, since
        /// neither is checked here.
        /// </summary>
        protected void ClearOtherHighlights()
        {
            List<ContentBase> emptyList = [ExprContent];
            docContent.ClearHighlight(emptyList);
            ExprContent.HighlightExpression.MathExpr.ClearOtherHighlights(ExprContent.SubExpr.MathExpr);
        }
        #endregion

        #region Navigation
        /// <summary>
        /// Returns true whenever ExprContent exists, whether or not the sub-expression moved; only
        /// a move clears the other highlights.
        /// </summary>
        protected override bool HomeNone()
        {
            if (ExprContent != null)
            {
                if (ExprContent.SubExpr.HomeNone())
                {
                    ClearOtherHighlights();
                    return true;
                }
                return true;
            }
            return false;
        }

        protected override bool EndNone()
        {
            if (ExprContent != null)
            {
                if (ExprContent.SubExpr.EndNone())
                {
                    ClearOtherHighlights();
                    return true;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// The Shift variants only extend the selection through the sub-expression and never clear
        /// other highlights.
        /// </summary>
        protected override bool HomeShift()
        {
            if (ExprContent != null)
            {
                ExprContent.SubExpr.HomeShift();
                return true;
            }
            return false;
        }
        protected override bool EndShift()
        {
            if (ExprContent != null)
            {
                ExprContent.SubExpr.EndShift();
                return true;
            }
            return false;
        }
        #endregion
        #endregion
    }
}
