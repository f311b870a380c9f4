/*
 * Base controller for the highlight (selection) in an editable document, turning key presses,
 * typed characters and mouse clicks into commands, navigation and highlight changes. Key input
 * takes one of two routes: PreviewKeyDown tries the navigation hooks, then a command lookup for
 * arrow keys, then swallows arrow keys. KeyDown looks up the gesture's command and tries
 * document-level handling, the command processor and built-in defaults, in that order. After
 * commands run, CommandComplete rebuilds and re-renders the document, refreshes ActiveContent and
 * places the caret. All of this shares docContent, ActiveContent, the caret and LastInfo;
 * subclasses supply EditMode, TextInput and the navigation hooks, and may override caret enabling.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using Pelvetro.DataController;
using Pelvetro.Engine;
using Pelvetro.VisualDisplay;

namespace Pelvetro.WPF
{
    /// <summary>
    /// Subclasses supply the edit mode, text input and whichever navigation hooks they support;
    /// every hook left alone returns false, so the key falls through to the later stages.
    /// </summary>
    public abstract class SymHighlightBase
    {
        /// <summary>
        /// Shared by all instances. Each constructor takes the current value and then increments
        /// it, so the first instance gets ID 0, the next 1, and so on.
        /// </summary>
        private static int nextID= 0;
        /// <summary>
        /// Each instance builds its own processor over docContent; ProcessSymCommand forwards
        /// commands to it once CanProcessCommand allows them.
        /// </summary>
        private readonly CommandProcessor cmdProcessor;
        public int ID;

        /// <summary>
        /// Set only in the constructors. The copy constructor passes the same document on, so
        /// successive highlights all work on one document.
        /// </summary>
        protected EditableContentBase docContent;
        /// <summary>
        /// Starts as the document itself. It is replaced by GetActiveContent after notifications,
        /// set to null by ClearHighlight, and set to the clicked content on Ctrl+click and on
        /// right-click over non-math content.
        /// </summary>
        public ContentBase ActiveContent { get; protected set; }
        /// <summary>
        /// Null whenever the active content is not a MathExpressionContent, including after
        /// ClearHighlight, which is why the expression-specific code checks it first.
        /// </summary>
        protected MathExpressionContent ExprContent
        {
            get { return ActiveContent as MathExpressionContent; }
        }
        public AutocompleteViewModel AutoComplete
        {
            get { return docContent.AutoComplete; }
        }
        /// <summary>
        /// A placeholder click at the origin with no content, so LastClick can be read before any
        /// real click has arrived.
        /// </summary>
        public ContentClickInfo LastInfo { get; set; } = new ContentClickInfo(null, new Point(0, 0), ClickDirection.Up);
        public Point LastClick { get { return LastInfo.ScrolledPosition; } }
        public abstract EditType EditMode { get; }

        public abstract void TextInput(ProcessCharGesture processGesture);

        protected CaretDisplayObj Caret
        {
            get { return docContent.Caret; }
        }

        protected IDataProvider DataProvider
        {
            get { return docContent.DataProvider; }
        }

        /// <summary>
        /// The highlight starts on the whole document. SetCaretEnable is virtual, so a subclass
        /// override runs here before the subclass constructor body has run.
        /// </summary>
        public SymHighlightBase(EditableContentBase docContent)
        {
            ID = nextID++;
            this.docContent = docContent;
            this.ActiveContent = docContent;
            this.cmdProcessor = new CommandProcessor(docContent);

            SetCaretEnable();
        }

        /// <summary>
        /// Carries over the document and the active content but gets a fresh ID and a fresh command
        /// processor; LastInfo is not copied and goes back to its placeholder.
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
        /// Resolves the numeric command id through the data provider. An unknown id shows a message
        /// and returns false instead of throwing.
        /// </summary>
        public bool ProcessSymCommandNameId(int cmdNameId, MathOnlyObj addedParameters = null)
        {
            PelvetroCommand curCommand = DataProvider.GetCommand(cmdNameId);
            if (curCommand != null)
                return ProcessSymCommand(curCommand, addedParameters);
            else
            {
                UICommon.ShowCmdNotFoundMessage(cmdNameId);
                return false;
            }
        }

        /// <summary>
        /// Calling this while autocomplete still has pending results is an error and throws. The
        /// &amp;&amp; short-circuits, so the processor never sees a command that CanProcessCommand
        /// rejects.
        /// </summary>
        public bool ProcessSymCommand(PelvetroCommand command, MathOnlyObj addedParameters = null)
        {
            if (AutoComplete != null && AutoComplete.HasPending)
                throw new Exception("Autocomplete has pending results");
            return CanProcessCommand(command) && cmdProcessor.ProcessCommand(command, addedParameters);
        }


        /// <summary>
        /// By default all commands are blocked while the autocomplete list is open; a missing
        /// autocomplete counts as closed.
        /// </summary>
        protected virtual bool CanProcessCommand(PelvetroCommand command)
        {
            return (AutoComplete == null || !AutoComplete.IsOpen);
        }

        /// <summary>
        /// Runs a named command function on the parent of the highlighted sub-expression and
        /// replaces that parent in place with the result. It returns true only when a replacement
        /// happened; no expression content, no location, or a failed Parent() step leaves
        /// everything unchanged and returns false.
        /// </summary>
        protected bool ExecuteShiftArrowFunction(int functionNameId)
        {
            bool processed = false;
            if (ExprContent != null)
            {
                // Gives the path from the top highlight expression down to the current
                // sub-expression; Parent() then moves that path up one level, and Get resolves it
                // back to an object.
                MathLocation mathLoc = MathLocation.Create(this.ExprContent.HighlightExpression.MathExpr, 
                                                           this.ExprContent.SubExpr.MathExpr);
                if (mathLoc != null && mathLoc.Parent())
                {
                    MathOnlyObj curExpr = mathLoc.Get(this.ExprContent.HighlightExpression.MathExpr);
                    // The function gets a parameter list with an Expression entry and a
                    // ModuleSettings entry.
                    MathOnlyObj shiftArrowParams = new MathOnlyObj(NamesProperties.CommandParameters)
                    {
                        new MathOnlyObj(NamesProperties.Expression),
                        new MathOnlyObj(NamesProperties.ModuleSettings)
                    };
                    CommandFunctionInfo cmdFuncInfo = new CommandFunctionInfo(DataProvider.GetCommand(functionNameId), 
                                                                              DataProvider,
                                                                              ExprContent.TypeComparer);
                    cmdFuncInfo.Update(shiftArrowParams, null);
                    MathInfo resultExpr = cmdFuncInfo.ProcessExpression(curExpr, DataProvider);
                    // Warnings are shown but the result is still applied; errors are shown and the
                    // result is discarded, so nothing is replaced.
                    if (cmdFuncInfo.ErrorMessage.HasError || cmdFuncInfo.ErrorMessage.HasWarnings)
                    {
                        if (cmdFuncInfo.ErrorMessage.HasError)
                        {
                            resultExpr = null;
                        }
                        UICommon.ShowErrorMessage(cmdFuncInfo.ErrorMessage.BuildErrorString());
                    }
                    if (resultExpr != null)
                    {
                        // The result is converted, mapped through the function's comparer when it
                        // has one, and given the display settings of the expression it replaces
                        // before the swap.
                        MathOnlyObj convertedResult = MathOnlyObj.ConvertHighlightObjects(resultExpr, false);
                        if (cmdFuncInfo.Comparer != null)
                            convertedResult.FromDataNamespace(cmdFuncInfo.Comparer);
                        CopyDisplaySettings copyDispSet = new CopyDisplaySettings(convertedResult, curExpr);
                        curExpr.ReplaceBy(copyDispSet.ResultExpr);
                        ExprContent.SetRenderingChanged(true);//Forces the expression to be re-rendered
                        processed = true;
                    }
                }
            }
            return processed;
        }

        /// <summary>
        /// Finds the sibling of the current sub-expression among its parent's display parameters.
        /// Example with parameters [a, b, c] and SubExpr b: Left gives a and Right gives c. With
        /// SubExpr a, Left gives null, and with c, Right gives null. It also returns null when
        /// there is no sub-expression, when the sub-expression is the whole highlight expression,
        /// or when no parameter matches.
        /// </summary>
        protected static SymExpression GetRightLeftExpr(MathExpressionContent exprContent, KeyDirection dir)
        {
            if (exprContent != null && exprContent.SubExpr != null &&
                exprContent.HighlightExpression != exprContent.SubExpr)
            {
                SymExpression parentExpr = exprContent.HighlightExpression.Parent(exprContent.SubExpr);
                // Holds the last parameter seen before the match, which becomes the left
                // neighbour.
                ParamDispObj leftParam = null;
                bool foundMatch = false;
                foreach (ParamDispObj curParm in parentExpr.DisplayExpr.Parameters)
                {
                    if (!foundMatch)
                    {
                        if (curParm.MExpr == exprContent.SubExpr)
                        {
                            // Left can return as soon as the match is found; Right must go on one
                            // more step, so foundMatch makes the next parameter the answer.
                            if (dir == KeyDirection.Left)
                            {
                                return leftParam?.MExpr;
                            }
                            else
                                foundMatch = true;
                        }
                        else
                            leftParam = curParm;
                    }
                    else
                        return curParm.MExpr;
                }
            }
            return null;
        }

        /// <summary>
        /// The base highlight keeps the caret off; subclasses that edit at a caret position
        /// override this. It runs from both constructors and after each highlight refresh.
        /// </summary>
        protected virtual void SetCaretEnable()
        {
            this.docContent.Caret.Enabled = false;
        }

        /// <summary>
        /// NotifyHighlight and NotifyHighlightChange both go to the same refresh and both need the
        /// object to be a NotifyHighlightChange. A command whose type does not match its tag, or
        /// any other command type, is ignored.
        /// </summary>
        public virtual void CommandComplete(IActionCommand command)
        {
            switch (command.Command)
            {
                case ActionCommandType.NotifyHighlightDrag:
                    if (command is NotifyHighlightDrag notifyHighlightDrag)
                        this.UpdateHighlightDragNotify(notifyHighlightDrag);
                    break;
                case ActionCommandType.NotifyHighlight:
                    if (command is NotifyHighlightChange highlightChange)
                        this.UpdateHighlightNotify(highlightChange);
                    break;
                case ActionCommandType.NotifyHighlightChange:
                    if (command is NotifyHighlightChange notifyHighlightChange)
                        this.UpdateHighlightNotify(notifyHighlightChange);
                    break;
            }
        }

        /// <summary>
        /// Lighter refresh used while dragging. It renders the document, picks up the active
        /// content again, then puts the sub-expression, caret and rendering of the expression
        /// right, without regenerating the display.
        /// </summary>
        private void UpdateHighlightDragNotify(NotifyHighlightDrag notifyHighlightDrag)
        {
            this.docContent.RenderVisuals(RenderType.Immediate);
            this.ActiveContent = this.docContent.GetActiveContent();
            if (this.ActiveContent != null)
            {
                this.ActiveContent.BringIntoViewFlag = notifyHighlightDrag.BringIntoView;
                if (this.ActiveContent.BringIntoViewFlag)
                    this.ActiveContent.BringIntoView();
                this.SetCaretEnable();
                if (this.ExprContent != null)
                {
                    if (notifyHighlightDrag.UpdateSubExpr)
                        this.ExprContent.UpdateSubExpr();
                    this.ExprContent.SetCaretPosition();
                    if (notifyHighlightDrag.UpdateCaretXPos)
                        this.Caret.XPos = this.Caret.X;
                    this.ExprContent.RenderVisuals(RenderType.Immediate);
                }
            }
        }

        /// <summary>
        /// Full refresh after a highlight change. The display is generated and sized twice, with
        /// position and module-display updates in between, so the second pass works from the
        /// updated layout. Rendering moves to the background while autocomplete is open or when
        /// asked.
        /// </summary>
        private void UpdateHighlightNotify(NotifyHighlightChange notifyHighlightChange)
        {
            // All timers are cleared first, so the timing recorded covers only this refresh.
            SymTimer.ClearAll();
            NamedTimer newTimer = SymTimer.Start(nameof(UpdateHighlightNotify));
            // Refreshes the document's type comparer before the display is rebuilt, when the
            // notification asks for it.
            if (notifyHighlightChange.UpdateDeclarations)
               this.docContent.UpdateTypeComparer();

            if (notifyHighlightChange.ClearHighlight)
                this.ClearHighlight();

            this.docContent.GenerateDisplay(true);
            this.docContent.UpdateSize();
            if (this.docContent.PositionChanged)
            {
                this.docContent.UpdatePositions();
            }
            this.docContent.UpdateModuleDisplay();
            this.docContent.GenerateDisplay(true);
            this.docContent.UpdateSize();
            RenderType renderType = RenderType.Immediate;
            // AutoComplete is dereferenced without a null check here, unlike the other uses in
            // this class.
            if (AutoComplete.IsOpen || notifyHighlightChange.BackgroundRendering)
                renderType = RenderType.Background;
            this.docContent.RenderVisuals(renderType);

            // When UpdateActiveContent is false the previous ActiveContent is kept, and it can
            // still be null after a ClearHighlight above.
            if (notifyHighlightChange.UpdateActiveContent)
                this.ActiveContent = this.docContent.GetActiveContent();
            if (this.ActiveContent != null)
            {
                this.ActiveContent.BringIntoViewFlag = notifyHighlightChange.BringIntoView;
                if (this.ActiveContent.BringIntoViewFlag)
                    this.ActiveContent.BringIntoView();
                this.SetCaretEnable();
                if (this.ExprContent != null )
                {
                    // The quick-access notification goes out before the sub-expression is
                    // recomputed, and the expression is then rendered at once so the caret
                    // position that follows matches what is drawn.
                    if (notifyHighlightChange.UpdateSubExpr)
                    {
                        DataProvider.ProcessCommand(new NotifyQuickAccessUpdate());
                        this.ExprContent.UpdateSubExpr();
                        this.ExprContent.RenderVisuals(RenderType.Immediate);
                    }
                    this.ExprContent.SetCaretPosition();
                    // If the expression changed its edit mode because of the new highlight, the
                    // whole document is rendered again at once.
                    if (this.ExprContent.EditModeAfterChangeHighlight())
                        this.docContent.RenderVisuals(RenderType.Immediate);
                    if (notifyHighlightChange.UpdateCaretXPos)
                        this.Caret.XPos = this.Caret.X;
                }
            }
            newTimer.Stop();
        }

        /// <summary>
        /// Calls to this method are removed from builds without the DEBUG symbol. It builds a
        /// MathOnlyObj from the current sub-expression and flattens it with the provider's
        /// comparer, discarding the result.
        /// </summary>
        [Conditional("DEBUG")]
        private void DebugTestFlattening()
        {
            if (this.ExprContent.SubExpr != null)
            {
                MathOnlyObj checkCurMath = new MathOnlyObj(this.ExprContent.SubExpr.MathExpr);
                checkCurMath.Flatten(this.DataProvider.TypeComparer, false);
            }
        }


        /// <summary>
        /// Walks up the ParentObj chain, checking each object's parent, and returns true as soon as
        /// one is parentContent. It returns false when the chain ends or reaches a parent that is
        /// not a PositionedPaintObj, because the as-cast then gives null.
        /// </summary>
        private static bool IsParent(ExpressionContainer parentContent, PositionedPaintObj childObject)
        {
            if (childObject == null)
                return false;
            else
            {
                if (childObject.ParentObj == parentContent)
                    return true;
                else
                    return IsParent(parentContent, childObject.ParentObj as PositionedPaintObj);
            }
        }

        /// <summary>
        /// The base response to a replacement only re-applies caret enabling; subclasses add their
        /// own highlight handling.
        /// </summary>
        protected virtual void UpdateHighlightOnReplace(DocumentReplaceExpression replaceCmd)
        {
            SetCaretEnable();
        }

        /// <summary>
        /// Clears the highlight across the whole document and leaves no active content, so
        /// ExprContent is null until the next refresh sets it again.
        /// </summary>
        public void ClearHighlight()
        {
            this.docContent.ClearHighlight(null);
            this.ActiveContent = null;
        }

        /// <summary>
        /// Rubber-band selection. It does nothing while the document is in text mode, and it
        /// switches this highlight to expression mode first when needed. Rect(Point, Point) builds
        /// the box that spans both points, so the drag may go in any direction; every child InRect
        /// returns for that box is highlighted, then one notification refreshes the view.
        /// </summary>
        internal virtual void HighlightRect(Point startPoint, Point endPoint)
        {
            if (docContent.EditMode != EditType.Text)
            {
                if (this.EditMode != EditType.Expression)
                    this.docContent.ProcessCommand(new EditModeChangeCommand(this.EditMode, EditType.Expression, false, true));
                Rect areaRect = new Rect(startPoint, endPoint);
                foreach (PositionedContent child in docContent.InRect(areaRect))
                    child.SetHighlight();
                this.docContent.ProcessCommand(new NotifyHighlightChange(false));
            }
        }

        internal MathOnlyObj GetFindExpression()
        {
            return this.docContent.GetFindExpression();
        }

        /// <summary>
        /// Four stages, each running only if none before it set Handled. Modifier-only presses stop
        /// at the first check; after that come the navigation hooks, the command lookup for arrows
        /// and the default arrow handling.
        /// </summary>
        public void PreviewKeyDown(ProcessKeyGesture processGesture)
        {
            // Pressing Shift, Ctrl or Alt alone is consumed here so no navigation or command runs
            // on the bare modifier.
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
        /// If a navigation hook moves the highlight, a change notification refreshes the properties
        /// and may re-record the caret column, and the key is marked handled.
        /// </summary>
        protected virtual void PreviewKeyDownBeforeCommand(ProcessKeyGesture processGesture)
        {
            ModifierKeys modifiers = processGesture.Gesture.Modifiers;
            Key key = processGesture.Gesture.Key;
            if (this.ProcessPreviewKeyDown(modifiers, key))
            {
                this.docContent.ProcessCommand(new NotifyHighlightChange(true)
                {
                    UpdateProperties = true,
                    UpdateCaretXPos = ShouldUpdateCaretXPos(modifiers, key)
                });
                processGesture.Handled = true;
            }
        }

        /// <summary>
        /// Example: Shift+Up or Shift+Down gives false, so XPos keeps its value through vertical
        /// extending; Shift+Left, plain Up or Ctrl+Down give true.
        /// </summary>
        private static bool ShouldUpdateCaretXPos(ModifierKeys modifiers, Key key)
        {
            if (modifiers == ModifierKeys.Shift)
            {
                if (key == Key.Up || key == Key.Down)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Only arrow keys qualify, alone or with exactly Alt or exactly Shift; Home, End, Ctrl
        /// combinations and Alt+Shift are excluded because the switch compares the whole modifier
        /// value. An open autocomplete list blocks them all.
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
        /// Only arrow gestures that CanProcessPreviewCommand accepts get a command lookup here;
        /// ProcessSymCommand throws if autocomplete has pending results.
        /// </summary>
        protected void PreviewKeyDownCommand(ProcessKeyGesture processGesture)
        {
            if (this.CanProcessPreviewCommand(processGesture))
            {
                PelvetroCommand command = this.DataProvider.GetCommand(processGesture.Gesture);
                if (ProcessSymCommand(command, null))
                    processGesture.Handled = true;
            }
        }

        /// <summary>
        /// Arrow, Home and End keys are marked handled even when no stage acted on them, so they
        /// never pass on unhandled.
        /// </summary>
        protected virtual void PreviewKeyDownDefault(ProcessKeyGesture processGesture)
        {
            if (IsArrowKey(processGesture.Gesture))
                processGesture.Handled = true;
        }

        /// <summary>
        /// Despite the name, this matches the Ctrl and Alt keys as well as Shift.
        /// </summary>
        private static bool IsShiftKey(PelvetroKeyGesture gesture)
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
                default:
                    return false;
            }
        }

        /// <summary>
        /// Home and End count as arrow keys here, so PreviewKeyDownDefault swallows them too.
        /// </summary>
        protected static bool IsArrowKey(PelvetroKeyGesture gesture)
        {
            switch (gesture.Key)
            {
                case Key.End:
                case Key.Home:
                    return true;
                case Key.Left:
                case Key.Up:
                case Key.Right:
                case Key.Down:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Dispatches on the exact modifier value and key. Ctrl+Shift has no Up or Down entry, no
        /// Alt combination is mapped, and any unmapped pair returns false. A true result means the
        /// hook changed the highlight.
        /// </summary>
        private bool ProcessPreviewKeyDown(ModifierKeys modifiers, Key key)
        {
            switch (modifiers)
            {
                case ModifierKeys.None:
                    switch (key)
                    {
                        case Key.Up:
                            return this.UpArrowNone();
                        case Key.Down:
                            return this.DownArrowNone();
                        case Key.Left:
                            return this.LeftArrowNone();
                        case Key.Right:
                            return this.RightArrowNone();
                        case Key.Home:
                            return this.HomeNone();
                        case Key.End:
                            return this.EndNone();
                    }
                    break;
                case ModifierKeys.Shift:
                    switch (key)
                    {
                        case Key.Up:
                            return this.UpArrowShift();
                        case Key.Down:
                            return this.DownArrowShift();
                        case Key.Left:
                            return this.LeftArrowShift();
                        case Key.Right:
                            return this.RightArrowShift();
                        case Key.Home:
                            return this.HomeShift();
                        case Key.End:
                            return this.EndShift();
                    }
                    break;
                case ModifierKeys.Control:
                    switch (key)
                    {
                        case Key.Up:
                            return this.UpArrowCtrl();
                        case Key.Down:
                            return this.DownArrowCtrl();
                        case Key.Left:
                            return this.LeftArrowCtrl();
                        case Key.Right:
                            return this.RightArrowCtrl();
                        case Key.Home:
                            return this.HomeKeyCtrl();
                        case Key.End:
                            return this.EndKeyCtrl();
                    }
                    break;
                case ModifierKeys.Control | ModifierKeys.Shift:
                    switch (key)
                    {
                        case Key.Left:
                            return this.LeftArrowCtrlShift();
                        case Key.Right:
                            return this.RightArrowCtrlShift();
                        case Key.Home:
                            return this.HomeKeyCtrlShift();
                        case Key.End:
                            return this.EndKeyCtrlShift();
                    }
                    break;
            }
            return false;
        }

        /// <summary>
        /// The navigation hooks below all return false in the base class, so the base class moves
        /// no highlight by itself until a subclass overrides them.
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
        /// Handled is assigned, not OR-ed, so a gesture without a command or with every stage
        /// declining ends up unhandled even if it was marked handled before.
        /// </summary>
        public virtual void KeyDown(ProcessKeyGesture processGesture)
        {
            SymTimer.ClearAll();
            PelvetroCommand command = this.DataProvider.GetCommand(processGesture.Gesture);
            processGesture.Handled = ProcessKeyCommand(command);
        }

        /// <summary>
        /// A null command is not handled. Otherwise the first stage that returns true wins:
        /// document-level pre-handling, the command processor, then the built-in defaults.
        /// </summary>
        private bool ProcessKeyCommand(PelvetroCommand command)
        {
            if (command != null)
            {
                if (this.ProcessBeforeCommand(command))
                    return true;
                if (this.ProcessSymCommand(command))
                    return true;
                if (this.ProcessDefault(command))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Escape, Delete and Enter get a document-level first chance. If that returns false, the
        /// same key goes on to the command processor and the defaults.
        /// </summary>
        private bool ProcessBeforeCommand(PelvetroCommand command)
        {
            if (command.Shortcut.Matches(KeyAssignments.gestureEscape))
                return docContent.EscapeNoneBefore();
            else if (command.Shortcut.Matches(KeyAssignments.gestureDelete))
                return docContent.DeleteNoneBefore();
            else if (command.Shortcut.Matches(KeyAssignments.gestureEnter))
                return docContent.Enter();
            return false;
        }

        /// <summary>
        /// The first matching shortcut decides. Clipboard shortcuts go straight to the document,
        /// and the others go to virtual or active-content handlers.
        /// </summary>
        private bool ProcessDefault(PelvetroCommand command)
        {
            if (command.Shortcut.Matches(KeyAssignments.gestureBackspace))
                return BackspaceNoneDefault();
            else if (command.Shortcut.Matches(KeyAssignments.gestureEnter))
                return EnterNoneDefault();
            else if (command.Shortcut.Matches(KeyAssignments.gestureDelete))
                return DeleteNoneDefault();
            else if (command.Shortcut.Matches(KeyAssignments.gestureEscape))
                return EscapeNoneDefault();
            else if (command.Shortcut.Matches(KeyAssignments.gestureInsert))
                return InsertNoneDefault();
            else if (command.Shortcut.Matches(KeyAssignments.gestureCtrlDelete))
                return DeleteControlDefault();
            else if (command.Shortcut.Matches(KeyAssignments.gestureCtrlInsert))
                return InsertControlDefault();
            else if (command.Shortcut.Matches(KeyAssignments.gestureCtrlX))
                return this.docContent.CutDefault();
            else if (command.Shortcut.Matches(KeyAssignments.gestureCtrlC))
                return this.docContent.CopyDefault();
            else if (command.Shortcut.Matches(KeyAssignments.gestureCtrlV))
                return this.docContent.PasteDefault();
            return false;
        }

        /// <summary>
        /// Toggles the edit mode: text becomes expression, and any other mode becomes text. Only
        /// positioned content has its highlight adjusted and is re-rendered, but the notification
        /// is always sent and Escape always counts as handled.
        /// </summary>
        protected virtual bool EscapeNoneDefault()
        {
            EditType newEditMode = EditType.Text;
            if (this.docContent.EditMode == EditType.Text)
                newEditMode = EditType.Expression;

            PositionedContent positionedContent = this.ActiveContent as PositionedContent;
            if (positionedContent != null)
            {
                positionedContent.PositionedObject.AdjustHighlightToEditMode(newEditMode);
                ActiveContent.UpdateEditMode(newEditMode, true, true);
                ActiveContent.SetRenderingChanged(true);
            }
            this.docContent.ProcessCommand(new NotifyHighlightChange(false));
            return true;
        }

        protected virtual bool BackspaceNoneDefault()
        {
            return this.docContent.Backspace();
        }

        protected virtual bool DeleteNoneDefault()
        {
            return this.docContent.Delete();
        }


        /// <summary>
        /// With no active content, Enter is left unhandled.
        /// </summary>
        protected bool EnterNoneDefault()
        {
            return ActiveContent?.Enter() == true;
        }

        /// <summary>
        /// Unlike the other keys, Insert falls back to the document itself when there is no active
        /// content.
        /// </summary>
        protected bool InsertNoneDefault()
        {
            if (ActiveContent == null)
                return this.docContent.Insert();
            else
                return ActiveContent.Insert();
        }

        protected bool DeleteControlDefault()
        {
            return ActiveContent?.DeleteControl() == true;
        }

        protected bool InsertControlDefault()
        {
            return ActiveContent?.InsertControl() == true;
        }

        /// <summary>
        /// Tries to apply the typed character as an edit of the current name. If that is not
        /// possible, or there is no editable sub-expression, the character is looked up as a
        /// command instead. newUndoGroup decides whether the replacement starts a new undo group.
        /// </summary>
        protected void TextInputNameMode(ProcessCharGesture processGesture, bool newUndoGroup)
        {
            if (ExprContent != null && ExprContent.Editable && ExprContent.SubExpr != null)
            {
                ExpressionReplacementNameEdit newExpression = new ExpressionReplacementNameEdit(ExprContent,
                                                                                                processGesture.Gesture.Character);
                if (newExpression.ValidReplacement)
                {//may not be valid for a name
                    DocumentReplaceExpression replaceCmd = ExprContent.GetReplaceExprCommand(newExpression);
                    replaceCmd.NewUndoGroup = newUndoGroup;
                    ExprContent.ProcessCommand(replaceCmd);
                    // The replacement is applied first, then a separate notification refreshes the
                    // highlight and display.
                    ExprContent.ProcessCommand(new NotifyHighlightChange(true));
                    processGesture.Handled = true;
                }
            }
            if (!processGesture.Handled)
            {
                PelvetroCommand command = this.DataProvider.GetCommand(processGesture.Gesture);
                if (ProcessSymCommand(command, null))
                    processGesture.Handled = true;
            }
        }

        /// <summary>
        /// Sets the application-wide WPF cursor override to a hand over hyperlinks and clears it
        /// with null everywhere else, so the override never outlives the hover.
        /// </summary>
        internal void ProcessMouseMove(MouseInfo info)
        {
            PositionedPaintObj content = this.docContent.GetContentAt(info.ScrolledPosition);
            if (content != null && content.GetHyperlink(info.ScrolledPosition) != null)
            {
                Mouse.OverrideCursor = Cursors.Hand;
            }
            else
                Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// Only records the click; the handling happens in ProcessMouseClick.
        /// </summary>
        internal virtual void ProcessPreviewMouseClick(ContentClickInfo info)
        {
            this.LastInfo = info;
        }

        /// <summary>
        /// Single clicks go by direction and button. A double click acts only on left-button down,
        /// and any other click count is just marked handled. LastInfo is updated after the handlers
        /// have run.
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
                                this.MouseLeftDown(info);
                                break;
                            case ClickButton.Right:
                                this.MouseRightDown(info);
                                break;
                        }
                        break;
                    case ClickDirection.Up:
                        switch (info.Button)
                        {
                            case ClickButton.Left:
                                this.MouseLeftUp(info);
                                break;
                            case ClickButton.Right:
                                this.MouseRightUp(info);
                                break;
                        }
                        break;
                }
            }
            else if (info.ClickCount == 2)
            {
                if (info.Button == ClickButton.Left && info.Direction == ClickDirection.Down)
                    MouseLeftDoubleClick(info);
            }
            info.Handled = true;
            this.LastInfo = info;
        }

        /// <summary>
        /// Any text mode is first switched to expression mode. A click without Shift clears the
        /// highlight and refreshes; a Shift click keeps the current selection.
        /// </summary>
        protected virtual void ClickNothing(ContentClickInfo info)
        {
            if (this.EditMode == EditType.Text)
                this.docContent.ProcessCommand(new EditModeChangeCommand(EditMode,
                                                                         EditType.Expression,
                                                                         false, true));
            if (info.Modifiers != ModifierKeys.Shift)
            {
                ClearHighlight();
                this.docContent.ProcessCommand(new NotifyHighlightChange(false)
                {
                    UpdateProperties = true
                });
            }
            info.Handled = true;
        }

        /// <summary>
        /// Only a plain left press outside the current highlight resets the selection. A press with
        /// modifiers or on the highlight leaves it as it is.
        /// </summary>
        protected virtual void MouseLeftDown(ContentClickInfo info)
        {
            if ((info.Modifiers == ModifierKeys.None) && !info.ClickOnHighlight)
            {
                this.ClearHighlight();
                ActiveContent = this.docContent.GetActiveContent();
                this.docContent.ProcessCommand(new NotifyHighlightChange(false) { UpdateCaretXPos = true });
            }
        }

        /// <summary>
        /// Only no modifier, exactly Shift or exactly Control are dispatched; other combinations
        /// are just marked handled.
        /// </summary>
        protected virtual void MouseLeftUp(ContentClickInfo info)
        {
            switch (info.Modifiers)
            {
                case ModifierKeys.None:
                    this.MouseLeftUpNone(info);
                    break;
                case ModifierKeys.Shift:
                    this.MouseLeftUpShift(info);
                    break;
                case ModifierKeys.Control:
                    this.MouseLeftUpControl(info);
                    break;
            }
            info.Handled = true;
        }

        /// <summary>
        /// Empty in the base class; MouseRightDown also calls it for math content.
        /// </summary>
        protected virtual void MouseLeftUpNone(ContentClickInfo info)
        {
        }

        protected void MouseLeftUpShift(ContentClickInfo info)
        {
            if (ActiveContent != null)
                ActiveContent.MouseLeftUpShift(info);
        }

        /// <summary>
        /// The clicked content becomes active before the document handles the Ctrl+click.
        /// </summary>
        protected void MouseLeftUpControl(ContentClickInfo info)
        {
            this.ActiveContent = info.ClickedContent;
            this.docContent.MouseLeftUpControl(info);
        }

        /// <summary>
        /// On math content this calls MouseLeftUpNone, which does nothing in the base class. On
        /// other content the document highlight is replaced by a highlight on the clicked content,
        /// which becomes the active content.
        /// </summary>
        protected void MouseRightDown(ContentClickInfo info)
        {
            if (info.ClickedContent is MathExpressionContent)
                MouseLeftUpNone(info);
            else
            {
                this.docContent.ClearHighlight(null);
                info.ClickedContent.SetHighlight();
                this.ActiveContent = info.ClickedContent;
            }
        }

        protected void MouseRightUp(ContentClickInfo info)
        {
        }

        /// <summary>
        /// Double-clicking a text or paragraph object outside text mode enters text mode at the
        /// click point. Double-clicking any other object in text mode enters expression mode with
        /// that object highlighted. In every other case, and when the active content is not math,
        /// the clicked content handles it.
        /// </summary>
        protected virtual void MouseLeftDoubleClick(ContentClickInfo info)
        {
            var point = info.ScrolledPosition;
            if (ExprContent != null)
            {
                SymExpression clickedExpr = this.ExprContent.HighlightExpression.GetSubExprAtExpressionMode(point);
                if (CanSwitchToTextMode(clickedExpr))
                {
                    this.ExprContent.UpdateEditMode(EditType.Text, true, true);
                    // Both marks come from the same click point; the object's old highlight is
                    // cleared before the text highlight is set from them.
                    HighlightMark textHighlightMark = this.ExprContent.HighlightExpression.BuildHighlightMark(clickedExpr, point);
                    HighlightMark selectedExprMark = new HighlightMark(textHighlightMark, MarkType.Start);
                    clickedExpr.MathExpr.ClearHighlight();
                    clickedExpr.MathExpr.UpdateTextHighlight(selectedExprMark, textHighlightMark,
                                                             clickedExpr.MathExpr, null);
                    this.ExprContent.SetHighlightText(clickedExpr);
                    this.docContent.ProcessCommand(new NotifyHighlightChange(false)
                    {
                        UpdateProperties = true
                    });
                }
                else if (CanSwitchToExpressionMode(clickedExpr))
                {
                    this.ExprContent.SetHighlightSubExpr(clickedExpr);
                    this.ExprContent.UpdateEditMode(EditType.Expression, true, true);
                    this.docContent.ProcessCommand(new NotifyHighlightChange(false)
                    {
                        UpdateProperties = true
                    });
                }
                else
                    info.ClickedContent?.MouseLeftDoubleClick(info);
            }
            else
                info.ClickedContent?.MouseLeftDoubleClick(info);
        }

        /// <summary>
        /// Uses the document's edit mode, not this.EditMode. True only outside text mode for a
        /// non-null text or paragraph object, which makes it the mirror of
        /// CanSwitchToExpressionMode.
        /// </summary>
        private bool CanSwitchToTextMode(SymExpression clickedExpr)
        {
            if (this.docContent.EditMode != EditType.Text)
            {
                if (clickedExpr != null)
                {
                    if (SymExpression.IsTextObject(clickedExpr) ||
                        SymExpression.IsParagraph(clickedExpr))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// True only in text mode for a non-null object that is neither text nor a paragraph. A
        /// null target gives false here and in CanSwitchToTextMode, so the click goes to the
        /// content.
        /// </summary>
        private bool CanSwitchToExpressionMode(SymExpression clickedExpr)
        {
            if (this.docContent.EditMode == EditType.Text)
            {
                if (clickedExpr != null)
                {
                    if (!SymExpression.IsTextObject(clickedExpr) &&
                        !SymExpression.IsParagraph(clickedExpr))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
