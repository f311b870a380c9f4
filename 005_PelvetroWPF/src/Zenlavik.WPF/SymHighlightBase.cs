/*
 * Provides the abstract base for highlight-driven editing of a document: it takes keyboard,
 * typed-text and mouse input, turns gestures into commands, and keeps the active content, caret
 * and highlight in step after each command completes. Key presses go through staged pipelines, and
 * each stage runs only while the gesture is still unhandled. The preview pass tries the virtual
 * per-key hooks, then arrow-key commands, then swallows navigation keys. The key-down pass tries
 * document pre-handling, then the bound command, then built-in defaults. CommandComplete reacts to
 * highlight notifications by regenerating layout, rendering, and repositioning the active content
 * and caret. Derived classes supply the edit mode and text input and override the hooks that
 * return false here.
 */
using Zenlavik.DataController;
using Zenlavik.Engine;
using Zenlavik.VisualDisplay;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Zenlavik.Core;

namespace Zenlavik.WPF
{
    /// <summary>
    /// Derived classes decide the edit mode and how typed characters are handled. The key and mouse
    /// hooks here either do nothing or return false, so a gesture no override takes falls through
    /// to the next stage.
    /// </summary>
    public abstract class SymHighlightBase
    {
        /// <summary>
        /// A counter shared by all instances: each constructor takes its current value as ID and
        /// advances it, so IDs start at 0 and rise by one per instance created.
        /// </summary>
        private static int nextID = 0;
        /// <summary>
        /// The document being edited. A highlight built from another one keeps the same document,
        /// so edits and notifications from either reach the same content.
        /// </summary>
        protected EditableContentBase docContent;
        /// <summary>
        /// Created anew for each instance over the same document, even when copying another
        /// highlight; only ProcessSymCommand uses it.
        /// </summary>
        private readonly CommandProcessor cmdProcessor;
        public int ID;

        #region Properties
        /// <summary>
        /// Edit mode this highlight type stands for. HighlightRect and ClickNothing compare it with
        /// a target mode to decide whether to send an EditModeChangeCommand.
        /// </summary>
        public abstract EditType EditMode
        {
            get;
        }

        /// <summary>
        /// Derived classes handle typed characters here; TextInputNameMode is available to them for
        /// name editing.
        /// </summary>
        public abstract void TextInput(ProcessCharGesture processGesture);

        /// <summary>
        /// Starts as a down click with no content at the origin, so LastClick reads (0,0) until
        /// ProcessPreviewMouseClick or ProcessMouseClick records a real click.
        /// </summary>
        public ContentClickInfo LastInfo { get; set; } = new ContentClickInfo(null, new Point(0, 0), ClickDirection.Down);
        public Point LastClick => LastInfo.ScrolledPosition;

        /// <summary>
        /// Caret and data provider come from the document, so all highlights on one document share
        /// them.
        /// </summary>
        protected CaretDisplayObj Caret => docContent.Caret;
        protected IDataProvider DataProvider => docContent.DataProvider;

        /// <summary>
        /// The content that keyboard defaults and expression edits act on. It is null after
        /// ClearHighlight until it is read again from the document or set by a click.
        /// </summary>
        public ContentBase ActiveContent { get; protected set; }
        /// <summary>
        /// Null whenever the active content is not a math expression, which is why the expression
        /// paths below check it first.
        /// </summary>
        protected MathExpressionContent ExprContent => ActiveContent as MathExpressionContent;
        public AutocompleteViewModel AutoComplete => docContent.AutoComplete;
        #endregion

        public SymHighlightBase(EditableContentBase docContent)
        {
            // Takes the next shared number before anything else so each instance gets a distinct
            // ID.
            ID = nextID++;

            this.docContent = docContent;
            // The whole document is the initial active content until a highlight notification or a
            // click narrows it.
            this.ActiveContent = docContent;
            this.cmdProcessor = new CommandProcessor(docContent);

            // SetCaretEnable is virtual, so a derived override runs here, before the derived
            // constructor body.
            SetCaretEnable();
        }

        /// <summary>
        /// Continues from an existing highlight: it keeps the same document and active content, but
        /// gets a new ID and command processor, and the caret setting is reapplied for the new
        /// type.
        /// </summary>
        public SymHighlightBase(SymHighlightBase previousHighlight)
        {
            ID = nextID++;

            this.docContent = previousHighlight.docContent;
            this.ActiveContent = previousHighlight.ActiveContent;
            this.cmdProcessor = new CommandProcessor(docContent);

            SetCaretEnable();
        }

        /// <summary>
        /// Resolves a command id through the data provider. An unknown id shows a not-found message
        /// and returns false without running anything.
        /// </summary>
        public bool ProcessSymCommandNameId(int cmdNameId, MathOnlyObj addedParameters = null)
        {
            SymCommand command = DataProvider.GetCommand(cmdNameId);
            if (command != null)
                return ProcessSymCommand(command, addedParameters);

            UICommon.ShowCmdNotFoundMessage(cmdNameId);
            return false;
        }

