/*
 * Describes one edit of a math expression content: the target content plus the complete new
 * highlight expression. `MakeReplacement` captures the current expression as an inverse
 * replacement and then overwrites the live expression in place. The inverse it returns serves as
 * the undo. One public constructor takes a whole new expression. The other takes a sub-expression
 * replacement and a location, and `Setup` splices it into a new expression built from the current
 * highlight. The helpers build renamed or emptied sub-expressions and remove character ranges from
 * paragraphs for subclasses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.IO;
using Pelvetro.Engine;
using Pelvetro.VisualDisplay;
using Pelvetro.DataController;

namespace Pelvetro.WPF
{
    public class ExpressionReplacement
    {
        protected ExpressionReplacement(MathExpressionContent exprContent)
        {
            ExprContent = exprContent;
        }

        public ExpressionReplacement(MathExpressionContent exprContent, MathOnlyObj newHighlightExpr)
        {
            ExprContent = exprContent;
            NewHighlightExpr = new MathOnlyObj(newHighlightExpr);
            location = new MathLocation();
        }

        /// <summary>
        /// With no location given, `Setup` targets the content's selected sub-expression, or the
        /// whole expression when nothing is selected.
        /// </summary>
        public ExpressionReplacement(MathExpressionContent exprContent, MathOnlyObj replacementExpr, MathLocation location = null)
        {
            ExprContent = exprContent;
            this.location = location;
            Setup(replacementExpr);
        }

        protected void Setup(MathOnlyObj replacementExpr)
        {
            if (location == null)
            {
                // The path leads from the highlight expression to the selected sub-expression. An
                // empty location refers to the root itself.
                location = ExprContent.SubExpr != null ? MathLocation.Create(ExprContent.HighlightExpression.MathExpr, ExprContent.SubExpr.MathExpr) : new MathLocation();
            }

            var newExpr = new MathOnlyObj(ExprContent.HighlightExpression.MathExpr);
            MathOnlyObj newLoc = location.Get(newExpr);
            // The node at the location is replaced, and the result is flattened with the content's
            // type comparer before being stored as the new highlight.
            newLoc.ReplaceBy(replacementExpr);
            newExpr.Flatten(ExprContent.TypeComparer, false);

            NewHighlightExpr = newExpr;
        }

        protected MathLocation location;

        public MathExpressionContent ExprContent { get; protected set; } = null;
        public EditType NewEditMode = EditType.EditNone;
        public MathOnlyObj NewHighlightExpr { get; set; } = null;
        public AutocompleteSetting NewAutocomplete { get; set; } = AutocompleteSetting.NoChange;
        public bool ValidReplacement { get; protected set; } = true;

        protected IPelvetroComparer comparer = new CompareDisplayObjects();

        internal virtual ExpressionReplacement MakeReplacement()
        {
            // The inverse must be built before `ReplaceBy`, so it captures the expression and edit
            // mode that are about to be replaced.
            ExpressionReplacement undo = BuildUndo();
            ExprContent.HighlightExpression.MathExpr.ReplaceBy(new MathOnlyObj(NewHighlightExpr));
            return undo;
        }

        protected ExpressionReplacement BuildUndo()
        {
            return new ExpressionReplacement(ExprContent, ExprContent.HighlightExpression.MathExpr) { NewEditMode = ExprContent.EditMode };
        }

        protected MathOnlyObj RenameSubExpr(MathOnlyObj subExpr, string newName)
        {
            // Names longer than one character keep remark text in autocomplete, while
            // single-character names get `NoDefinition`. For example, "x" gives `NoDefinition` and
            // "xy" gives `PreserveRemarkText`.
            NewAutocomplete = newName.Length > 1 ? AutocompleteSetting.PreserveRemarkText : AutocompleteSetting.NoDefinition;
            var newExpr = new MathOnlyObj(subExpr);
            newExpr.Rename(newName);
            return newExpr;
        }

        protected static MathOnlyObj RenameValue(MathOnlyObj subExpr, string newValue)
        {
            var newExpr = new MathOnlyObj(subExpr);
            newExpr.Value = new ValueProperty(newValue);
            return newExpr;
        }

        protected MathOnlyObj UpdateName(MathOnlyObj subExpr, string newName, int caretPos)
        {
            // An empty name turns the sub-expression into an empty box. Its default caret at 1 is
            // then overwritten by `caretPos`, as for a renamed sub-expression.
            MathOnlyObj emptyBox = newName.Length == 0 ? ToEmptyBox() : RenameSubExpr(subExpr, newName);

            emptyBox.SetHighlightProperty(caretPos);
            return emptyBox;
        }

        protected MathOnlyObj ToEmptyBox()
        {
            MathOnlyObj emptyBox = MathCommon.NewEmptyBox();
            emptyBox.SetHighlightProperty(1);
            NewAutocomplete = AutocompleteSetting.NoDefinition;
            return emptyBox;
        }

        /// <summary>
        /// Removes the character range `[firstChar, firstChar + length)` from the paragraph's text
        /// children and returns the removed text. Each non-text child counts as one position but is
        /// never removed. For example, with children "ab", X and "cde", `firstChar` 1 and length 3,
        /// this removes "b" and "c", leaves "a", X and "de", and returns "bc".
        /// </summary>
        protected static string RemoveCharactersFromParagraph(MathOnlyObj subExpr, int firstChar, int length)
        {
            var text = new StringBuilder();
            if (length > 0)
            {
                int charStart = 0;
                foreach (MathOnlyObj obj in subExpr)
                {
                    if (MathOnlyObj.IsTextObject(obj))
                    {
                        string subText = obj.Properties.GetText();
                        if (subText != null)
                        {
                            int start = firstChar - charStart;
                            int end = start + length;
                            // Only text children that overlap the range are changed; the overlap
                            // is clipped to each child's own text.
                            if (end > 0 && start < subText.Length)
                            {
                                if (start < 0)
                                {
                                    start = 0;
                                }
                                end = Math.Min(subText.Length, end);
                                int len = end - start;

                                text.Append(subText.AsSpan(start, len));
                                string newText = subText.Remove(start, len);
                                obj.Properties.SetText(newText);
                            }
                            charStart += subText.Length;
                        }
                    }
                    else
                    {
                        charStart += 1;
                    }
                }
            }

            return text.ToString();
        }
    }
}
