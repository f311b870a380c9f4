/*
 * Handles input while the name text, or a number's value text, of a highlighted expression is
 * edited with a caret. On entry the value property is set to full display, the reverse of the
 * expression state. Left and right move the caret inside the sub-expression and then announce a
 * highlight change. Up and down return to expression mode, and Ctrl arrows map to Home and End.
 * Shift arrows on a bare empty box try the shift-arrow command and drop back to expression mode.
 * Backspace and Delete first try a name-level replacement and then fall back to parent or document
 * handling.
 */
using Pelvetro.DataController;
using Pelvetro.Engine;
using Pelvetro.VisualDisplay;

namespace Pelvetro.WPF
{
    /// <summary>
    /// Name-mode highlight state built on SymHighlightTextBase's caret and text-highlight helpers.
    /// </summary>
    public class SymHighlightName : SymHighlightTextBase
    {
        #region Constructors
        public SymHighlightName(SymHighlightBase previousHighlight) : base(previousHighlight)   
        {
            // if previously there was word wrap change it to a fraction
            if (ExprContent != null && ExprContent.SubExpr != null)
            {
                MathOnlyObj mathExpr = ExprContent.SubExpr.MathExpr;
                ValueProperty valProp = mathExpr.Properties.GetValue() as ValueProperty;
                if (valProp != null)
                {
                    // Passes true, the reverse of the expression-mode constructor, so each move
                    // between the two states toggles the value's display form.
                    mathExpr.Value = valProp.SetFullDisplay(true);
                    ExprContent.SetRenderingChanged(true);
                }
            }
        }
        #endregion

        #region Properties
        public override EditType EditMode
        {
            get { return EditType.Name; }
        }
        #endregion

        #region Methods

        #region Selection
        /// <summary>
        /// The caret is shown only for an expression that is just a name, or for a number that has
        /// a value. It is hidden when there is no sub-expression.
        /// </summary>
        protected override void SetCaretEnable()
        {
            if (ExprContent != null && ExprContent.SubExpr != null)
            {
                MathOnlyObj mathOnlyObj = ExprContent.SubExpr.MathExpr;
                if (MathOnlyObj.IsNameOnly(mathOnlyObj, ExprContent.TypeComparer))
                {
                    Caret.Enabled = true;
                }
                else
                {
                    Caret.Enabled = MathOnlyObj.IsNumWithValue(mathOnlyObj);
                }
            }
            else
            {
                Caret.Enabled = false;
            }
        }
        #endregion

        #region Edit
        /// <summary>
        /// After autocomplete closes, text highlighting is re-applied from the start mark to the
        /// caret of the highlighted math expression. All other commands only go through the base.
        /// </summary>
        public override void CommandComplete(IActionCommand command)
        {
            base.CommandComplete(command);

            // The timer covers the whole switch and is stopped on every path.
            NamedTimer timer = SymTimer.Start("SymHighlightName-CommandComplete");
            switch (command.Command)
            {
                case ActionCommandType.NotifyAutocompleteClose:
                    if (ExprContent != null && ExprContent.SubExpr != null)
                    {
                        HighlightMark hiStartMark = new HighlightMark(ExprContent.HighlightExpression.MathExpr, MarkType.Start, true);
                        HighlightMark hiStopMark = new HighlightMark(ExprContent.HighlightExpression.MathExpr, MarkType.Caret, true);
                        UpdateTextHighlighting(hiStartMark, hiStopMark);
                    }
                    break;
            }
            timer.Stop();
        }
        #endregion

        #region Navigation

        #region Horizontal Arrow
        /// <summary>
        /// SubExpr.LeftArrowNone moves the text caret. Only when it moves is the caret X position
        /// and the property display refreshed. Otherwise false lets the key go on to other
        /// handlers.
        /// </summary>
        protected override bool LeftArrowNone()
        {
            if (ExprContent.SubExpr.LeftArrowNone())
            {
                ExprContent.ProcessCommand(new NotifyHighlightChange() { UpdateCaretXPos = true, UpdateProperties = true });
                return true;
            }
            return false;
        }

        protected override bool RightArrowNone()
        {
            if (ExprContent.SubExpr.RightArrowNone())
            {
                ExprContent.ProcessCommand(new NotifyHighlightChange() { UpdateCaretXPos = true, UpdateProperties = true });
                return true;
            }
            return false;
        }
        #endregion

        #region Vertical Arrow
        protected override bool UpArrowNone()
        {
            ExprContent?.UpdateEditMode(EditType.Expression, true, true);
            // we still want to return true when it returns false here because we don't want this 
            // key to be passed down but rather the left over highlight undone.
            return true;            
        }

