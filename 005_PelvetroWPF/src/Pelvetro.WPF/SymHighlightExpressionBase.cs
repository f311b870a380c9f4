/*
 * Handles the unmodified key and mouse cases for highlighted expression content: Backspace on a
 * name, Up and Down arrows that move the highlight through the expression tree and its positioned
 * containers, and left-click that picks a new highlight target. The methods share ActiveContent,
 * ExprContent and docContent. Each move clears the existing document highlight before setting a
 * new one, then makes the new target ActiveContent so the next key starts from it. Navigation
 * methods return true only when they moved the highlight or changed the edit mode.
 */
using System.Linq;
using Pelvetro.DataController;
using Pelvetro.Engine;
using Pelvetro.VisualDisplay;

namespace Pelvetro.WPF
{
    /// <summary>
    /// Abstract layer over the auto-complete highlight; subclasses inherit these overridden
    /// no-modifier navigation handlers.
    /// </summary>
    public abstract class SymHighlightExpressionBase : SymHighlightAutoComplete
    {
        #region Constructors
        public SymHighlightExpressionBase(EditableContentBase docContent) : base(docContent) { }
        public SymHighlightExpressionBase(SymHighlightBase previousHighlight) : base(previousHighlight) { }
        #endregion

        #region Methods

        #region Edit
        /// <summary>
        /// Builds an ExpressionReplacementBackspace from the current expression content and acts
        /// only when the content is editable and the replacement reports itself valid; otherwise
        /// nothing changes and false is returned.
        /// </summary>
        protected bool BackspaceName()
        {
            if (ExprContent != null && ExprContent.Editable)
            {
                ExpressionReplacementBackspace replacement = new ExpressionReplacementBackspace(ExprContent);
                if (replacement.ValidReplacement)
                {
                    // Set before the replace command is processed, so the flag is already in place
                    // when the command runs.
                    ExprContent.BringIntoViewFlag = true;
                    IActionCommand replaceExprCommand = ExprContent.GetReplaceExprCommand(replacement);
                    ExprContent.ProcessCommand(replaceExprCommand);
                    // Sent after the replacement so highlight listeners see the edited expression.
                    ExprContent.ProcessCommand(new NotifyHighlightChange(true));
                    return true;
                }
            }
            return false;
        }
        #endregion

        #region Navigation

        #region UpArrow
        /// <summary>
        /// Moves the highlight one level outward: first to the parent of SubExpr inside the
        /// highlighted expression, and only if that fails, from a positioned item to its enclosing
        /// ExpressionContainer.
        /// </summary>
        protected override bool UpArrowNone()
        {
            if (ActiveContent != null && ActiveContent.Editable)
            {
                if (ExprContent != null)
                {
                    // When SubExpr is the whole HighlightExpression there is no parent inside the
                    // expression, so the parent lookup is skipped.
                    if (ExprContent.SubExpr != ExprContent.HighlightExpression)
                    {
                        var parent = ExprContent.HighlightExpression.Parent(ExprContent.SubExpr);
                        if (parent != null)
                        {
                            docContent.ClearHighlight();
                            ExprContent.SetHighlightSubExpr(parent);
                            return true;
                        }
                    }
                }

                // Reached when there is no ExprContent or no parent was found; this path needs
                // ActiveContent to be a PositionedContent owned by an ExpressionContainer.
                PositionedContent pos = ActiveContent as PositionedContent;
                if (pos != null)
                {
                    ExpressionContainer expr = pos.PositionedObject.ParentObj as ExpressionContainer;
                    if (expr != null)
                    {
                        PositionedContent parentPos = docContent.GetPositionedContent(expr);
                        if (parentPos != null)
                        {
                            docContent.ClearHighlight();
                            parentPos.SetHighlight();
                            ActiveContent = parentPos;
                            return true;
                        }
                    }
                }
            }
            return false;
        }
        #endregion

