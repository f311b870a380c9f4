/*
 * Models edits to the highlighted math expression as replacement objects that can be applied and
 * undone. Each object decides when it is built whether the edit is possible (ValidReplacement);
 * MakeReplacement applies it and first captures the current expression and edit mode in another
 * ExpressionReplacement that serves as the undo. The base Setup builds a new full highlight
 * expression with the node at location replaced, defaulting location to the path of the current
 * sub-expression. Subclasses insert text, delete text, type names or numbers, and handle
 * backspace, sharing helpers for renaming, empty boxes and removing character ranges across a
 * paragraph's text items.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text;
using Zenlavik.DataController;
using Zenlavik.Engine;

namespace Zenlavik.WPF
{
    public class ExpressionReplacement
    {
        public MathExpressionContent ExprContent { get; protected set; }
        /// <summary>
        /// Holds the whole replacement highlight expression, not just the edited part.
        /// </summary>
        public MathOnlyObj NewHighlightExpr { get; set; }
        /// <summary>
        /// Edit mode that goes with this replacement; BuildUndo fills it with the mode current
        /// before the edit.
        /// </summary>
        public EditType NewEditMode;
        public AutocompleteSetting NewAutocomplete { get; set; } = AutocompleteSetting.NoChange;
        public bool ValidReplacement { get; protected set; } = true;

        /// <summary>
        /// Path from the highlight expression to the node being edited; an empty location is used
        /// when the whole highlight expression is replaced.
        /// </summary>
        protected MathLocation location;

        protected ISymComparer comparer = new CompareDisplayObjects();

        /// <summary>
        /// Leaves location and NewHighlightExpr unset for the subclass constructor to fill in.
        /// </summary>
        protected ExpressionReplacement(MathExpressionContent exprContent)
        {
            this.ExprContent = exprContent;
        }

        /// <summary>
        /// Takes a complete highlight expression, wrapped in a new MathOnlyObj, with an empty
        /// location; BuildUndo uses this form to record the current expression.
        /// </summary>
        public ExpressionReplacement(MathExpressionContent exprContent, MathOnlyObj newHighlightExpr)
        {
            this.ExprContent = exprContent;
            NewHighlightExpr = new MathOnlyObj(newHighlightExpr);
            location = new MathLocation();
        }

        /// <summary>
        /// When location is null, Setup targets the current sub-expression, or the whole highlight
        /// expression if there is none.
        /// </summary>
        public ExpressionReplacement(MathExpressionContent exprContent, MathOnlyObj replacementExpr, MathLocation location = null)
        {
            this.ExprContent = exprContent;
            this.location = location;
            Setup(replacementExpr);
        }

        /// <summary>
        /// The location must be resolved against the current highlight expression before the
        /// replacement is built from a new object made from it. After the swap, the result is
        /// flattened with the content's type comparer and stored as NewHighlightExpr.
        /// </summary>
        protected void Setup(MathOnlyObj replacementExpr)
        {
            if (location == null)
            {
                location = ExprContent.SubExpr != null 
                    ? MathLocation.Create(ExprContent.HighlightExpression.MathExpr, ExprContent.SubExpr.MathExpr)
                    : new MathLocation();
            }

            MathOnlyObj replacementHighlightExpr = new MathOnlyObj(ExprContent.HighlightExpression.MathExpr);
            location.Get(replacementHighlightExpr).ReplaceBy(replacementExpr);
            replacementHighlightExpr.Flatten(ExprContent.TypeComparer, false);
            NewHighlightExpr = replacementHighlightExpr;
        }

        internal virtual ExpressionReplacement MakeReplacement()
        {
            // The undo must be built before ReplaceBy, because it records the expression as it is
            // at that moment.
            ExpressionReplacement undo = BuildUndo();
            ExprContent.HighlightExpression.MathExpr.ReplaceBy(new MathOnlyObj(NewHighlightExpr));
            return undo;
        }

        /// <summary>
        /// Records the current expression and edit mode, so applying the returned object through
        /// MakeReplacement brings both back.
        /// </summary>
        protected ExpressionReplacement BuildUndo()
        {
            return new ExpressionReplacement(ExprContent, ExprContent.HighlightExpression.MathExpr)
            {
                NewEditMode = ExprContent.EditMode,
            };
        }

        /// <summary>
        /// Also asks for the autocomplete list to be shown for the renamed object.
        /// </summary>
        protected MathOnlyObj RenameSubExpr(MathOnlyObj subExpr, string newName)
        {
            NewAutocomplete = newName.Length > 1 ? AutocompleteSetting.Show : AutocompleteSetting.Show;
            MathOnlyObj newExpr = new MathOnlyObj(subExpr);
            newExpr.Rename(newName);
            return newExpr;
        }

        protected MathOnlyObj RenameValue(MathOnlyObj subExpr, string newValue)
        {
            return new MathOnlyObj(subExpr) {Value = new ValueProperty(newValue)};
        }

        /// <summary>
        /// An empty name turns the object into an empty box. Because the caret is set after
        /// ToEmptyBox, caretPos overrides the position 1 it sets there.
        /// </summary>
        protected MathOnlyObj UpdateName(MathOnlyObj subExpr, string newName, int caretPos)
        {
            MathOnlyObj replacementSubExpr = newName.Length == 0 ? ToEmptyBox() : RenameSubExpr(subExpr, newName);
            replacementSubExpr.SetHighlightProperty(caretPos);
            return replacementSubExpr;
        }

        protected MathOnlyObj ToEmptyBox()
        {
            MathOnlyObj emptyBoxObj = MathCommon.NewEmptyBox();
            emptyBoxObj.SetHighlightProperty(1);
            NewAutocomplete = AutocompleteSetting.Show;
            return emptyBoxObj;
        }

        /// <summary>
        /// Removes the characters from firstChar to firstChar + length counted across the
        /// paragraph, where each text child contributes its length and every other child one
        /// position; non-text children are never removed. Example: children "ab", a non-text object
        /// and "cd" occupy 0–1, 2 and 3–4, so firstChar 1 with length 3 leaves "a" and "d" and
        /// returns "bc".
        /// </summary>
        protected string RemoveCharactersFromParagraph(MathOnlyObj subExpr, int firstChar, int length)
        {
            StringBuilder removedText = new StringBuilder();
            if (length > 0)
            {
                int subExprPosInParagraph = 0;
                foreach (MathOnlyObj item in subExpr)
                {
                    if (MathOnlyObj.IsTextObject(item))
                    {
                        string itemtextString = item.Properties.GetText();
                        if (itemtextString != null)
                        {
                            // Offsets are relative to this item; a negative start means the range
                            // began in an earlier item and is clipped to 0 below.
                            int deleteStart = firstChar - subExprPosInParagraph;
                            int deleteEnd = deleteStart + length;
                            if (deleteEnd > 0 && deleteStart < itemtextString.Length)
                            {
                                if (deleteStart < 0)
                                {
                                    deleteStart = 0;
                                }

                                deleteEnd = Math.Min(itemtextString.Length, deleteEnd);
                                int deleteLength = deleteEnd - deleteStart;
                                removedText.Append(itemtextString.Substring(deleteStart, deleteLength));
                                string newItemTextString = itemtextString.Remove(deleteStart, deleteLength);
                                item.Properties.SetText(newItemTextString);
                            }

                            // Advances by the length before deletion, so later items are still
                            // measured in the paragraph's original positions.
                            subExprPosInParagraph += itemtextString.Length;
                        }
                    }
                    else
                    {
                        subExprPosInParagraph++;
                    }

                }
            }

            return removedText.ToString();
        }
    }

    /// <summary>
    /// Inserts addedText at a character position in the text object, paragraph or empty box at
    /// location; Validate rejects any other kind of node when the object is built.
    /// </summary>
    public class ExpressionReplacementTextInsert : ExpressionReplacement
    {
        private int textPosition;
        readonly string addedText;

        public ExpressionReplacementTextInsert(MathExpressionContent exprContent, MathLocation location, int textPosition, string addedText) 
            : base(exprContent)
        {
            this.location = location;
            this.textPosition = textPosition;
            this.addedText = addedText;
            this.ValidReplacement = Validate();
        }

        private bool Validate()
        {
            MathOnlyObj textObject = location.Get(ExprContent.HighlightExpression.MathExpr);
            if (MathOnlyObj.IsTextObject(textObject)) return true;
            if (MathOnlyObj.IsParagraph(textObject)) return true;
            if (MathOnlyObj.IsEmptyBox(textObject)) return true;
            return false;
        }

        /// <summary>
        /// Edits the live expression in place after taking the undo. A selection inside the target
        /// is deleted first, and when the caret is at the selection's end the insert position moves
        /// back by its length. The text is then inserted and the caret placed just after it.
        /// </summary>
        internal override ExpressionReplacement MakeReplacement()
        {
            var insertTimer = SymTimer.Start("TextInsertReplace");
            ExpressionReplacement undo = BuildUndo();

            MathOnlyObj textObject = location.Get(ExprContent.HighlightExpression.MathExpr);
            if (MathOnlyObj.IsTextObject(textObject))
            {
                string text = textObject.Properties.GetText();
                HighlightProperty highlight = textObject.GetHighlightProperty();
                if (highlight != null)
                {
                    // Example: in "abcdefg" with 2–5 selected, the caret at the end and
                    // textPosition 5, the text becomes "abfg" and the insert position 2.
                    int count = highlight.HighlightEnd - highlight.HighlightStart;
                    if (count > 0)
                    {
                        text = text.Remove(highlight.HighlightStart, count);
                        if (highlight.MarkEnd == MarkType.Caret)
                        {
                            textPosition -= count;
                        }
                    }
                }

                // Clamped so Insert cannot throw when the position is past the end of the text.
                if (textPosition > text.Length)
                {
                    textPosition = text.Length;
                }

                string replacementText = text.Insert(textPosition, addedText);
                textPosition += addedText.Length;
                textObject.Properties.SetText(replacementText);
            }
            else if (MathOnlyObj.IsEmptyBox(textObject))
            {
                // An empty box is replaced by a text object holding only addedText, and the caret
                // moves past it.
                textPosition += addedText.Length;
                textObject.ReplaceBy(MathCommon.NewText(addedText));
            }
            else if (MathOnlyObj.IsParagraph(textObject))
            {
                HighlightProperty highlight = textObject.GetHighlightProperty();
                if (highlight != null)
                {
                    int count = highlight.HighlightEnd - highlight.HighlightStart;
                    RemoveCharactersFromParagraph(textObject, highlight.HighlightStart, count);
                    if (highlight.MarkEnd == MarkType.Caret)
                    {
                        textPosition -= count;
                    }
                }

                // When no text child covers the position, the paragraph is left without the
                // insertion.
                Tuple<int, MathOnlyObj> selectedTextInfo = FindSelectedTextInParagraph(textPosition, textObject);
                if (selectedTextInfo != null)
                {
                    MathOnlyObj item = selectedTextInfo.Item2;
                    int itemStartPosition = selectedTextInfo.Item1;
                    string text = item.Properties.GetText();
                    // Subtracting the item's start converts the paragraph position into an offset
                    // within that item's text.
                    string replacementText = text.Insert(textPosition - itemStartPosition, addedText);
                    textPosition += addedText.Length;
                    item.Properties.SetText(replacementText);
                }
            }
            else
            {
                // Validate at construction accepts only the three kinds handled above, so any
                // other node here is treated as an error.
                throw new System.Exception("Invalid text object");
            }

            textObject.SetHighlightProperty(textPosition);
            insertTimer.Stop();
            return undo;
        }

        /// <summary>
        /// Returns the first text child whose range, end included, contains textPosition, together
        /// with that child's start position. A position on a boundary belongs to the earlier item,
        /// so with "ab" then "cd", position 2 gives "ab" at start 0.
        /// </summary>
        private Tuple<int,MathOnlyObj> FindSelectedTextInParagraph(int textPosition, MathOnlyObj subExpr)
        {
            int startPosition = 0;
            foreach (MathOnlyObj item in subExpr)
            {
                if (MathOnlyObj.IsTextObject(item))
                {
                    string text = item.Properties.GetText();
                    if (text != null)
                    {
                        if (textPosition >= startPosition && textPosition <= startPosition + text.Length)
                        {
                            return new Tuple<int, MathOnlyObj>(startPosition, item);
                        }

                        startPosition += text.Length;
                    }
                }
                else
                {
                    startPosition++;
                }
            }

            return null;
        }
    }

    public class ExpressionReplacementTextDelete : ExpressionReplacement
    {
        private readonly int numChar;
        private readonly int textPosition;

        public ExpressionReplacementTextDelete(MathExpressionContent exprContent, MathLocation location, 
                                               int textPosition, int numChar) 
            : base(exprContent)
        {
            this.location = location;
            this.textPosition = textPosition;
            this.numChar = numChar;

            // A missing node makes the delete invalid, and a non-paragraph node needs text at
            // least textPosition + numChar long; paragraphs are not range-checked here.
            MathOnlyObj expr = location.Get(ExprContent.HighlightExpression.MathExpr);
            if (expr == null)
            {
                this.ValidReplacement = false;
            }
            else if (expr.NameID != NamesRegions.Paragraph)
            {
                string text = expr.Properties.GetText();
                if (text == null)
                {
                    this.ValidReplacement = false;
                }
                else if (text.Length < textPosition + numChar)
                {
                    this.ValidReplacement = false;
                }
            }

            NewEditMode = EditType.Expression;
        }

        /// <summary>
        /// Text objects use DeleteCharacters and paragraphs the shared range removal; for any other
        /// node only the caret is moved to textPosition.
        /// </summary>
        internal override ExpressionReplacement MakeReplacement()
        {
            ExpressionReplacement undo = BuildUndo();

            MathOnlyObj textExpr = location.Get(ExprContent.HighlightExpression.MathExpr);
            if (MathOnlyObj.IsTextObject(textExpr))
            {
                DeleteCharacters();
            }
            else if (MathOnlyObj.IsParagraph(textExpr))
            {
                RemoveCharactersFromParagraph(textExpr, textPosition, numChar);
            }

            textExpr.SetHighlightProperty(textPosition);

            return undo;
        }

        private void DeleteCharacters()
        {
            // Clears highlight marks throughout the expression before the new caret is set.
            ExprContent.HighlightExpression.MathExpr.ClearHighlight();

            MathOnlyObj textExpr = location.Get(ExprContent.HighlightExpression.MathExpr);
            string text = textExpr.Properties.GetText();

            if (text == null)
            {
                return;
            }

            // Deleting the whole text, or more, replaces the node with an empty text object and
            // puts the caret at 1 instead of calling Remove.
            if (text.Length <= numChar)
            {
                textExpr.ReplaceBy(MathCommon.NewText(string.Empty));
                textExpr.SetHighlightProperty(1);
            }
            else
            {
                text = text.Remove(textPosition, numChar);
                textExpr.Properties.SetText(text);
                textExpr.SetHighlightProperty(textPosition);
            }
        }
    }

    /// <summary>
    /// Handles typing into a name or number: ErrorMessage and ErrorCaption come from the last
    /// name/number validation and are empty before any validation has run.
    /// </summary>
    public class ExpressionReplacementNameEdit : ExpressionReplacement
    {
        private SymNameNumberValidation validation;

        public string ErrorMessage
        {
            get
            {
                if (validation == null) return string.Empty;
                return validation.Message;
            }
        }

        public string ErrorCaption
        {
            get
            {
                if (validation == null) return string.Empty;
                return validation.Caption;
            }
        }

        protected ExpressionReplacementNameEdit(MathExpressionContent exprContent)
            : base(exprContent)
        {
        }

        /// <summary>
        /// Typing into an empty box or empty text creates a new name or number and switches to Name
        /// mode. An existing object is edited at the caret only when already in Name mode.
        /// Otherwise, or when the text fails validation, ValidReplacement is false.
        /// </summary>
        public ExpressionReplacementNameEdit(MathExpressionContent exprContent, string newText)
            : base(exprContent)
        {
            MathOnlyObj newObject = null;
            MathOnlyObj existingSubExpr = exprContent.SubExpr.MathExpr;
            if (existingSubExpr != null)
            {
                if (MathOnlyObj.IsEmptyBox(existingSubExpr) || MathOnlyObj.IsEmptyText(existingSubExpr))
                {
                    newObject = NewObject(existingSubExpr, newText);
                    NewEditMode = EditType.Name;
                }
                else if (exprContent.EditMode == EditType.Name)
                {
                    newObject = EditObject(existingSubExpr, newText);
                }
            }

            if (newObject != null)
            {
                Setup(newObject);
            }
            else
            {
                this.ValidReplacement = false;
            }
        }

        /// <summary>
        /// A valid name takes precedence over a valid number; text that is neither gives null. The
        /// caret goes after the typed text.
        /// </summary>
        protected MathOnlyObj NewObject(MathOnlyObj subExpr, string newText)
        {
            MathOnlyObj rtn = null;

            validation = new SymNameNumberValidation(newText);
            if (validation.ValidName)
            {
                rtn = NewNameExpression(subExpr, newText);
            }
            else if (validation.ValidNumber)
            {
                rtn = NewNumberExpression(subExpr, newText);
            }

            rtn?.SetHighlightProperty(newText.Length);

            return rtn;
        }

        /// <summary>
        /// Any selection is removed first and the caret moved to its start, then newText is
        /// inserted at the caret. A valid name renames a name or turns a number into a name; a
        /// valid number edits a number or turns a name into a number. Example: "ab" with the caret
        /// at 1 and "x" typed becomes "axb" with the caret at 2.
        /// </summary>
        protected MathOnlyObj EditObject(MathOnlyObj subExpr, string newText)
        {
            MathOnlyObj rtn = null;
            HighlightMark caret = new HighlightMark(ExprContent.HighlightExpression.MathExpr, MarkType.Caret, true);
            if (caret != null)
            {
                string exprText = MathOnlyObj.IsNumWithValue(subExpr) ? subExpr.Value.ValueString : subExpr.Name;

                HighlightProperty selection = subExpr.GetHighlightProperty();
                if (selection != null)
                {
                    if (selection.HighlightEnd > selection.HighlightStart)
                    {
                        int length = selection.HighlightEnd - selection.HighlightStart;
                        exprText = exprText.Remove(selection.HighlightStart, length);
                        caret.TextPosition = selection.HighlightStart;
                    }
                }

                string editedText = exprText.Insert(caret.TextPosition, newText);

                validation = new SymNameNumberValidation(editedText);
                if (validation.ValidName)
                {
                    if (MathOnlyObj.IsNameOnly(subExpr, ExprContent.TypeComparer))
                    {
                        rtn = RenameSubExpr(subExpr, editedText);
                    }
                    else if (MathOnlyObj.IsNumWithValue(subExpr))
                    {
                        rtn = NewNameExpression(subExpr, editedText);
                    }

                    rtn?.SetHighlightProperty(caret.TextPosition + newText.Length);
                }
                else if (validation.ValidNumber)
                {
                    if (MathOnlyObj.IsNumWithValue(subExpr))
                    {
                        rtn = EditNumber(subExpr, editedText);
                    }
                    else if (MathOnlyObj.IsNameOnly(subExpr, ExprContent.TypeComparer))
                    {
                        rtn = NewNumberExpression(subExpr, editedText);
                    }

                    rtn?.SetHighlightProperty(caret.TextPosition + newText.Length);
                }
            }

            return rtn;
        }

        /// <summary>
        /// Accepts the text only if it matches the number's "F18" formatting once padded: a missing
        /// decimal point is added, a leading "." gets a "0", and zeros are appended up to the
        /// formatted length. Example: "1.5" pads to "1.500000000000000000", matching 1.5 formatted
        /// with F18, so it is accepted; a mismatch or unparsable text beeps and returns null.
        /// </summary>
        protected MathOnlyObj EditNumber(MathOnlyObj subExpr, string newText)
        {
            MathOnlyObj rtn = null;

            double newObj;
            if (double.TryParse(newText, out newObj))
            {
                string exprString = newObj.ToString("F18");
                string paddedText;
                if (!newText.Contains('.'))
                {
                    paddedText = newText + ".";
                }
                else if (newText[0] == '.')
                {
                    paddedText = "0" + newText;
                }
                else
                {
                    paddedText = newText;
                }

                while (paddedText.Length < exprString.Length)
                {
                    paddedText += "0";
                }

                if (paddedText == exprString)
                {
                    rtn = RenameValue(subExpr, newText);
                }
                else
                {
                    UICommon.WarningBeep();

                }
            }
            else
            {
                UICommon.WarningBeep();
            }

            return rtn;
        }

        private MathOnlyObj NewNameExpression(MathOnlyObj subExpr, string newText)
        {
            NewAutocomplete = newText.Length > 1 ? AutocompleteSetting.Show : AutocompleteSetting.Show;
            // Registers the typed text as a name in the member's default namespace and copies the
            // old object's properties onto the new one.
            MathOnlyObj rtn = new MathOnlyObj(MathCommon.NameList.RegisterName(newText, ExprContent.Container.Member.DefaultNamespace));
            rtn.Properties.AddRange(subExpr.Properties.Items);
            return rtn;
        }

        /// <summary>
        /// Builds a Num object whose value property holds the typed text, followed by the old
        /// object's properties.
        /// </summary>
        private MathOnlyObj NewNumberExpression(MathOnlyObj subExpr, string newText)
        {
            NewAutocomplete = AutocompleteSetting.Show;
            MathOnlyObj rtn = new MathOnlyObj(NamesMath.Num);
            rtn.Properties.Add(new ValueProperty(newText));
            rtn.Properties.AddRange(subExpr.Properties.Items);
            return rtn;
        }
    }

    /// <summary>
    /// Backspace on a name or a number with a value becomes a replacement through Setup; any other
    /// sub-expression marks the edit invalid.
    /// </summary>
    public class ExpressionReplacementBackspace : ExpressionReplacement
    {
        public ExpressionReplacementBackspace(MathExpressionContent exprContent)
            : base(exprContent)
        {
            MathOnlyObj newObject = null;
            MathOnlyObj subExpr = exprContent.SubExpr.MathExpr;
            if (MathOnlyObj.IsNameOnly(subExpr, ExprContent.TypeComparer))
            {
                newObject = BackspaceNameOnly(subExpr);
            }
            else if (MathOnlyObj.IsNumWithValue(subExpr))
            {
                newObject = BackspaceOnNumber(subExpr);
            }
            else
            {
                this.ValidReplacement = false;
            }

            if (newObject != null)
            {
                Setup(newObject);
            }
        }

        /// <summary>
        /// A selection is deleted if there is one; otherwise the character before the caret goes,
        /// and a caret at 0 makes the edit invalid. Removing the last character turns the name into
        /// an empty box through UpdateName.
        /// </summary>
        private MathOnlyObj BackspaceNameOnly(MathOnlyObj subExpr)
        {
            HighlightMark caret = subExpr.GetHighlightMark(MarkType.Caret);
            if (caret != null)
            {
                HighlightProperty selection = subExpr.GetHighlightProperty();
                int length = selection.HighlightEnd - selection.HighlightStart;
                if (length > 0)
                {
                    string newText = subExpr.Name.Remove(selection.HighlightStart, length);
                    return UpdateName(subExpr, newText, selection.HighlightStart);
                }
                else if (caret.TextPosition > 0)
                {
                    string newText = subExpr.Name.Remove(caret.TextPosition - 1, 1);
                    return UpdateName(subExpr, newText, caret.TextPosition - 1);
                }
                else
                {
                    this.ValidReplacement = false;
                }
            }

            return null;
        }

        private MathOnlyObj BackspaceOnNumber(MathOnlyObj subExpr)
        {
            string exprText = subExpr.Value.ValueString;
            // A single-character number becomes an empty box whatever the caret position.
            if (exprText.Length == 1)
            {
                MathOnlyObj rtn = ToEmptyBox();
                rtn.SetHighlightProperty(1);
                return rtn;
            }

            HighlightMark caret = subExpr.GetHighlightMark(MarkType.Caret);
            if (caret != null)
            {
                HighlightProperty selection = subExpr.GetHighlightProperty();
                int length = selection.HighlightEnd - selection.HighlightStart;
                if (length > 0)
                {
                    string text = exprText.Remove(selection.HighlightStart, length);
                    MathOnlyObj rtn = RenameValue(subExpr, text);
                    rtn.SetHighlightProperty(selection.HighlightStart);
                    return rtn;
                }
                else if (caret.TextPosition > 0)
                {
                    string text = exprText.Remove(caret.TextPosition - 1, 1);
                    MathOnlyObj rtn = RenameValue(subExpr, text);
                    rtn.SetHighlightProperty(caret.TextPosition - 1);
                    return rtn;
                }
                else
                {
                    this.ValidReplacement = false;
                }
            }

            return null;
        }

    }
}