        /// <summary>
        /// Pending autocomplete results raise an exception instead of returning false. Otherwise
        /// the command runs only if CanProcessCommand allows it, and the result is the processor's.
        /// </summary>
        public bool ProcessSymCommand(SymCommand command, MathOnlyObj addedParameters = null)
        {
            if (AutoComplete != null && AutoComplete.HasPending)
                throw new Exception("Autocomplete has pending results");

            return CanProcessCommand(command) && cmdProcessor.ProcessCommand(command, addedParameters);
        }

        /// <summary>
        /// Base rule: commands are blocked while the autocomplete popup is open; with no
        /// autocomplete at all, everything is allowed.
        /// </summary>
        protected virtual bool CanProcessCommand(SymCommand command)
        {
            return (AutoComplete == null || (!AutoComplete.IsOpen));
        }

        /// <summary>
        /// Applies a data-provider function to the parent of the current sub-expression and splices
        /// the result into the tree in place of that parent. Returns true only when a result was
        /// inserted. No expression content, no parent to move to, or an error leaves the tree
        /// unchanged and returns false.
        /// </summary>
        protected bool ExecuteShiftArrowFunction(int functionNameId)
        {
            bool commandFinished = false;
            if (ExprContent != null)
            {
                // Locates the sub-expression within the highlighted root; Parent() moves the
                // location up one level and reports whether that was possible.
                MathLocation mid = MathLocation.Create(ExprContent.HighlightExpression.MathExpr, ExprContent.SubExpr.MathExpr);
                if (mid != null && mid.Parent())
                {
                    MathOnlyObj mathSelectedObj = mid.Get(ExprContent.HighlightExpression.MathExpr);
                    // Parameter template passed to the function update: an expression entry and a
                    // module-settings entry.
                    MathOnlyObj commandParam = new MathOnlyObj(NamesProperties.CommandParameters)
                    {
                        new MathOnlyObj(NamesProperties.Expression),
                        new MathOnlyObj(NamesProperties.ModuleSettings)
                    };

                    CommandFunctionInfo commandFunctionInfo = new CommandFunctionInfo(DataProvider.GetCommand(functionNameId), DataProvider, ExprContent.TypeComparer);
                    commandFunctionInfo.Update(commandParam, null);

                    MathInfo mathResult = commandFunctionInfo.ProcessExpression(mathSelectedObj, DataProvider);

                    // Warnings are shown but the result is still applied; errors are shown and
                    // discard the result.
                    if (commandFunctionInfo.ErrorMessage.HasError || commandFunctionInfo.ErrorMessage.HasWarnings)
                    {
                        if (commandFunctionInfo.ErrorMessage.HasError)
                        {
                            mathResult = null;
                        }

                        // Display error message within UI.
                        UICommon.ShowErrorMessage(commandFunctionInfo.ErrorMessage.BuildErrorString());
                    }

                    if (mathResult != null)
                    {
                        MathOnlyObj resultObject = MathOnlyObj.ConvertHighlightObjects(mathResult);
                        // Maps the result into the comparer's namespace only when the function has
                        // a comparer, before the replacement is built.
                        if (commandFunctionInfo.Comparer != null)
                            resultObject.FromDataNamespace(commandFunctionInfo.Comparer);

                        // The tree receives ResultExpr built from both the converted result and
                        // the selected object, not the raw converted result.
                        CopyDisplaySettings copySettings = new CopyDisplaySettings(resultObject, mathSelectedObj);
                        mathSelectedObj.ReplaceBy(copySettings.ResultExpr);

                        // Marks the content's rendering as changed so the replaced parent is
                        // redrawn.
                        ExprContent.SetRenderingChanged(true);
                        commandFinished = true;
                    }
                }
            }
            return commandFinished;
        }