        #region DownArrow
        /// <summary>
        /// Moves inward. For a highlighted sub-expression it tries the parameter at index 1 of its
        /// display, and otherwise switches to name edit mode if the sub-expression allows it. With
        /// no sub-expression, an active ExpressionContainerContent hands the highlight to its first
        /// positioned item.
        /// </summary>
        protected override bool DownArrowNone()
        {
            if (ActiveContent != null && ActiveContent.Editable)
            {
                if (ExprContent != null && ExprContent.SubExpr != null)
                {
                    ParamDispObj param = ExprContent.SubExpr.DisplayExpr.GetParam(1);
                    if (param != null)
                    {
                        docContent.ClearHighlight();
                        ExprContent.SetHighlightSubExpr(param.MExpr);
                        return true;
                    }
                    else if (SymExpression.CanBeNameMode(ExprContent.SubExpr, ExprContent.TypeComparer))
                    {
                        // Unlike the other branches, the document highlight is not cleared
                        // wholesale: items that are ExprContent or contain its HighlightExpression
                        // keep their highlight, so the expression entering name mode stays
                        // highlighted.
                        foreach (ContentBase highlightedContent in docContent.GetHighlightedItems())
                        {
                            if (highlightedContent != ExprContent && !highlightedContent.Contains(ExprContent.HighlightExpression))
                            {
                                highlightedContent.ClearHighlight();
                            }
                        }
                        ExprContent.UpdateEditMode(EditType.Name, true, true);
                        return true;
                    }
                }
                else
                {
                    ExpressionContainerContent exprContainerContent = ActiveContent as ExpressionContainerContent;
                    if (exprContainerContent != null)
                    {
                        // The document highlight is cleared before the container is checked for
                        // items, so an empty container returns false with nothing highlighted.
                        docContent.ClearHighlight();
                        PositionedPaintObj ppo = exprContainerContent.ExprContainer.FirstOrDefault();
                        if (ppo != null)
                        {
                            PositionedContent pos = docContent.GetPositionedContent(ppo);
                            if (pos != null)
                            {
                                exprContainerContent.ClearHighlight();
                                pos.SetHighlight();
                                ActiveContent = pos;
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }
        #endregion

        #region MouseLeftUp
        /// <summary>
        /// A click on the document background goes to ClickNothing and returns early. A click on a
        /// math expression highlights the sub-expression under the pointer and places the caret,
        /// and any other content is highlighted as a whole. All non-background paths end with one
        /// NotifyHighlightChange and mark the click handled.
        /// </summary>
        protected override void MouseLeftUpNone(ContentClickInfo info)
        {
            if (info.ClickedContent == docContent)
            {
                ClickNothing(info);
                return;
            }

            SetCaretEnable();

            MathExpressionContent exprContent = info.ClickedContent as MathExpressionContent;
            if (exprContent != null)
            {
                // Captures the previously active sub-expression before highlights are cleared, so
                // that a click on that same sub-expression keeps name mode.
                SymExpression newSubExpr = null;

                MathExpressionContent activeExpr = ActiveContent as MathExpressionContent;
                if (activeExpr != null)
                {
                    newSubExpr = activeExpr.SubExpr;
                }

                docContent.ClearHighlight();

                if (exprContent.Editable)
                {
                    // Update the highlight, then check if the mouse was inside or 
                    // outside of it - might have hit the +/- button
                    exprContent.HighlightExpression.SetVisualHighlightChanged();

                    // The hit test uses the scrolled position. If it finds nothing, no
                    // sub-expression is highlighted and ActiveContent is unchanged, but the
                    // notification below is still sent.
                    SymExpression hitExpr = exprContent.HighlightExpression.GetSubExprAtExpressionMode(info.ScrolledPosition);
                    if (hitExpr != null)
                    {
                        // Name mode is left only when the click lands on a different
                        // sub-expression than the one that was active.
                        if (exprContent.EditMode == EditType.Name && hitExpr != newSubExpr)
                        {
                            exprContent.UpdateEditMode(EditType.Expression, false, false);
                        }
                        exprContent.SetHighlightSubExpr(hitExpr);
                        ActiveContent = exprContent;

                        // set highlight start and end in MENumber
                        int caretPosition = hitExpr.GetCaretPosition(info.ScrolledPosition);
                        // The caret index derived from the click point sets the highlight in the
                        // math expression, and Caret.XPos is then copied from the caret's new X.
                        hitExpr.MathExpr.SetHighlightProperty(caretPosition);
                        Caret.XPos = Caret.X;
                    }
                }
                else
                {
                    // For non-editable content the click point is ignored: name mode is dropped
                    // and the whole HighlightExpression is highlighted.
                    if (exprContent.EditMode == EditType.Name)
                    {
                        exprContent.UpdateEditMode(EditType.Expression, false, false);
                    }

                    docContent.ClearHighlight();
                    exprContent.SetHighlightSubExpr(exprContent.HighlightExpression);
                }
            }
            else
            {   // not a math expr content
                docContent.ClearHighlight();
                info.ClickedContent.SetHighlight();
                ActiveContent = info.ClickedContent;
            }
            // Sent once after every branch, asking for the caret X position and the properties to
            // be updated.
            docContent.ProcessCommand(new NotifyHighlightChange() { UpdateCaretXPos = true, UpdateProperties = true });
            info.Handled = true;
        }
        #endregion

        #endregion

        #endregion
    }
}
