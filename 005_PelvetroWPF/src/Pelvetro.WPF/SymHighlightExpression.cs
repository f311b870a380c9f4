/*
 * Handles keys, typed text and double-clicks while a math expression is highlighted as a whole
 * rather than having its name text edited. The constructor that takes a previous highlight
 * switches a value property to its non-full display, so moving between the two states flips the
 * value's form. Plain arrows first move the highlight between sub-expressions of the active
 * expression content. Only when no neighbour exists and the whole expression is highlighted do
 * they jump to the previous or next positioned object in the document. Shift arrows first try a
 * shift-arrow command and otherwise grow or shrink a selection among the siblings in the parent
 * ExpressionContainer. Backspace and double-click can hand the sub-expression over to name
 * editing.
 */
using System.Linq;
using Pelvetro.DataController;
using Pelvetro.Engine;
using Pelvetro.VisualDisplay;

namespace Pelvetro.WPF
{
    /// <summary>
    /// Expression-mode highlight state. EditMode reports Expression, and most input is either
    /// handled here or passed to the document content.
    /// </summary>
    public class SymHighlightExpression : SymHighlightExpressionBase
    {
        #region Constructors
        /// <summary>
        /// Starts from document content and leaves the value display as it is.
        /// </summary>
        public SymHighlightExpression(EditableContentBase docContent) : base(docContent) { }
        /// <summary>
        /// Entered from another highlight state. The highlighted sub-expression's value property is
        /// reshaped so that it matches expression mode.
        /// </summary>
        public SymHighlightExpression(SymHighlightBase previousHighlight) : base(previousHighlight) 
        {
            // if previously there was word wrap change it to a fraction
            if (ExprContent != null && ExprContent.SubExpr != null)
            {
                MathOnlyObj mathExpr = ExprContent.SubExpr.MathExpr;
                // The as-cast yields null when the value is not a ValueProperty, and the
                // expression is then left unchanged.
                ValueProperty valProp = mathExpr.Properties.GetValue() as ValueProperty;
                if (valProp != null)
                {
                    // SetFullDisplay(false) returns the value to show, and that result replaces
                    // the expression's current value.
                    mathExpr.Value = valProp.SetFullDisplay(false);
                    // Marks the content for re-rendering so that the new value form is drawn.
                    ExprContent.SetRenderingChanged(true);
                }
            }
        }
        #endregion

        #region Properties
        public override EditType EditMode
        {
            get { return EditType.Expression; }
        }
        #endregion

        #region Methods

        #region Edit
        /// <summary>
        /// Backspace with no modifier. A sub-expression that can be shown as a name gets its caret
        /// put at the end of its text, and BackspaceName then removes from there. Any other
        /// sub-expression passes the key to its parent content. Returns false when there is no
        /// expression content, or when BackspaceName finds no valid replacement; the parent is not
        /// tried in that second case.
        /// </summary>
        protected override bool BackspaceNoneDefault()
        {
            if (ExprContent != null)
            {
                SymExpression subExpr = ExprContent.SubExpr;

                if (SymExpression.CanBeNameMode(subExpr, ExprContent.TypeComparer))
                {
                    // Generic expr modes highlight the name but num renders the value so if the users
                    // hits backspace use the length of the value
                    int startIndex = subExpr.MathExpr.Name.Length;
                    // For a number whose value string is "3.14", startIndex becomes 4 whatever the
                    // name's length, so the caret sits after the last digit.
                    if (subExpr.MathExpr.NameID == NamesMath.Num &&
                        subExpr.MathExpr.Value != null)
                    {
                        startIndex = subExpr.MathExpr.Value.ValueString.Length;
                    }
                    // Stores the caret index in the expression's highlight property before any
                    // text is removed.
                    subExpr.MathExpr.SetHighlightProperty(startIndex);
                    // Announces the moved caret before BackspaceName replaces the expression.
                    docContent.ProcessCommand(new NotifyHighlightChange(true));

                    if (BackspaceName())
                    {
                        return true;
                    }
                }
                else if (ExprContent.ParentContent != null)
                {
                    // Non-name expressions are not edited here; the parent's Backspace result is
                    // returned as is.
                    return ExprContent.ParentContent.Backspace();
                }
            }
            return false;
        }
        #endregion

        #region Navigation

