/*
 * Computes the result of a delete key on the highlighted part of an expression. The constructor
 * locates the subexpression, then Delete picks a rule by its kind. A plain name or a number loses
 * its selected text, or the character after the caret. An empty text box becomes a new highlighted
 * empty box. Any other kind, or a caret already at the end, yields null and marks the replacement
 * invalid.
 */
using Zenlavik.Engine;
using System.Collections.Generic;

namespace Zenlavik.WPF
{
    public class ExpressionReplacementDelete : ExpressionReplacement
    {
        public ExpressionReplacementDelete(MathExpressionContent exprContent)
            : base(exprContent)
        {
            location = MathLocation.Create(ExprContent.HighlightExpression.MathExpr, ExprContent.SubExpr.MathExpr);
            MathOnlyObj newMember = Delete();
            if (newMember != null)
            {
                Setup(newMember);
            }
            else
            {
                ValidReplacement = false;
            }
        }

        private MathOnlyObj Delete()
        {
            MathOnlyObj subExpr = ExprContent.SubExpr.MathExpr;

            if (MathOnlyObj.IsNameOnly(subExpr, ExprContent.TypeComparer))
            {
                return DeleteNameOnly(subExpr);
            }
            else if (MathOnlyObj.IsNumWithValue(subExpr))
            {
                return DeleteOnNumber(subExpr);
            }
            else if (MathOnlyObj.IsEmptyText(subExpr))
            {
                return HighlightedEmptyBox();
            }
            return null;
        }

        private MathOnlyObj HighlightedEmptyBox()
        {
            MathOnlyObj result = MathCommon.NewEmptyBox();

            result.SetHighlightProperty();
            return result;
        }

        /// <summary>
        /// Example: value "1234" with selection 1 to 3 becomes "14" with the caret at 1; with no
        /// selection and the caret at 1 it becomes "134". A missing highlight or a caret at the end
        /// returns null.
        /// </summary>
        private MathOnlyObj DeleteOnNumber(MathOnlyObj subExpr)
        {
            MathOnlyObj result = null;
            HighlightProperty highProp = subExpr.GetHighlightProperty();

            if (highProp != null)
            {
                string value = subExpr.Value.ValueString;
                int highlightLen = highProp.HighlightEnd - highProp.HighlightStart;
                if (highlightLen > 0)
                {
                    string newValue = value.Remove(highProp.HighlightStart, highlightLen);
                    result = UpdateNumber(subExpr, newValue, highProp.HighlightStart);
                }
                else
                {
                    HighlightMark caretPos = subExpr.GetHighlightMark(MarkType.Caret);
                    if (caretPos.TextPosition < value.Length)
                    {
                        string newValue = value.Remove(caretPos.TextPosition, 1);
                        result = UpdateNumber(subExpr, newValue, caretPos.TextPosition);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Deleting the last character replaces the number with an empty box, keeping the caret
        /// position.
        /// </summary>
        private MathOnlyObj UpdateNumber(MathOnlyObj subExpr, string newName, int caretPos)
        {
            if (newName.Length > 0)
            {
                return MathCommon.AddTextHighlight(RenameValue(subExpr, newName), caretPos);
            }
            return MathCommon.AddTextHighlight(ToEmptyBox(), caretPos);
        }

        /// <summary>
        /// Same rule as DeleteOnNumber, applied to the name instead of the value string.
        /// </summary>
        private MathOnlyObj DeleteNameOnly(MathOnlyObj subExpr)
        {
            MathOnlyObj result = null;
            HighlightProperty highProp = subExpr.GetHighlightProperty();

            if (highProp != null)
            {
                int highlightLen = highProp.HighlightEnd - highProp.HighlightStart;
                if (highlightLen > 0)
                {
                    string newName = subExpr.Name.Remove(highProp.HighlightStart, highlightLen);
                    result = UpdateName(subExpr, newName, highProp.HighlightStart);
                }
                else
                {
                    HighlightMark caretPos = subExpr.GetHighlightMark(MarkType.Caret);
                    if (caretPos.TextPosition < subExpr.Name.Length)
                    {
                        string newName = subExpr.Name.Remove(caretPos.TextPosition, 1);
                        result = UpdateName(subExpr, newName, caretPos.TextPosition);
                    }
                }
            }
            return result;
        }
    }
}