        /// <summary>
        /// Like UpArrowNone, it always consumes the key, even when there is no expression content.
        /// </summary>
        protected override bool DownArrowNone()
        {
            ExprContent?.UpdateEditMode(EditType.Expression, true, true);
            return true;
        }
        #endregion

        /// <summary>
        /// A bare empty box with no parameters has no text to select. In that case the selection is
        /// extended by the shift-arrow command and the state returns to expression mode. Otherwise
        /// the text selection inside the sub-expression is extended.
        /// </summary>
        protected override bool LeftArrowShift()
        {
            if (ExprContent.SubExpr.MathExpr.NameID == NamesCore.EmptyBox && ExprContent.SubExpr.MathExpr.ParameterCount == 0)
            {
                if (ExecuteShiftArrowFunction(NamesCommands.ShiftLeftArrow))
                {
                    ExprContent.UpdateEditMode(EditType.Expression, true, true);
                    return true;
                }
            }
            if (ExprContent.SubExpr.LeftArrowShift())
            {
                ExprContent.ProcessCommand(new NotifyHighlightChange() { UpdateCaretXPos = true, UpdateProperties = true });
                return true;
            }
            return false;
        }

        protected override bool RightArrowShift()
        {
            if (ExprContent.SubExpr.MathExpr.NameID == NamesCore.EmptyBox && ExprContent.SubExpr.MathExpr.ParameterCount == 0)
            {
                if (ExecuteShiftArrowFunction(NamesCommands.ShiftRightArrow))
                {
                    ExprContent.UpdateEditMode(EditType.Expression, true, true);
                    return true;
                }
            }
            if (ExprContent.SubExpr.RightArrowShift())
            {
                ExprContent.ProcessCommand(new NotifyHighlightChange() { UpdateCaretXPos = true, UpdateProperties = true });
                return true;
            }
            return false;
        }

        /// <summary>
        /// Ctrl arrows map to HomeNone and EndNone, and Ctrl+Shift arrows map to HomeShift and
        /// EndShift, all from SymHighlightTextBase.
        /// </summary>
        protected override bool LeftArrowCtrl()
        {
            return HomeNone();
        }

        protected override bool RightArrowCtrl()
        {
            return EndNone();
        }

        protected override bool LeftArrowCtrlShift()
        {
            return HomeShift();
        }

        protected override bool RightArrowCtrlShift()
        {
            return EndShift();
        }
        #endregion

        #region Edit
        /// <summary>
        /// When BackspaceName finds no valid replacement, the key passes to the parent content. The
        /// property pattern checks that both ActiveContent and its ParentContent are non-null.
        /// </summary>
        protected override bool BackspaceNoneDefault()
        {
            if (BackspaceName())
            {
                return true;
            }

            return ActiveContent is { ParentContent: { } } && ActiveContent.ParentContent.Backspace();
        }

        /// <summary>
        /// Tries three handlers in order. The document's own Delete comes first, then a delete
        /// replacement on the name, then the base behaviour.
        /// </summary>
        protected override bool DeleteNoneDefault()
        {
            if (docContent.Delete())
            {
                return true;
            }
            if (ExprContent != null)
            {
                ExpressionReplacementDelete deleteReplacement = new ExpressionReplacementDelete(ExprContent);
                if (deleteReplacement.ValidReplacement)
                {
                    IActionCommand replaceExprCommand = ExprContent.GetReplaceExprCommand(deleteReplacement);
                    ExprContent.ProcessCommand(replaceExprCommand);
                    // Announces the highlight change after the replacement command has run.
                    ExprContent.ProcessCommand(new NotifyHighlightChange(false));
                    return true;
                }
            }

            return base.DeleteNoneDefault();
        }
        #endregion

        #region TextInput
        /// <summary>
        /// Every typed character goes to name-mode text input; the base TextInput is not called.
        /// </summary>
        public override void TextInput(ProcessCharGesture processGesture)
        {
            TextInputNameMode(processGesture, true);
        }
        #endregion

        #region MouseEvents
        /// <summary>
        /// Same double-click handling as the expression state: switch to Name mode and open
        /// autocomplete for undefined names.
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

        /// <summary>
        /// The command itself is ignored. Only the type of the active content decides whether
        /// commands are accepted.
        /// </summary>
        protected override bool CanProcessCommand(PelvetroCommand command)
        {
            return ActiveContent is MathExpressionContent || ActiveContent is ExpressionContainerContent;
        }
        #endregion

        #endregion
    }
}
