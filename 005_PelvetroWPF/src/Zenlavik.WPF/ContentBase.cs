/*
 * Base node of a tree of WPF content objects in which most context is inherited. Caret, Container,
 * EditMode, DataProvider, TypeComparer, Generator, NotationID and ModuleSettings are each resolved
 * by walking ParentContent up to a node that overrides them, with a default at a parentless node.
 * Commands, errors, key previews and some mouse events bubble the same way. ProcessCommand stamps
 * each command and hands it to the parent, and SetError passes an exception up to the root.
 * Validation runs the provider's Validate command and mirrors ValidationError settings from its
 * result onto the expression tree. Shutdown detaches the view, view model and parent, after which
 * inherited members fall back to their defaults.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Zenlavik.Core;
using Zenlavik.DataController;
using Zenlavik.Engine;
using Zenlavik.VisualDisplay;

namespace Zenlavik.WPF
{
    public abstract class ContentBase : IMathCommandSource, IDocument
    {
        /// <summary>
        /// Guards Shutdown so that repeated calls release resources only once.
        /// </summary>
        private bool shutdown = false;
        public int ID { get; private set; }
        /// <summary>
        /// Shared by all instances; each constructor takes the current value and increments it, so
        /// the first content created gets ID 0.
        /// </summary>
        private static int idCount = 0;

        bool isFocusable = true;
        public bool IsFocusable { get { return isFocusable; } protected set { isFocusable = value; } }

        public FrameworkElement View;
        public ViewModelBase ViewModel;

        public ContentBase ParentContent { get; set; }

        public bool IsShutdown { get { return shutdown; } }

        public virtual bool RenderingChanged { get { return false; } }
        public virtual bool PositionChanged { get { return false; } }
        /// <summary>
        /// With no data provider the content counts as editable; otherwise the provider decides for
        /// this node's Container.
        /// </summary>
        public virtual bool Editable { get { return DataProvider == null || DataProvider.IsEditable(Container); } }

        public virtual ModuleSettings ModuleSettings
        {
            get
            {
                // The root of the chain reads ResourceManager's settings, and every child returns
                // its nearest ancestor's value unless it overrides this.
                if (ParentContent == null)
                    return ResourceManager.ModuleSettings;
                else
                    return ParentContent.ModuleSettings;
            }
        }

        public bool BringIntoViewFlag { get; set; }
        public virtual CaretDisplayObj Caret { get { return ParentContent?.Caret; } }
        public virtual MemberContainer Container { get { return ParentContent?.Container; } }

        /// <summary>
        /// A node without a parent, including one that has been shut down, reports Expression mode.
        /// </summary>
        public virtual EditType EditMode { get { return ParentContent?.EditMode ?? EditType.Expression; } }
        public virtual ContentBase ActiveContent { get { return ParentContent?.ActiveContent; } }
        /// <summary>
        /// Enumerates GetHighlightedItems, which yields nothing here, so this is false unless a
        /// subclass supplies items.
        /// </summary>
        public bool HasMultipleHighlights { get { return GetHighlightedItems().Count() > 1; } }
        public virtual ContentBase HighlightedContent { get { return this; } }
        public virtual Point LastClick { get { return ParentContent?.LastClick ?? new Point(0, 0); } }
        public virtual IDataProvider DataProvider { get { return (ParentContent != null) ? ParentContent.DataProvider : null; } }
        public virtual ITypeComparer TypeComparer { get { return ParentContent?.TypeComparer; } }
        public virtual MathObjectGenerator Generator { get { return ParentContent?.Generator; } }
        /// <summary>
        /// Without a parent the notation falls back to NamesNotation.Automatic.
        /// </summary>
        public virtual int NotationID { get { return ParentContent?.NotationID ?? NamesNotation.Automatic; } }

        public virtual int Count { get { return 0; } }
        public virtual bool IsEnabledStyle { get { return false; } }

        public ContentBase(ContentBase parentContent)
        {
            ParentContent = parentContent;
            ID = idCount++;
        }

        #region Common error messages

        protected void NotEditableMessage()
        {
            string message;
            // The module name is used only when a container is reachable through the chain.
            if (Container != null)
                message = $"The module {Container.Member.Name} is locked and can't be edited.";
            else
                message = "This content is locked and can't be edited";
            MessageBox.Show(message, "Content is not editable", MessageBoxButton.OK);
        }

        #endregion

        #region Lifetime Methods

        public virtual void Close()
        {
            Shutdown();
        }

        public virtual void Shutdown()
        {
            if (shutdown == false)
            {
                // The canvas is shut down before its DataContext is cleared and the reference
                // dropped, because afterwards the view can no longer be reached.
                if (View is DrawingCanvas canvas)
                    canvas.Shutdown();
                if (View != null)
                    View.DataContext = null;
                View = null;
                if (ViewModel != null)
                {
                    ViewModel.Shutdown();
                    ViewModel = null;
                }
                // Clearing the parent cuts this node out of every inherited lookup and bubbling
                // path; a later ProcessCommand on it throws NotImplementedException.
                ParentContent = null;
                shutdown = true;
            }
        }

        #endregion

        #region External Methods

        public virtual void UpdateTypeComparer()
        {
        }

        public virtual void UpdateRendering()
        {
            // Both RenderingChanged and SetRenderingChanged are inert in this class, so a subclass
            // has to override both for this to queue anything.
            if (RenderingChanged)
            {
                GenerateRenderingTask updateTask = new GenerateRenderingTask(this, null, DispatcherPriority.Background);
                updateTask.QueueTask(ThreadedTaskProcessorQueue.OnDisplay);

                // The flag is cleared as soon as the task is queued, not when it runs, so a second
                // call before rendering finishes queues nothing more.
                SetRenderingChanged(false);
            }
        }

        /// <summary>
        /// Unlike UpdateRendering, this neither queues the task nor clears the flag; the caller
        /// decides how the tasks run.
        /// </summary>
        public virtual IEnumerable<GenerateRenderingTask> BuildRenderingTasks()
        {
            if (RenderingChanged)
                yield return new GenerateRenderingTask(this, null, DispatcherPriority.Background);
        }

        public virtual bool BuildVisuals()
        {
            return false;
        }

        #endregion

        #region Virutal Methods Defined through Containers

        public virtual void SetRenderingChanged(bool changed)
        {
        }

        internal virtual void SetError(Exception ex)
        {
            // The exception climbs to the root; the root hands it to the data provider, and only
            // when no provider exists is it thrown.
            if (ParentContent != null)
                ParentContent.SetError(ex);
            else if (DataProvider != null)
                DataProvider.SubmitException(ex);
            else
                throw ex;
        }

        internal virtual MathOnlyObj GetClassSetting()
        {
            return null;
        }

        internal virtual MathOnlyObj GetStyleSetting(int whichSettingId)
        {
            return null;
        }

        internal virtual PositionedPaintObj GetNearestContent(System.Windows.Point position)
        {
            return null;
        }

        internal virtual bool HasBringIntoViewFlag()
        {
            return BringIntoViewFlag;
        }

        internal virtual void BringIntoView()
        {
            if (BringIntoViewFlag && View != null)
            {
                // ContextIdle puts the call behind WPF's layout and render work. View is checked
                // again inside the lambda because it may be cleared by Shutdown before the
                // callback runs. When there is no Application.Current nothing is scheduled.
                Application.Current?.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new Action(() =>
                {
                    View?.BringIntoView();
                }));
                // The flag is reset immediately, so one request produces at most one scheduled
                // scroll.
                BringIntoViewFlag = false;
            }
        }

        public virtual MathOnlyObj BuildModuleSettings()
        {
            // Only the root builds a value; every other node returns whatever the root produces.
            if (ParentContent == null)
                return new MathOnlyObj(NamesCore.None);
            else
                return ParentContent.BuildModuleSettings();
        }

        public virtual void UpdateDefinedTypes(MathInfo definedTypes)
        {
        }
        #endregion

        #region Validation

        /// <summary>
        /// Validates the expression, applying validation properties when present
        /// </summary>
        protected void Validate(MathOnlyObj expr)
        {
            // A null result means validation could not run or failed, and then all old
            // ValidationError settings are removed from the tree.
            MathOnlyObj validResult = ValidateExpression(expr);
            if (validResult != null)
                ApplyValidationProperties(validResult, expr);
            else
                RemoveValidationProperties(expr);
        }

        protected MathOnlyObj ValidateExpression(MathOnlyObj expr)
        {
            // Needs a data provider; when the provider has no Validate command, the method returns
            // null.
            var validateCommand = DataProvider.GetCommand(NamesCommands.Validate);
            if (validateCommand != null)
            {

                // Runs with the module settings from the root and with details status Execute, on
                // a new MathOnlyObj built from expr.
                var settings = BuildModuleSettings();
                var calcInfo = new CommandFunctionInfo(validateCommand, DataProvider, DataProvider.TypeComparer);
                calcInfo.UpdateModuleSettings(settings);
                calcInfo.CalculationDetailsStatus = ExecDetailStatus.Execute;
                var result = calcInfo.ProcessExpression(new MathOnlyObj(expr), DataProvider);
                // error means that there is an error in the validation or validation is not set up for
                // this command.
                if (calcInfo.ErrorMessage.HasError || calcInfo.ErrorMessage.HasWarnings)
                {
                    // Only errors discard the result; warnings alone still let the validated
                    // expression be returned.
                    if (calcInfo.ErrorMessage.HasError)
                        result = null;
                }
                if (result != null)
                {
                    // The result is turned into plain math objects and mapped out of the data
                    // namespace before it is compared with expr.
                    MathOnlyObj mathResult = MathOnlyObj.ConvertDisplayObjects(result);
                    mathResult.FromDataNamespace(calcInfo.Comparer);
                    return mathResult;
                }
            }
            return null;
        }

        private void RemoveValidationProperties(MathOnlyObj expr)
        {
            // The matches are collected into a list first so that the Properties collection is not
            // modified while it is being enumerated.
            var validationProperties =
                expr.Properties.Items.Where(nxtProperty =>
                    nxtProperty is SettingProperty nxtSetting &&
                        nxtSetting.Expression.NameID == NamesSettings.ValidationError).ToList();
            foreach (var nxtValidationProperty in validationProperties)
                expr.Properties.Remove(nxtValidationProperty);
            // Walks every child of the expression, so markers are removed from the whole subtree.
            foreach (var nxtParam in expr)
                RemoveValidationProperties(nxtParam);
        }

        private void ApplyValidationProperties(MathOnlyObj result, MathOnlyObj expr)
        {
            var validationProperties =
                expr.Properties.Items.Where(nxtProperty => 
                    nxtProperty is SettingProperty nxtSetting &&
                        nxtSetting.Expression.NameID == NamesSettings.ValidationError).ToList();
            // Old markers on this node are always removed before the result's markers are added,
            // so the node ends up with exactly the result's ValidationError settings.
            foreach (var nxtValidationProperty in validationProperties)
                expr.Properties.Remove(nxtValidationProperty);
            foreach (var nxtResultProperty in result.Properties.Items)
            {
                if (nxtResultProperty is SettingProperty nxtResultSetting &&
                        nxtResultSetting.Expression.NameID == NamesSettings.ValidationError)
                {
                    // Clones are added so that expr does not share property objects with the
                    // validation result.
                    expr.Properties.Add(nxtResultSetting.CloneMe());
                }
            }
            // Children are matched by position only when both nodes have the same number of
            // parameters; for example, with 2 and 3 parameters the children are left unchanged and
            // keep their earlier markers.
            if (result.ParameterCount == expr.ParameterCount)
            {
                // Parameters are 1-based, so a node with 2 parameters recurses with Parameter(1)
                // and Parameter(2).
                for (int i = 1; i <= result.ParameterCount; i++)
                    ApplyValidationProperties(result.Parameter(i), expr.Parameter(i));
            }
        }
        #endregion

        #region Internal Methods

        internal virtual void UpdateModuleDisplay()
        {
            ParentContent?.UpdateModuleDisplay();
        }

        internal virtual void UpdateEditMode(EditType newEditMode, bool newUndoGroup, bool hasUndo = true)
        {
            // Requests for the current mode or for None are ignored; otherwise the change is sent
            // as a command carrying both the old and the new mode.
            if (newEditMode != EditMode && newEditMode != EditType.None)
            {
                var editMode = new EditModeChangeCommand(EditMode, newEditMode, newUndoGroup);
                editMode.HasUndo = hasUndo;
                // Routed through ProcessCommand so that the node that owns the edit mode,
                // somewhere up the chain, applies it and can record it for undo.
                ProcessCommand(editMode);
            }
        }

        internal virtual void UpdateBeforeSave()
        {
        }

        internal virtual void RenderVisuals(RenderType whichRender)
        {
        }

        internal virtual CommandBindingCollection SetupCommands()
        {
            return new CommandBindingCollection();
        }

        internal virtual void Disconnect()
        {
        }

        protected virtual void UpdateCommand(IActionCommand command)
        {
            // CommandSource is set only once, by the first node that handles the command. Module
            // is overwritten at every level that runs this base code, so after bubbling it names
            // the highest such node.
            if (command.CommandSource == null)
                command.CommandSource = this;
            command.Module = this;
        }

        public virtual void ProcessCommand(IActionCommand command)
        {
            UpdateCommand(command);
            // A parentless node throws here, so whatever content is the root must override this.
            if (ParentContent != null)
                ParentContent.ProcessCommand(command);
            else
                throw new NotImplementedException();
        }

        internal virtual bool CanProcess(SymGesture gesture)
        {
            return false;
        }

        internal virtual MathInfo GetRequiredType(ITypeComparer typeComparer)
        {
            // Has no null check; the root must override it or the call fails.
            return ParentContent.GetRequiredType(typeComparer);
        }

        internal virtual void Generate(SymExpression expr)
        {
            // Settings are rebuilt from the root on every call, so changes to the module settings
            // take effect at the next generation.
            DocumentSettingInfo docSettingInfo = new DocumentSettingInfo(BuildModuleSettings());
            Generator.Update(expr, docSettingInfo, TypeComparer);
        }

        internal virtual void Generate(MathObj mathObject)
        {
            DocumentSettingInfo docSettingInfo = new DocumentSettingInfo(BuildModuleSettings());
            Generator.Update(mathObject, docSettingInfo, TypeComparer);
            // The object's own scale is applied again after the generator update, and then its
            // size is recalculated.
            mathObject.SetScale(mathObject.Scale);
            mathObject.CalculateSize();
        }

        internal virtual bool UpdateAfterFindReplace(FindItem findItem)
        {
            return false;
        }

        internal virtual void ContextMenuOpening(object sender, System.Windows.Controls.ContextMenuEventArgs e)
        {
        }

        public virtual void CommandComplete(IActionCommand command)
        {
            ParentContent?.CommandComplete(command);
        }

        public virtual void ExternalCommandComplete(IActionCommand command)
        {
        }

        internal virtual bool HasMark(MarkType whichMark)
        {
            return false;
        }

        internal virtual void ClearHighlightMark(MarkType whichMark)
        {
        }

        internal virtual bool HasHighlight()
        {
            return false;
        }

        internal virtual void ClearHighlight(IEnumerable<ContentBase> excludedItem = null)
        {
        }

        internal virtual void ClearParentHighlight()
        {
            ParentContent?.ClearParentHighlight();
        }

        internal virtual void SetHighlight()
        {
        }

        internal virtual void SetHighlightMultiple(MarkType startMark, MarkType endMark)
        {
        }

        internal virtual bool HasID(int id)
        {
            return ID == id;
        }

        internal virtual IPropertiesInfo GetPropertiesInfo()
        {
            return null;
        }

        internal virtual IEnumerable<ContentBase> GetHighlightedItems()
        {
            yield break;
        }
        internal virtual IEnumerable<MathExpressionContent> GetExpressionList()
        {
            yield break;
        }
        internal virtual IEnumerable<ContentBase> GetContentList()
        {
            yield break;
        }
        internal virtual bool Contains(PaintObj paintObj)
        {
            return false;
        }
        internal virtual Rect GetDispRect()
        {
            return new Rect();
        }
        internal virtual int GetItemIndex(ContentBase nxtExpr)
        {
            throw new NotImplementedException();
        }
        internal virtual bool IsFindReplaceEnabled()
        {
            return false;
        }
        internal virtual MathOnlyObj GetFindExpression()
        {
            // Delegates to the first highlighted item and gives an empty box when nothing is
            // highlighted.
            var firstItem = GetHighlightedItems().FirstOrDefault();
            if (firstItem == null)
                return MathCommon.NewEmptyBox();
            return firstItem.GetFindExpression();
        }
        internal virtual void GenerateDisplayInTask(DispatcherPriority priority)
        {
        }
        internal virtual void GenerateDisplay(bool normalPriority = true)
        {
        }
        internal virtual IEnumerable<SymClipboardFormat> SupportedClipboardFormats()
        {
            // Offers MathObj and Html only when at least one expression in GetExpressionList is
            // highlighted; the base list is empty, so it offers none.
            if (GetExpressionList().Count(nxt => nxt.HasHighlight()) > 0)
            {
                yield return SymClipboardFormat.MathObj;
                yield return SymClipboardFormat.Html;
            }
        }
        internal virtual bool ReadyToRender()
        {
            return true;
        }
        internal virtual void UpdateSize()
        {
        }
        internal virtual string ClipboardData(SymClipboardFormat format)
        {
            return null;
        }
        internal virtual IInputElement MouseElement()
        {
            // Lookup climbs to the root, which must override this; a parentless node throws.
            if (ParentContent == null)
                throw new Exception("ParentContent is null");
            return ParentContent.MouseElement();
        }
        internal virtual IEnumerable<MathOnlyObj> GetNumberingGroups()
        {
            yield break;
        }
        public virtual MathInfo ToSym()
        {
            return null;
        }
        internal virtual IEnumerable<MathInfo> ToSymData()
        {
            yield break;
        }
        protected MathInfo ToSymEditMode()
        {
            int nameId = 0;
            // Modes outside Expression, Name and Text leave nameId at 0.
            switch (EditMode)
            {
                case EditType.Expression:
                    nameId = MathCommon.NameList.RegisterName("Expression", "UITest");
                    break;
                case EditType.Name:
                    nameId = MathCommon.NameList.RegisterName("Name", "UITest");
                    break;
                case EditType.Text:
                    nameId = MathCommon.NameList.RegisterName("Text", "UITest");
                    break;
            }
            return new MathInfo(nameId, null, null, Predefined.TypeObject, TypeComparer);
        }

        #endregion

        #region Action Methods

        internal virtual bool CanCopy()
        {
            return GetHighlightedItems().Count() > 0;
        }
        internal virtual bool CanCut()
        {
            // Cutting needs both editability and a highlighted item, while copying and deleting
            // only need the highlighted item.
            return Editable && GetHighlightedItems().Count() > 0;
        }
        internal virtual bool CanPaste()
        {
            return Editable;
        }
        internal virtual bool CanDelete()
        {
            return GetHighlightedItems().Count() > 0;
        }
        internal virtual bool CanInsert()
        {
            return Editable;
        }
        internal virtual bool CanEnter()
        {
            return Editable;
        }
        internal virtual bool CanGoToDefinition()
        {
            return false;
        }
        internal virtual bool CanSetNamespace()
        {
            return Editable;
        }
        internal virtual bool CopyDefault()
        {
            DataObject dataObject = BuildDataObject();
            // The clipboard is written only when at least one format produced data.
            if (dataObject != null)
            {
                SymExpressionClipboard.SetDataObject(dataObject);
                return true;
            }
            return false;
        }
        internal DataObject BuildDataObject()
        {
            bool sendData = false;
            DataObject dataObject = new DataObject();
            // html can be null here if the expression is something like "field = 4" -> it can't be represented in html
            foreach (var nxtFormat in SupportedClipboardFormats())
            {
                if (AddCopyData(dataObject, nxtFormat))
                    sendData = true;
            }
            // Returns null instead of an empty DataObject when no format produced data.
            if (sendData == false)
                return null;
            return dataObject;
        }
        bool AddCopyData(DataObject dataObject, SymClipboardFormat format)
        {
            var data = ClipboardData(format);
            if (data != null)
            {
                // Stores the data under the name that SymClipboard gives for that format.
                dataObject.SetData(Zenlavik.DataController.SymClipboard.FormatName(format), data);
                return true;
            }
            return false;
        }
        internal virtual bool CutDefault()
        {
            // The return value is whatever Delete reports, whether or not anything was copied; the
            // base Delete returns false.
            CopyDefault();
            return Delete();
        }
        internal virtual bool PasteDefault()
        {
            // Skipping itself keeps a node that is its own ActiveContent from calling itself
            // without end.
            if (ActiveContent != null && ActiveContent != this)
                return ActiveContent.PasteDefault();
            return false;
        }
        internal virtual bool Remove(ContentBase content)
        {
            return false;
        }
        internal virtual bool RemovedById(int id, bool newUndoGroup)
        {
            return false;
        }
        internal virtual bool Backspace()
        {
            return false;
        }
        internal virtual bool Delete()
        {
            return false;
        }
        internal virtual bool DeleteNoneBefore()
        {
            return false;
        }
        internal virtual bool DeleteControl()
        {
            return false;
        }
        internal virtual bool Enter()
        {
            return false;
        }
        internal virtual bool EscapeNoneBefore()
        {
            return false;
        }
        internal virtual bool Insert()
        {
            return false;
        }
        internal virtual bool InsertControl()
        {
            return false;
        }
        internal virtual void SetNamespace()
        {
        }
        internal virtual void GoToDefinition()
        {
        }

        #endregion

        #region Common Menu Commands

        #region Undo

        internal virtual void CanExecuteUndo(object sender, CanExecuteRoutedEventArgs e)
        {
            // Undo and redo are disabled by default, and the event is marked handled so that it
            // goes no further.
            e.CanExecute = false;
            e.Handled = true;
        }

        internal virtual void ExecuteUndo(object sender, ExecutedRoutedEventArgs e)
        {
        }

        #endregion

        #region Redo

        internal virtual void CanExecuteRedo(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = false;
            e.Handled = true;
        }

        internal virtual void ExecuteRedo(object sender, ExecutedRoutedEventArgs e)
        {
        }

        #endregion

        #region Find\Replace

        internal virtual void CanExecuteFindExpression(object sender, CanExecuteRoutedEventArgs e)
        {
            // Find is always available, while Replace below depends on Editable.
            e.CanExecute = true;
            e.Handled = true;
        }

        internal virtual void ExecuteFindExpression(object sender, ExecutedRoutedEventArgs e)
        {
            // Opens the find window through the provider's form manager, so a DataProvider must be
            // reachable.
            DataProvider.FormManager.ShowFindReplace(FindReplaceMode.Find, null);
        }

        internal virtual void CanExecuteReplaceExpression(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = Editable;
            e.Handled = true;
        }

        internal virtual void ExecuteReplaceExpression(object sender, ExecutedRoutedEventArgs e)
        {
        }

        #endregion

        #endregion

        #region Arrow Keys
        internal virtual bool DownArrowCtrl()
        {
            return false;
        }

        internal virtual bool UpArrowCtrl()
        {
            return false;
        }

        internal virtual bool DownArrowShift()
        {
            return false;
        }

        internal virtual bool UpArrowShift()
        {
            return false;
        }
        #endregion

        #region Preview Events

        internal virtual void PreviewKeyDown(ProcessKeyGesture processGesture)
        {
            // Key previews bubble up the parent chain until a node overrides this.
            ParentContent?.PreviewKeyDown(processGesture);
        }

        internal virtual void GotFocus(object sender, RoutedEventArgs e)
        {
            // Focus events are marked handled so that they stop at this content.
            e.Handled = true;
        }

        internal virtual void LostFocus(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
        }

        internal virtual void GotKeyboardFocus(object sender, RoutedEventArgs e)
        {
        }

        internal virtual void LostKeyboardFocus(object sender, RoutedEventArgs e)
        {
        }

        internal virtual void ProcessPreviewMouseClick(ContentClickInfo info)
        {
        }

        internal virtual void ProcessMouseClick(ContentClickInfo info)
        {
            // Clicks that are not handled here pass to the parent, and the root ends the chain.
            ParentContent?.ProcessMouseClick(info);
        }

        #endregion

        #region Drag and Drop Methods

        internal virtual void GiveFeeback(object sender, GiveFeedbackEventArgs e)
        {
        }

        internal virtual DragType CanDrag(ClickInfo info)
        {
            return DragType.None;
        }

        #endregion

        #region OnMouse Events

        internal virtual void MouseLeftUpShift(ContentClickInfo info)
        {
            // Shift- and Control-clicks bubble the same way.
            ParentContent?.MouseLeftUpShift(info);
        }

        internal virtual void MouseLeftUpControl(ContentClickInfo info)
        {
            ParentContent?.MouseLeftUpControl(info);
        }

        internal virtual void MouseLeftDoubleClick(ContentClickInfo info)
        {
        }

        #endregion
    }
}