        #region LeftArrow
        /// <summary>
        /// Left arrow with no modifier, in three steps. First it moves to a left neighbour inside
        /// the expression. Next it stops if a nested part is highlighted. Last it jumps to the
        /// previous positioned object in the document. Nothing happens unless the active content is
        /// a PositionedContent.
        /// </summary>
        protected override bool LeftArrowNone()
        {
            PositionedContent pos = ActiveContent as PositionedContent;
            if (pos != null)
            {
                if (ExprContent != null)
                {
                    // GetRightLeftExpr gives the neighbouring sub-expression to the left, or null
                    // when there is none.
                    SymExpression rightLeftExpr = GetRightLeftExpr(ExprContent, KeyDirection.Left);
                    if (rightLeftExpr != null)
                    {
                        ExprContent.SetHighlightSubExpr(rightLeftExpr);
                        return true;
                    }

                    // HighlightExpression differs from SubExpr when only a nested part is
                    // highlighted. The key is then refused instead of leaving the expression, so
                    // only a fully highlighted expression can jump to another object.
                    if (ExprContent.HighlightExpression != ExprContent.SubExpr)
                    {
                        return false;
                    }
                }
                // PreviousExpression returns null at the first object, and the method then returns
                // false.
                PositionedPaintObj prevObj = docContent.PreviousExpression(pos.PositionedObject);
                if (prevObj != null)
                {
                    PositionedContent pos2 = docContent.GetPositionedContent(prevObj);
                    if (pos2 != null)
                    {
                        // The current highlight is cleared first so that only the new object ends
                        // up highlighted.
                        ClearHighlight();
                        pos2.SetHighlight();

                    }
                    // Returns true even when prevObj has no positioned content, so the key is used
                    // up without any visible change.
                    return true;
                }
            }
            return false;
        }
        #endregion

        #region RightArrow
        /// <summary>
        /// Mirror of LeftArrowNone: it moves right within the expression, then to NextExpression in
        /// the document.
        /// </summary>
        protected override bool RightArrowNone()
        {
            PositionedContent pos = ActiveContent as PositionedContent;
            if (pos != null)
            {
                if (ExprContent != null)
                {
                    SymExpression rightLeftExpr = GetRightLeftExpr(ExprContent, KeyDirection.Right);
                    if (rightLeftExpr != null)
                    {
                        ExprContent.SetHighlightSubExpr(rightLeftExpr);
                        return true;
                    }

                    if (ExprContent.HighlightExpression != ExprContent.SubExpr)
                    {
                        return false;
                    }
                }

                PositionedPaintObj nextObj = docContent.NextExpression(pos.PositionedObject);
                if (nextObj != null)
                {
                    PositionedContent pos2 = docContent.GetPositionedContent(nextObj);
                    if (pos2 != null)
                    {
                        ClearHighlight();
                        pos2.SetHighlight();

                    }
                    return true;
                }
            }
            return false;
        }

        #endregion

        /// <summary>
        /// Ctrl with left or right behaves exactly like the plain arrow in this state.
        /// </summary>
        protected override bool RightArrowCtrl()
        {
            return RightArrowNone();
        }

        protected override bool LeftArrowCtrl()
        {
            return LeftArrowNone();
        }

        /// <summary>
        /// Ctrl and Shift with up or down are handled entirely by the document content.
        /// </summary>
        protected override bool UpArrowCtrl()
        {
            return docContent.UpArrowCtrl();
        }

        protected override bool DownArrowCtrl()
        {
            return docContent.DownArrowCtrl();
        }

        protected override bool DownArrowShift()
        {
            return docContent.DownArrowShift();
        }

        protected override bool UpArrowShift()
        {
            return docContent.UpArrowShift();
        }

        /// <summary>
        /// The || short-circuits, so the sibling selection runs only when the shift-arrow command
        /// reports that it did nothing.
        /// </summary>
        protected override bool RightArrowShift()
        {
            return ExecuteShiftArrowFunction(NamesCommands.ShiftRightArrow) || RightArrowShiftPositioner();
        }