        /// <summary>
        /// Returns the sibling of the current sub-expression among its parent's display parameters:
        /// the one after it for Right, the one before it for Left. Example with parameters [a, b,
        /// c] and sub-expression b: Left gives a, Right gives c. With c, Right gives null; with a,
        /// Left gives null. Any direction other than Left behaves like Right.
        /// </summary>
        protected SymExpression GetRightLeftExpr(MathExpressionContent exprContent, KeyDirection dir)
        {
            // The root has no parent, so a missing sub-expression, or one equal to the highlighted
            // root, yields null.
            if (exprContent != null && exprContent.SubExpr != null && exprContent.HighlightExpression != exprContent.SubExpr)
            {
                SymExpression parentExpr = exprContent.HighlightExpression.Parent(exprContent.SubExpr);
                ParamDispObj previousParam = null;
                bool foundSubExpr = false;
                foreach (ParamDispObj param in parentExpr.DisplayExpr.Parameters)
                {
                    // Set on the previous iteration when the sub-expression matched, so this
                    // parameter is its right neighbour.
                    if (foundSubExpr)
                        return param.MExpr;

                    if (param.MExpr == exprContent.SubExpr)
                    {
                        if (dir == KeyDirection.Left)
                            return previousParam?.MExpr;

                        foundSubExpr = true;
                    }
                    else
                    {
                        // Only non-matching parameters are remembered, so at the match this holds
                        // the immediate left neighbour.
                        previousParam = param;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Base highlights disable the caret. It runs after every construction and every highlight
        /// refresh, so an override decides caret visibility for its highlight type.
        /// </summary>
        protected virtual void SetCaretEnable()
        {
            docContent.Caret.Enabled = false;
        }

        /// <summary>
        /// Called after a command has run. Only highlight drag and highlight change notifications
        /// are acted on, and only when the command object has the matching type; the base ignores
        /// other commands.
        /// </summary>
        public virtual void CommandComplete(IActionCommand command)
        {
            switch (command.Command)
            {
                case ActionCommandType.NotifyHighlightDrag:
                    if (command is NotifyHighlightDrag notifyHighlightDrag)
                        UpdateHighlightDragNotify(notifyHighlightDrag);
                    break;
                case ActionCommandType.NotifyHighlightChange:
                case ActionCommandType.NotifyHighlightChangeClear:
                    if (command is NotifyHighlightChange notifyHighlightChange)
                        UpdateHighlightNotify(notifyHighlightChange);
                    break;
            }
        }

        /// <summary>
        /// Lighter refresh for drags: it renders the foreground, re-reads the active content and
        /// repositions the caret, without the display generation and sizing done by
        /// UpdateHighlightNotify.
        /// </summary>
        private void UpdateHighlightDragNotify(NotifyHighlightDrag notifyHighlightDrag)
        {
            docContent.RenderVisuals(RenderType.Foreground);

            ActiveContent = docContent.GetActiveContent();

            if (ActiveContent != null)
            {
                ActiveContent.BringIntoViewFlag = notifyHighlightDrag.BringIntoView;
                if (ActiveContent.BringIntoViewFlag)
                    ActiveContent.BringIntoView();

                SetCaretEnable();

                if (ExprContent != null)
                {
                    if (notifyHighlightDrag.UpdateSubExpr)
                        ExprContent.UpdateSubExpr();

                    // The caret is positioned first, so the X copied into XPos below is the new
                    // location.
                    ExprContent.SetCaretPosition();

                    if (notifyHighlightDrag.UpdateCaretXPos)
                        Caret.XPos = Caret.X;

                    ExprContent.RenderVisuals(RenderType.Foreground);
                }
            }
        }

        /// <summary>
        /// Full refresh after a highlight change, with each phase timed. The phases are optional
        /// declaration update and highlight reset, display generation, position and module updates,
        /// a second generation, sizing, rendering, then active content and caret. Declarations are
        /// refreshed before the display is generated, and sizing follows the last generation.
        /// </summary>
        private void UpdateHighlightNotify(NotifyHighlightChange notifyHighlightChange)
        {
            NamedTimer timer = SymTimer.Start("UpdateHighlightNotify");

            NamedTimer timerGenerate = SymTimer.Start("UpdateHighlightNotify-Generate");
            if (notifyHighlightChange.UpdateDeclarations)
                docContent.UpdateTypeComparer();

            if (notifyHighlightChange.ClearHighlight)
                ClearHighlight();

            timerGenerate.Stop();

            NamedTimer timerGenerate2 = SymTimer.Start("UpdateHighlightNotify-Generate2");
            docContent.GenerateDisplay(true);
            timerGenerate2.Stop();

            NamedTimer timerPosition = SymTimer.Start("UpdateHighlightNotify-Position");
            // Positions are recomputed only when the document reports they changed.
            if (docContent.PositionChanged)
                docContent.UpdatePositions();
            timerPosition.Stop();

            NamedTimer timer2 = SymTimer.Start("Update2");
            // The module display is updated after positions, then the display is generated a
            // second time, so this pass sees the module update.
            docContent.UpdateModuleDisplay();
            docContent.GenerateDisplay(true);
            timer2.Stop();

            NamedTimer timerSize = SymTimer.Start("UpdateSize");
            docContent.UpdateSize();
            timerSize.Stop();

            NamedTimer timerRender = SymTimer.Start("RenderVisuals");
            RenderType renderType = RenderType.None;
            if (AutoComplete.IsOpen || notifyHighlightChange.BackgroundRendering)
                renderType = RenderType.None;

            docContent.RenderVisuals(renderType);
            timerRender.Stop();

            NamedTimer updateExprTimer = SymTimer.Start("UpdateHighlightNotify-Expr");
            // Without UpdateActiveContent the previous active content is kept, even if the
            // highlight moved.
            if (notifyHighlightChange.UpdateActiveContent)
                ActiveContent = docContent.GetActiveContent();

            if (ActiveContent != null)
            {
                // The notification's flag is stored on the content as well as acted on here.
                ActiveContent.BringIntoViewFlag = notifyHighlightChange.BringIntoView;
                if (ActiveContent.BringIntoViewFlag)
                    ActiveContent.BringIntoView();

                SetCaretEnable();

                if (ExprContent != null)
                {
                    if (notifyHighlightChange.UpdateSubExpr)
                    {
                        ExprContent.UpdateSubExpr();
                        ExprContent.RenderVisuals(RenderType.Foreground);
                    }

                    ExprContent.SetCaretPosition();
                    // A true result from EditModeAfterChangeHighlight adds a foreground render of
                    // the whole document on top of the expression's own.
                    if (ExprContent.EditModeAfterChangeHighlight())
                        docContent.RenderVisuals(RenderType.Foreground);

                    // Skipped for Shift+Up and Shift+Down (see ShouldUpdateCaretXPos), so XPos
                    // keeps its earlier value while those keys move the caret.
                    if (notifyHighlightChange.UpdateCaretXPos)
                        Caret.XPos = Caret.X;
                }
            }

            updateExprTimer.Stop();
            timer.Stop();
        }

        /// <summary>
        /// Walks up the ParentObj chain recursively. It returns true as soon as a parent equals
        /// parentContent, and false when the chain ends or reaches a parent that is not a
        /// PositionedPaintObj.
        /// </summary>
        private bool IsParent(ExpressionContainer parentContent, PositionedPaintObj childObject)
        {
            if (childObject == null)
                return false;

            if (childObject.ParentObj == parentContent)
                return true;

            return IsParent(parentContent, childObject.ParentObj as PositionedPaintObj);
        }

        /// <summary>
        /// Hook for reacting to a document replace; the base only reapplies the caret setting.
        /// </summary>
        protected virtual void UpdateHighlightOnReplace(DocumentReplaceExpression replaceCmd)
        {
            SetCaretEnable();
        }

        /// <summary>
        /// Afterwards ActiveContent and ExprContent are null, so Enter and the Ctrl key defaults
        /// return false until content is active again.
        /// </summary>
        public void ClearHighlight()
        {
            docContent.ClearHighlight(null);
            ActiveContent = null;
        }

        /// <summary>
        /// Rubber-band selection, which does nothing in Text mode. Otherwise it switches to
        /// expression editing if needed, highlights every positioned content the document finds in
        /// the rectangle, and sends one change notification.
        /// </summary>
        internal virtual void HighlightRect(Point startPoint, Point endPoint)
        {
            if (docContent.EditMode != EditType.Text)
            {
                if (EditMode != EditType.EditExpression)
                    docContent.ProcessCommand(new EditModeChangeCommand(EditMode, EditType.EditExpression, false, true));

                // The WPF Rect built from two points spans both whichever corner comes first, so
                // dragging in any direction gives the same rectangle.
                Rect selectionRect = new Rect(startPoint, endPoint);
                foreach (PositionedContent positionedContent in docContent.InRect(selectionRect))
                    positionedContent.SetHighlight();

                docContent.ProcessCommand(new NotifyHighlightChange(false));
            }
        }

        internal MathOnlyObj GetFindExpression()
        {
            return docContent.GetFindExpression();
        }

        /// <summary>
        /// Preview pass over a key press. A bare Shift, Ctrl or Alt key is marked handled at once
        /// and goes no further. Otherwise the per-key hooks, the command lookup and the default
        /// stage run in turn, each only if no earlier one handled the gesture.
        /// </summary>
        public void PreviewKeyDown(ProcessKeyGesture processGesture)
        {
            if (IsShiftKey(processGesture.Gesture))
                processGesture.Handled = true;

            if (!processGesture.Handled)
                PreviewKeyDownBeforeCommand(processGesture);

            if (!processGesture.Handled)
                PreviewKeyDownCommand(processGesture);

            if (!processGesture.Handled)
                PreviewKeyDownDefault(processGesture);
        }

        /// <summary>
        /// Routes the gesture to a virtual per-key hook. When the hook handles it, a highlight
        /// change with property update is sent and the gesture is consumed.
        /// </summary>
        protected virtual void PreviewKeyDownBeforeCommand(ProcessKeyGesture processGesture)
        {
            ModifierKeys modifiers = processGesture.Gesture.Modifiers;
            Key key = processGesture.Gesture.Key;

            if (ProcessPreviewKeyDown(modifiers, key))
            {
                docContent.ProcessCommand(new NotifyHighlightChange(true)
                {
                    UpdateProperties = true,
                    UpdateCaretXPos = ShouldUpdateCaretXPos(modifiers, key)
                });
                processGesture.Handled = true;
            }
        }

        /// <summary>
        /// Example: Shift+Up returns false, so XPos is left alone; Shift+Left, a plain Up and
        /// Ctrl+Up all return true.
        /// </summary>
        private bool ShouldUpdateCaretXPos(ModifierKeys modifiers, Key key)
        {
            if (modifiers == ModifierKeys.Shift)
            {
                if (key == Key.Up || key == Key.Down)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Only plain, Alt or Shift arrow keys qualify, and modifiers are compared as exact sets.
        /// Ctrl+arrow, Alt+Shift+arrow, Home and End never reach the command lookup here, and an
        /// open autocomplete blocks every key.
        /// </summary>
        private bool CanProcessPreviewCommand(ProcessKeyGesture processGesture)
        {
            if (AutoComplete != null && AutoComplete.IsOpen)
                return false;

            switch (processGesture.Gesture.Modifiers)
            {
                case ModifierKeys.Alt:
                    switch (processGesture.Gesture.Key)
                    {
                        case Key.Left:
                        case Key.Right:
                        case Key.Up:
                        case Key.Down:
                            return true;
                    }
                    break;

                case ModifierKeys.Shift:
                    switch (processGesture.Gesture.Key)
                    {
                        case Key.Left:
                        case Key.Right:
                        case Key.Up:
                        case Key.Down:
                            return true;
                    }
                    break;

                case ModifierKeys.None:
                    switch (processGesture.Gesture.Key)
                    {
                        case Key.Left:
                        case Key.Right:
                        case Key.Up:
                        case Key.Down:
                            return true;
                    }
                    break;
            }

            return false;
        }

        /// <summary>
        /// Looks up the command bound to the gesture and consumes the gesture only if the command
        /// ran successfully.
        /// </summary>
        protected void PreviewKeyDownCommand(ProcessKeyGesture processGesture)
        {
            if (CanProcessPreviewCommand(processGesture))
            {
                SymCommand command = DataProvider.GetCommand(processGesture.Gesture);
                if (ProcessSymCommand(command))
                    processGesture.Handled = true;
            }
        }

        /// <summary>
        /// Navigation keys, including Home and End, are consumed even when no earlier stage acted
        /// on them.
        /// </summary>
        protected virtual void PreviewKeyDownDefault(ProcessKeyGesture processGesture)
        {
            if (IsArrowKey(processGesture.Gesture))
                processGesture.Handled = true;
        }

        /// <summary>
        /// True for a Shift, Ctrl or Alt key pressed on its own, left or right.
        /// </summary>
        private bool IsShiftKey(SymKeyGesture gesture)
        {
            switch (gesture.Key)
            {
                case Key.LeftShift:
                case Key.RightShift:
                case Key.LeftCtrl:
                case Key.RightCtrl:
                case Key.LeftAlt:
                case Key.RightAlt:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Counts Home and End as well as the four arrows.
        /// </summary>
        protected bool IsArrowKey(SymKeyGesture gesture)
        {
            switch (gesture.Key)
            {
                case Key.Left:
                case Key.Right:
                case Key.Up:
                case Key.Down:
                case Key.Home:
                case Key.End:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Maps the exact modifier set and key to one hook; Ctrl+Shift has no Up or Down hook. Any
        /// other combination returns false, so the gesture goes on to the command stage.
        /// </summary>
        private bool ProcessPreviewKeyDown(ModifierKeys modifiers, Key key)
        {
            switch (modifiers)
            {
                case ModifierKeys.None:
                    switch (key)
                    {
                        case Key.Up:
                            return UpArrowNone();
                        case Key.Down:
                            return DownArrowNone();
                        case Key.Left:
                            return LeftArrowNone();
                        case Key.Right:
                            return RightArrowNone();
                        case Key.Home:
                            return HomeNone();
                        case Key.End:
                            return EndNone();
                    }
                    break;
                case ModifierKeys.Shift:
                    switch (key)
                    {
                        case Key.Up:
                            return UpArrowShift();
                        case Key.Down:
                            return DownArrowShift();
                        case Key.Left:
                            return LeftArrowShift();
                        case Key.Right:
                            return RightArrowShift();
                        case Key.Home:
                            return HomeShift();
                        case Key.End:
                            return EndShift();
                    }
                    break;
                case ModifierKeys.Control:
                    switch (key)
                    {
                        case Key.Up:
                            return UpArrowCtrl();
                        case Key.Down:
                            return DownArrowCtrl();
                        case Key.Left:
                            return LeftArrowCtrl();
                        case Key.Right:
                            return RightArrowCtrl();
                        case Key.Home:
                            return HomeKeyCtrl();
                        case Key.End:
                            return EndKeyCtrl();
                    }
                    break;
                case ModifierKeys.Control | ModifierKeys.Shift:
                    switch (key)
                    {
                        case Key.Left:
                            return LeftArrowCtrlShift();
                        case Key.Right:
                            return RightArrowCtrlShift();
                        case Key.Home:
                            return HomeKeyCtrlShift();
                        case Key.End:
                            return EndKeyCtrlShift();
                    }
                    break;
            }

            return false;
        }

        /// <summary>
        /// Each hook below returns true when it handled the key; the base handles none of them.
        /// </summary>
        protected virtual bool UpArrowNone()
        {
            return false;
        }

        protected virtual bool DownArrowNone()
        {
            return false;
        }

        protected virtual bool LeftArrowNone()
        {
            return false;
        }

        protected virtual bool RightArrowNone()
        {
            return false;
        }

        protected virtual bool HomeNone()
        {
            return false;
        }

        protected virtual bool EndNone()
        {
            return false;
        }

        protected virtual bool UpArrowShift()
        {
            return false;
        }

        protected virtual bool DownArrowShift()
        {
            return false;
        }

        protected virtual bool LeftArrowShift()
        {
            return false;
        }

        protected virtual bool RightArrowShift()
        {
            return false;
        }

        protected virtual bool HomeShift()
        {
            return false;
        }

        protected virtual bool EndShift()
        {
            return false;
        }

        protected virtual bool UpArrowCtrl()
        {
            return false;
        }

        protected virtual bool DownArrowCtrl()
        {
            return false;
        }

        protected virtual bool LeftArrowCtrl()
        {
            return false;
        }

        protected virtual bool RightArrowCtrl()
        {
            return false;
        }

        protected virtual bool HomeKeyCtrl()
        {
            return false;
        }

        protected virtual bool EndKeyCtrl()
        {
            return false;
        }

        protected virtual bool LeftArrowCtrlShift()
        {
            return false;
        }

        protected virtual bool RightArrowCtrlShift()
        {
            return false;
        }

        protected virtual bool HomeKeyCtrlShift()
        {
            return false;
        }

        protected virtual bool EndKeyCtrlShift()
        {
            return false;
        }

        /// <summary>
        /// Resets the timing counters, then runs the key-down pipeline. Handled is overwritten with
        /// its result, so a gesture nothing processed ends up unhandled.
        /// </summary>
        public virtual void KeyDown(ProcessKeyGesture processGesture)
        {
            SymTimer.ClearAll();

            SymCommand symKeyCommand = DataProvider.GetCommand(processGesture.Gesture);

            processGesture.Handled = ProcessKeyCommand(symKeyCommand);
        }

        /// <summary>
        /// Order is document pre-handling, then the bound command, then built-in defaults, and the
        /// first that returns true ends the chain. A gesture with no command is never handled.
        /// </summary>
        private bool ProcessKeyCommand(SymCommand command)
        {
            if (command != null)
            {
                if (ProcessBeforeCommand(command)) return true;

                if (ProcessSymCommand(command)) return true;

                if (ProcessDefault(command)) return true;
            }
            return false;
        }

        /// <summary>
        /// Escape and Delete get a first chance at document level before any command runs; if the
        /// document declines, they go on to the command and default stages.
        /// </summary>
        private bool ProcessBeforeCommand(SymCommand command)
        {
            if (command.Shortcut.Matches(KeyAssignments.gestureEscape))
                return docContent.EscapeNoneBefore();
            if (command.Shortcut.Matches(KeyAssignments.gestureDelete))
                return docContent.DeleteNoneBefore();

            return false;
        }

        /// <summary>
        /// Shortcuts are checked in order and the first match decides, so Delete and Escape can
        /// arrive here after both pre-handling and command processing declined. Cut, copy and paste
        /// go straight to the document.
        /// </summary>
        private bool ProcessDefault(SymCommand command)
        {
            if (command.Shortcut.Matches(KeyAssignments.gestureBackspace))
            {
                return BackspaceNoneDefault();
            }
            else if (command.Shortcut.Matches(KeyAssignments.gestureEnter))
            {
                return EnterNoneDefault();
            }
            else if (command.Shortcut.Matches(KeyAssignments.gestureDelete))
            {
                return DeleteNoneDefault();
            }
            else if (command.Shortcut.Matches(KeyAssignments.gestureEscape))
            {
                return EscapeNoneDefault();
            }
            else if (command.Shortcut.Matches(KeyAssignments.gestureInsert))
            {
                return InsertNoneDefault();
            }
            else if (command.Shortcut.Matches(KeyAssignments.gestureCtrlDelete))
            {
                return DeleteControlDefault();
            }
            else if (command.Shortcut.Matches(KeyAssignments.gestureCtrlInsert))
            {
                return InsertControlDefault();
            }
            else if (command.Shortcut.Matches(KeyAssignments.gestureCtrlX))
            {
                return docContent.CutDefault();
            }
            else if (command.Shortcut.Matches(KeyAssignments.gestureCtrlC))
            {
                return docContent.CopyDefault();
            }
            else if (command.Shortcut.Matches(KeyAssignments.gestureCtrlV))
            {
                return docContent.PasteDefault();
            }
            return false;
        }


        /// <summary>
        /// Toggles the mode: from Text to expression editing, and from any other mode to Text. Only
        /// positioned content is adjusted, but a notification is sent and the key is consumed in
        /// every case.
        /// </summary>
        protected virtual bool EscapeNoneDefault()
        {
            EditType newEditMode = EditType.Text;
            if (docContent.EditMode == EditType.Text)
                newEditMode = EditType.EditExpression;
            
            if (ActiveContent is PositionedContent mathContent)
            {
                // The highlight is adapted to the new mode before the content switches mode and is
                // marked for re-rendering.
                mathContent.PositionedObject.AdjustHighlightToEditMode(newEditMode);
                ActiveContent.UpdateEditMode(newEditMode, true, true);
                ActiveContent.SetRenderingChanged(true);
            }

            docContent.ProcessCommand(new NotifyHighlightChange(false));
            return true;
        }

        protected virtual bool BackspaceNoneDefault()
        {
            return docContent.Backspace();
        }

        protected virtual bool DeleteNoneDefault()
        {
            return docContent.Delete();
        }

        /// <summary>
        /// Returns false with no active content, leaving the key unhandled.
        /// </summary>
        protected bool EnterNoneDefault()
        {
            if (ActiveContent != null)
                return ActiveContent.Enter();

            return false;
        }

        /// <summary>
        /// Unlike the other content defaults, it falls back to the whole document when there is no
        /// active content.
        /// </summary>
        protected bool InsertNoneDefault()
        {
            if (ActiveContent == null)
                return docContent.Insert();

            return ActiveContent.Insert();
        }

        protected bool DeleteControlDefault()
        {
            if (ActiveContent != null)
                return ActiveContent.DeleteControl();

            return false;
        }

        protected bool InsertControlDefault()
        {
            if (ActiveContent != null)
                return ActiveContent.InsertControl();

            return false;
        }

        /// <summary>
        /// Handles a typed character during name editing. When the expression content is editable
        /// and has a sub-expression, the character becomes a name-edit replacement. An invalid
        /// replacement, or no such content, falls back to the command bound to the character
        /// gesture.
        /// </summary>
        protected void TextInputNameMode(ProcessCharGesture processGesture, bool newUndoGroup)
        {
            if (ExprContent != null && ExprContent.Editable && ExprContent.SubExpr != null)
            {
                ExpressionReplacementNameEdit exprReplaceCmd = new ExpressionReplacementNameEdit(ExprContent, processGesture.Gesture.Character);
                if (exprReplaceCmd.ValidReplacement)
                {
                    IActionCommand replaceCommand = ExprContent.GetReplaceExprCommand(exprReplaceCmd);
                    // The caller decides whether this keystroke starts its own undo group or joins
                    // the previous one.
                    replaceCommand.NewUndoGroup = newUndoGroup;
                    ExprContent.ProcessCommand(replaceCommand);
                    // The replacement is followed by a highlight notification so display and caret
                    // are refreshed through CommandComplete.
                    ExprContent.ProcessCommand(new NotifyHighlightChange(true));
                    processGesture.Handled = true;
                }
            }

            if (!processGesture.Handled)
            {
                SymCommand command = DataProvider.GetCommand(processGesture.Gesture);
                if (ProcessSymCommand(command))
                    processGesture.Handled = true;
            }
        }

        /// <summary>
        /// Only records the click; selection changes happen in ProcessMouseClick.
        /// </summary>
        internal virtual void ProcessPreviewMouseClick(ContentClickInfo info)
        {
            LastInfo = info;
        }

        /// <summary>
        /// Single clicks dispatch on direction and button. A double click is acted on only on left
        /// button release, and other click counts are ignored. Every click is marked handled and
        /// becomes LastInfo.
        /// </summary>
        public virtual void ProcessMouseClick(ContentClickInfo info)
        {
            if (info.ClickCount == 1)
            {
                switch (info.Direction)
                {
                    case ClickDirection.Down:
                        switch (info.Button)
                        {
                            case ClickButton.Left:
                                MouseLeftDown(info);
                                break;
                            case ClickButton.Right:
                                MouseRightDown(info);
                                break;
                        }
                        break;
                    case ClickDirection.Up:
                        switch (info.Button)
                        {
                            case ClickButton.Left:
                                MouseLeftUp(info);
                                break;
                            case ClickButton.Right:
                                MouseRightUp(info);
                                break;
                        }
                        break;
                }
            }
            else if (info.ClickCount == 2 && info.Button == ClickButton.Left && info.Direction == ClickDirection.Up)
            {
                MouseLeftDoubleClick(info);
            }

            info.Handled = true;
            LastInfo = info;
        }

        /// <summary>
        /// Click on empty space leaves name editing for expression editing. Unless Control alone is
        /// held, it also clears the highlight and notifies with a property update; a Control click
        /// keeps the existing highlight.
        /// </summary>
        protected virtual void ClickNothing(ContentClickInfo info)
        {
            if (EditMode == EditType.EditName)
                docContent.ProcessCommand(new EditModeChangeCommand(EditMode, EditType.EditExpression, false, true));

            if (info.Modifiers != ModifierKeys.Control)
            {
                ClearHighlight();
                docContent.ProcessCommand(new NotifyHighlightChange(false)
                {
                    UpdateProperties = true
                });
            }

            info.Handled = true;
        }

        /// <summary>
        /// A plain press outside the current highlight clears it and re-reads the active content
        /// from the document. A press on the highlight, or with any modifier, leaves the selection
        /// as it is.
        /// </summary>
        protected virtual void MouseLeftDown(ContentClickInfo info)
        {
            if (info.Modifiers == ModifierKeys.None && !info.ClickOnHighlight)
            {
                ClearHighlight();

                ActiveContent = docContent.GetActiveContent();
                docContent.ProcessCommand(new NotifyHighlightChange(false)
                {
                    UpdateCaretXPos = true
                });
            }
        }

        /// <summary>
        /// Dispatches on the exact modifier set; other combinations do nothing but are still marked
        /// handled.
        /// </summary>
        protected virtual void MouseLeftUp(ContentClickInfo info)
        {
            switch (info.Modifiers)
            {
                case ModifierKeys.None:
                    MouseLeftUpNone(info);
                    break;
                case ModifierKeys.Shift:
                    MouseLeftUpShift(info);
                    break;
                case ModifierKeys.Control:
                    MouseLeftUpControl(info);
                    break;
            }
            info.Handled = true;
        }

        /// <summary>
        /// Hook for a plain left release; empty in the base.
        /// </summary>
        protected virtual void MouseLeftUpNone(ContentClickInfo info)
        {

        }

        protected void MouseLeftUpShift(ContentClickInfo info)
        {
            ActiveContent?.MouseLeftUpShift(info);
        }

        /// <summary>
        /// The clicked content becomes active before the document processes the Control click.
        /// </summary>
        protected void MouseLeftUpControl(ContentClickInfo info)
        {
            ActiveContent = info.ClickedContent;
            docContent.MouseLeftUpControl(info);
        }

        /// <summary>
        /// On math expression content, the right press goes to the plain-left-release hook and
        /// nothing else happens. On other content, the document highlight is replaced by the
        /// clicked content, which becomes active.
        /// </summary>
        protected void MouseRightDown(ContentClickInfo info)
        {
            if (info.ClickedContent is MathExpressionContent mathContent)
            {
                MouseLeftUpNone(info);
                return;
            }

            docContent.ClearHighlight(null);
            info.ClickedContent.SetHighlight();
            ActiveContent = info.ClickedContent;
        }

        protected void MouseRightUp(ContentClickInfo info)
        {
        }

        /// <summary>
        /// Double click inside expression content switches edit mode around the clicked
        /// sub-expression. Outside Text mode, a text or paragraph object enters Text mode with a
        /// text highlight at the click point. In Text mode, any other object returns to expression
        /// editing with that object selected. When neither applies, the clicked content handles the
        /// click.
        /// </summary>
        protected virtual void MouseLeftDoubleClick(ContentClickInfo info)
        {
            Point clickPoint = info.ScrolledPosition;
            if (ExprContent != null)
            {
                SymExpression clickedExpr = ExprContent.HighlightExpression.GetSubExprAtExpressionMode(clickPoint);
                if (CanSwitchToTextMode(clickedExpr))
                {
                    HighlightMark startMark = ExprContent.HighlightExpression.BuildHighlightMark(clickedExpr, clickPoint);
                    // The end mark is built from the start mark with type Highlight, so both come
                    // from the same click point.
                    HighlightMark endMark = new HighlightMark(startMark, MarkType.Highlight);

                    // The old highlight is cleared before the text highlight is applied.
                    ExprContent.HighlightExpression.MathExpr.ClearHighlight();
                    ExprContent.HighlightExpression.MathExpr.UpdateTextHighlight(endMark, startMark, ExprContent.HighlightExpression.MathExpr, null);
                    ExprContent.SetHighlightText(clickedExpr);
                    ExprContent.UpdateEditMode(EditType.Text, true, true);
                    ExprContent.ProcessCommand(new NotifyHighlightChange(false));
                    return;
                }
                else if (CanSwitchToExpressionMode(clickedExpr))
                {
                    ExprContent.SetHighlightSubExpr(clickedExpr);
                    ExprContent.UpdateEditMode(EditType.EditExpression, true, true);
                    ExprContent.ProcessCommand(new NotifyHighlightChange(false));
                    return;
                }
            }
            info.ClickedContent?.MouseLeftDoubleClick(info);
        }

        /// <summary>
        /// True only outside Text mode, on a text or paragraph object.
        /// </summary>
        private bool CanSwitchToTextMode(SymExpression clickedExpr)
        {
            if (docContent.EditMode != EditType.Text && clickedExpr != null)
            {
                if (SymExpression.IsTextObject(clickedExpr) || SymExpression.IsParagraph(clickedExpr))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// The mirror case: only in Text mode, on an object that is neither text nor paragraph, so
        /// the two tests never both hold.
        /// </summary>
        private bool CanSwitchToExpressionMode(SymExpression clickedExpr)
        {
            if (docContent.EditMode == EditType.Text && clickedExpr != null)
            {
                if (!SymExpression.IsTextObject(clickedExpr) && !SymExpression.IsParagraph(clickedExpr))
                    return true;
            }
            return false;
        }
    }
}
