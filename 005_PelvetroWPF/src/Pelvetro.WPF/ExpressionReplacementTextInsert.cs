/*
 * A replacement that inserts typed text at a caret inside a text object, a paragraph or an empty
 * box found at a location. Unlike the base class, it edits the live expression directly in
 * `MakeReplacement` instead of building a new highlight expression. Any selected text is deleted
 * first. The caret position is moved past the inserted text and written back as the highlight
 * property.
 */
using System;
using System.Collections.Generic;
using Pelvetro.Engine;

namespace Pelvetro.WPF
{
    public class ExpressionReplacementTextInsert : ExpressionReplacement
    {
        /// <summary>
        /// Caret position in characters, advanced by `MakeReplacement` so it ends up just after the
        /// inserted text.
        /// </summary>
        private int textPosition;
        private readonly string addedText;

        public ExpressionReplacementTextInsert(MathExpressionContent exprContent, MathLocation location, int textPosition, string addedText) : base(exprContent)
        {
            this.location = location;
            this.textPosition = textPosition;
            this.addedText = addedText;
            // Validity is decided against the expression as it stands at construction time.
            ValidReplacement = Validate();
        }

        private bool Validate()
        {
            MathOnlyObj obj = location.Get(ExprContent.HighlightExpression.MathExpr);
            if (MathOnlyObj.IsTextObject(obj))
            {
                return true;
            }

            if (MathOnlyObj.IsParagraph(obj))
            {
                return true;
            }

            if (MathOnlyObj.IsEmptyBox(obj))
            {
                return true;
            }

            return false; ;
        }

        internal override ExpressionReplacement MakeReplacement()
        {
            NamedTimer timer = PelvetroTimer.Start("TextInsertReplace");
            // The undo is captured before any in-place change, so it holds the expression as it
            // was.
            ExpressionReplacement undo = BuildUndo();

            MathOnlyObj subExpr = location.Get(ExprContent.HighlightExpression.MathExpr);
            if (MathOnlyObj.IsTextObject(subExpr))
            {
                string text = subExpr.Properties.GetText();
                var highlight = subExpr.GetHighlightProperty();
                if (highlight != null)
                {
                    // A selection is deleted before inserting. When the caret mark sits at the
                    // selection's end, the caret moves back by the selection length. For example,
                    // in "hello" with "el" selected (positions 1 to 3) and the caret at 3, the
                    // text becomes "hlo", the caret moves to 1, and inserting "X" gives "hXlo"
                    // with the caret at 2.
                    int selectionLength = highlight.HighlightEnd - highlight.HighlightStart;
                    if (selectionLength > 0)
                    {
                        text = text.Remove(highlight.HighlightStart, selectionLength);
                        if (highlight.MarkEnd == MarkType.End)
                        {
                            textPosition -= selectionLength;
                        }
                    }
                }
                // A caret past the end is clamped to the end of the text, so the insert appends.
                if (textPosition > text.Length)
                {
                    textPosition = text.Length;
                }
                string newText = text.Insert(textPosition, addedText);
                textPosition += addedText.Length;
                subExpr.Properties.SetText(newText);
            }
            else if (MathOnlyObj.IsEmptyBox(subExpr))
            {
                // An empty box is replaced by a new text object holding just the added text.
                textPosition += addedText.Length;
                subExpr.ReplaceBy(MathCommon.NewText(addedText));
            }
            else if (MathOnlyObj.IsParagraph(subExpr))
            {
                var highlight = subExpr.GetHighlightProperty();
                if (highlight != null)
                {
                    int length = highlight.HighlightEnd - highlight.HighlightStart;
                    // The selected range is removed across the paragraph's text children, and the
                    // caret is adjusted in the same way as for a plain text object.
                    RemoveCharactersFromParagraph(subExpr, highlight.HighlightStart, length);
                    if (highlight.MarkEnd == MarkType.End)
                    {
                        textPosition -= length;
                    }
                }
                Tuple<int, MathOnlyObj> result = FindSelectedTextInParagraph(textPosition, subExpr);
                // If no text child covers the caret position, nothing is inserted, but the
                // highlight is still set below.
                if (result != null)
                {
                    MathOnlyObj textObj = result.Item2;
                    int charStart = result.Item1;
                    string fullText = textObj.Properties.GetText();
                    // The insert offset is relative to the found child's start position within the
                    // paragraph.
                    string newText = fullText.Insert(textPosition - charStart, addedText);
                    textPosition += addedText.Length;
                    textObj.Properties.SetText(newText);
                }
            }
            else
            {
                // Any other kind of object at the location is rejected with an exception.
                throw new Exception("Invalid text object");
            }
            subExpr.SetHighlightProperty(textPosition);
            timer.Stop();
            return undo;
        }

        /// <summary>
        /// Returns the start position and object of the first text child whose span contains the
        /// position, with both ends inclusive. A position on the boundary between two adjacent
        /// texts therefore picks the earlier one. For example, with "ab" and "cd", position 2 gives
        /// ("ab", start 0). Non-text children take up one position, and the method returns null
        /// when no text child covers the position.
        /// </summary>
        private static Tuple<int, MathOnlyObj> FindSelectedTextInParagraph(int textPosition, MathOnlyObj subExpr)
        {
            int charStart = 0;
            foreach (MathOnlyObj obj in subExpr)
            {
                if (MathOnlyObj.IsTextObject(obj))
                {
                    string subText = obj.Properties.GetText();
                    if (subText != null)
                    {
                        if (textPosition >= charStart && textPosition <= charStart + subText.Length)
                        {
                            return new Tuple<int, MathOnlyObj>(charStart, obj);
                        }

                        charStart += subText.Length;
                    }
                }
                else
                {
                    charStart += 1;
                }
            }

            return null;
        }
    }
}