        /// <summary>
        /// Extends or shrinks a selection to the next sibling. This works only when the document
        /// content is a DocumentModuleContent and the active object's parent is an
        /// ExpressionContainer.
        /// </summary>
        private bool RightArrowShiftPositioner()
        {
            PositionedContent pos = docContent.ActiveContent as PositionedContent;
            if (pos != null)
            {
                DocumentModuleContent doc = docContent as DocumentModuleContent;
                if (doc != null)
                {
                    ExpressionContainer containerObj = pos.PositionedObject.ParentObj as ExpressionContainer;
                    if (containerObj != null)
                    {
                        // Re-marks the current object in the multiple selection with neither of
                        // its two marks set to the caret.
                        pos.SetHighlightMultiple(MarkType.None, MarkType.None);
                        // Example: the active object is at index 2 in a container of 3. currPos
                        // becomes 3, which is not less than Count, so nothing changes and false is
                        // returned.
                        int currPos = containerObj.IndexOf(pos.PositionedObject);
                        currPos++;
                        if (currPos < containerObj.Count)
                        {
                            PositionedPaintObj objToHighlight = containerObj[currPos];
                            PositionedContent nextObj = doc.GetPositionedContent(objToHighlight);
                            // An already highlighted neighbour means the selection is shrinking.
                            // The current object is cleared and the neighbour gets the caret on
                            // its first mark. Otherwise the selection grows and the caret goes on
                            // the neighbour's second mark.
                            if (objToHighlight.IsHighlighted())
                            {
                                pos.ClearHighlight();
                                nextObj.SetHighlightMultiple(MarkType.Caret, MarkType.None);
                            }
                            else
                            {
                                nextObj.SetHighlightMultiple(MarkType.None, MarkType.Caret);
                            }
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        protected override bool LeftArrowShift()
        {
            return ExecuteShiftArrowFunction(NamesCommands.ShiftLeftArrow) || LeftArrowShiftPositioner();
        }

        /// <summary>
        /// Mirror of RightArrowShiftPositioner toward the previous sibling, except that the current
        /// object's marks are left as they are.
        /// </summary>
        private bool LeftArrowShiftPositioner()
        {
            PositionedContent pos = docContent.ActiveContent as PositionedContent;
            if (pos != null)
            {
                DocumentModuleContent doc = docContent as DocumentModuleContent;
                if (doc != null)
                {
                    ExpressionContainer containerObj = pos.PositionedObject.ParentObj as ExpressionContainer;
                    if (containerObj != null)
                    {
                        // An active object at index 0 gives -1, so the method returns false at the
                        // start of the container.
                        int currPos = containerObj.IndexOf(pos.PositionedObject);
                        currPos--;
                        if (currPos >= 0)
                        {
                            PositionedPaintObj objToHighlight = containerObj[currPos];
                            PositionedContent prevObj = doc.GetPositionedContent(objToHighlight);
                            // When shrinking, the caret goes on the previous object's second mark.
                            // When growing, it goes on the first mark, which is the reverse of the
                            // rightward case.
                            if (objToHighlight.IsHighlighted())
                            {
                                pos.ClearHighlight();
                                prevObj.SetHighlightMultiple(MarkType.None, MarkType.Caret);
                            }
                            else
                            {
                                prevObj.SetHighlightMultiple(MarkType.Caret, MarkType.None);
                            }
                            return true;
                        }
                    }
                }
            }
            return false;
        }
        #endregion

        #region TextInput
        /// <summary>
        /// Lets the base handle the character first, and does nothing more once the gesture is
        /// marked handled.
        /// </summary>
        public override void TextInput(ProcessCharGesture processGesture)
        {
            base.TextInput(processGesture);

            if (processGesture.Handled)
            {
                return;
            }

            // With exactly one highlighted item that is an empty box, typing starts name entry in
            // the box. Otherwise the gesture is looked up as a command.
            if (docContent.GetHighlightedItems().Count() == 1 && ExprContent != null && SymExpression.IsEmptyBox(ExprContent.SubExpr))
            {
                TextInputNameMode(processGesture, true);
                processGesture.Handled = true;
            }
            else
            {
                // When the mapped command is not processed, the gesture stays unhandled for later
                // handlers.
                PelvetroCommand command = DataProvider.GetCommand(processGesture.Gesture);
                if (ProcessSymCommand(command))
                {
                    processGesture.Handled = true;
                }
            }
        }
        #endregion

        #region MouseLeftDoubleClick
        /// <summary>
        /// Double-clicking this state's own expression, when it can be shown as a name, switches it
        /// to Name mode. An undefined name also opens expression autocomplete. Every other
        /// double-click goes to the base.
        /// </summary>
        protected override void MouseLeftDoubleClick(ContentClickInfo info)
        {
            if (info.ClickedContent == ExprContent)
            {
                if (ExprContent.SubExpr != null)
                {
                    if (SymExpression.CanBeNameMode(ExprContent.SubExpr, ExprContent.TypeComparer))
                    {
                        ExprContent.UpdateEditMode(EditType.Name, false, false);
                        // Announces the mode switch before autocomplete may be shown for the same
                        // expression.
                        ExprContent.ProcessCommand(new NotifyHighlightChange(false));

                        if (SymExpression.IsUndefined(ExprContent.SubExpr, 0, ExprContent.TypeComparer))
                        {
                            ShowAutocomplete showAutocompleteCommand = new ShowAutocomplete(AutocompleteMode.Expression);
                            ExprContent.ProcessCommand(showAutocompleteCommand);
                        }
                    }
                    else
                    {
                        base.MouseLeftDoubleClick(info);
                    }
                }
            }
            else
            {
                base.MouseLeftDoubleClick(info);
            }
        }
        #endregion

        #endregion
    }
}
