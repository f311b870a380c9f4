/*
 * Defines a tree of content nodes linked through ParentContent, in which most context (caret,
 * container, data provider, generator, type comparer, edit mode, notation, module settings) is
 * read from the nearest ancestor that overrides it, and the root without an override returns a
 * neutral default. Commands, errors, clicks, keys and wheel events travel up the same chain. Some
 * calls fail at a root that does not override them: ProcessCommand and MouseElement throw, and
 * GetRequiredType dereferences a null parent. Validation and copying run commands through the data
 * provider and write the results back onto expressions or the clipboard. The two derived classes
 * add a highlight flag or an owned MemberContainer, and NumberingGroupSetting collects distinct
 * numbering groups.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows;
using System.Windows.Threading;

using Pelvetro.VisualDisplay;
using Pelvetro.Engine;
using System.Collections.Generic;
using Pelvetro.DataController;
using System.Linq;

namespace Pelvetro.WPF 
{
	/// <summary>
	/// Base for every content node. Most virtual members either return an empty or false default or
	/// pass the call to ParentContent, so a subclass overrides only what it owns.
	/// </summary>
	public abstract class ContentBase : IMathCommandSource, IDocument 
    {
        /// <summary>
        /// Shared by every instance in the process. Each constructor takes the current value and
        /// then increments it, so IDs start at 0 and go up by one for each construction.
        /// </summary>
        private static int idCount = 0;

        /// <summary>
        /// Set once at the end of Shutdown, so later calls to Shutdown do nothing.
        /// </summary>
        private bool shutdown = false;

        public int ID { get; private set; }

        /// <summary>
        /// Public field that Shutdown detaches from its DataContext and then sets to null, so it
        /// must not be used after shutdown.
        /// </summary>
        public FrameworkElement View;

        public ViewModelBase ViewModel;

        /// <summary>
        /// Null marks the root of the chain. Shutdown sets it to null, so after shutdown the
        /// inherited getters return the root defaults.
        /// </summary>
        public ContentBase ParentContent { get; set; }

        public bool IsShutdown { get { return shutdown; } }
        /// <summary>
        /// Get-only with no initializer, so it stays at the enum default unless a subclass
        /// overrides it.
        /// </summary>
        public virtual ContextSensitiveHelpType ContextSensitiveHelp { get; }

        /// <summary>
        /// False here, so UpdateRendering and BuildRenderingTasks do nothing unless a subclass
        /// reports a change.
        /// </summary>
        public virtual bool RenderingChanged
        {
            get
            {
                return false;
            }
        }

        public virtual bool PositionChanged
        {
            get { return false; }
        }

        /// <summary>
        /// With no data provider anywhere in the chain, content counts as editable. Otherwise the
        /// provider decides for the current Container, which may be null.
        /// </summary>
        public virtual bool Editable
        {
            get { return (DataProvider == null) ? true : DataProvider.IsEditable(Container); }
        }

        /// <summary>
        /// Walks up to the root, which returns the shared ResourceManager settings unless a node on
        /// the way overrides this.
        /// </summary>
        public virtual ModuleSettings ModuleSettings
        {
            get
            {
                if (ParentContent == null)
                    return ResourceManager.ModuleSettings;
                else
                    return ParentContent.ModuleSettings;
            }
        }

        public bool IsFocusable { get; protected set; } = true;

        public bool BringIntoViewFlag { get; set; } = false;

        public virtual CaretDisplayObj Caret
        {
            get
            {
                return (ParentContent == null) ? null : ParentContent.Caret;
            }
        }

        public virtual MemberContainer Container
        {
            get
            {
                return (ParentContent == null) ? null : ParentContent.Container;
            }
        }

        public virtual EditType EditMode
        {
            get
            {
                return (ParentContent == null) ? EditType.Expression : ParentContent.EditMode;
            }
        }

        public virtual ContentBase ActiveContent
        {
            get
            {
                return (ParentContent == null) ? null : ParentContent.ActiveContent;
            }
        }

        /// <summary>
        /// Enumerates the highlighted items and compares the count with one. With the base
        /// GetHighlightedItems, which yields nothing, this is always false.
        /// </summary>
        public bool HasMultipleHighlights
        {
            get
            {
                return GetHighlightedItems().Count() > 1;
            }
        }

        public virtual ContentBase HighlightedContent
        {
            get { return this; }
        }

        /// <summary>
        /// The root reports (0, 0) unless a subclass records actual clicks.
        /// </summary>
        public virtual Point LastClick
        {
            get
            {
                return ParentContent == null ? new Point(0, 0) : ParentContent.LastClick;
            }
        }

        public virtual IDataProvider DataProvider
        {
            get
            {
                return (ParentContent == null) ? null : ParentContent.DataProvider;
            }
        }

        public virtual ITypeComparer TypeComparer
        {
            get
            {
                return ParentContent == null ? null : ParentContent.TypeComparer;
            }
        }

        public virtual MathObjectGenerator Generator
        {
            get
            {
                return (ParentContent == null) ? null : ParentContent.Generator;
            }
        }

        /// <summary>
        /// Defaults to automatic notation at the root. ContainerContentBase replaces this with a
        /// lookup on the data provider.
        /// </summary>
        public virtual int NotationID
        {
            get
            {
                return (ParentContent == null) ? NamesNotation.Automatic : ParentContent.NotationID;
            }
        }

        public virtual int Count
        {
            get
            {
                return 0;
            }
        }

        public virtual bool IsEnabledStyle
        {
            get { return false; }
        }

        /// <summary>
        /// Takes the next value from the shared counter as its ID. Passing null makes this node a
        /// root.
        /// </summary>
        public ContentBase(ContentBase parentContent)
        {
            ParentContent = parentContent;
            ID = idCount++;
        }

        /// <summary>
        /// Names the locked module when a container is available in the chain, and falls back to a
        /// generic sentence otherwise. The message box is modal and blocks until dismissed.
        /// </summary>
        protected void NotEditableMessage()
        {
            string mess = (Container != null) ? "The module " + Container.Member.Name + " is locked and can't be edited." :
                "This content is locked and can't be edited";
            System.Windows.MessageBox.Show(mess, "Content is not editable", MessageBoxButton.OK);
        }

        public virtual void Close()
        {
            Shutdown();
        }

        /// <summary>
        /// The steps run in order. The canvas is shut down while View still refers to it, the
        /// DataContext is cleared to break bindings, the view model is shut down before its
        /// reference is dropped, and the flag is set last. Overrides should call this base method
        /// so the flag is set.
        /// </summary>
        public virtual void Shutdown()
        {
            if (!shutdown)
            {
                // Shut down the document if appropriate.
                DrawingCanvas c = View as DrawingCanvas;
                if (c != null)
                {
                    c.Shutdown();
                }

                // Clear the context on the view.
                if (View != null)
                {
                    View.DataContext = null;
                }

                // Clear the view
                View = null;

                // If any references are being held by the view model they need to be cleared.
                if (ViewModel != null)
                {
                    ViewModel.Shutdown();
                    ViewModel = null;
                }

                ParentContent = null;

                shutdown = true;
            }
        }

        public virtual void UpdateTypeComparer()
        {}

        /// <summary>
        /// Queues one background-priority rendering task on the prioritized queue and then resets
        /// the flag. SetRenderingChanged is empty here, so the reset only takes effect in a
        /// subclass that stores the flag.
        /// </summary>
        public virtual void UpdateRendering()
        {
            if (RenderingChanged)
            {
                GenerateRenderingTask task = new GenerateRenderingTask(this, null, DispatcherPriority.Background);
                task.QueueTask(ThreadedTaskProcessorQueue.Prioritized);
                SetRenderingChanged(false);
            }
        }

        /// <summary>
        /// Produces the same task as UpdateRendering but neither queues it nor resets the flag,
        /// leaving both to the caller.
        /// </summary>
        public virtual IEnumerable<GenerateRenderingTask> BuildRenderingTasks()
        {
            if (RenderingChanged)
                yield return new GenerateRenderingTask(this, null, DispatcherPriority.Background);
        }

        // used by GenerateRenderingTask to ensure that this content is up to date before rendering.
        public virtual bool BuildVisuals()
        {
            return false;
        }
            
        public virtual void SetRenderingChanged(bool changed)
        {
        }

        /// <summary>
        /// Errors climb to the root. A root that supplies a DataProvider submits the exception
        /// there; otherwise it is thrown, so a bare root with no provider turns any reported error
        /// into an exception.
        /// </summary>
        internal virtual void SetError(Exception ex)
        {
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

        internal virtual PositionedPaintObj GetNearestContent(Point position)
        {
            return null;
        }

        internal virtual bool HasBringIntoViewFlag()
        {
            return BringIntoViewFlag;
        }

        /// <summary>
        /// The scroll is posted at ContextIdle priority, which runs after pending layout and render
        /// work. The flag is cleared at once so repeated calls before the dispatch post only one
        /// request. View is checked again inside the lambda because Shutdown may null it before the
        /// dispatch runs.
        /// </summary>
        internal virtual void BringIntoView()
        {
            if (BringIntoViewFlag && View != null)
            {
                Application.Current?.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new Action(() =>
                {
                    View?.BringIntoView();
                }));
                BringIntoViewFlag = false;
            }
        }

        /// <summary>
        /// The root contributes an empty None setting; subclasses that carry settings override this
        /// and may combine them with their parent's.
        /// </summary>
        public virtual MathOnlyObj BuildModuleSettings()
        {
            if (ParentContent == null)
                return new MathOnlyObj(NamesCore.None);
            else
                return ParentContent.BuildModuleSettings();
        }

        public virtual void UpdateDefinedTypes(MathInfo definedTypes) {}

        /// <summary>
        /// A non-null validation result replaces the ValidationError markers throughout expr. A
        /// null result, from failure or a missing command, strips every such marker from expr and
        /// all its nested parameters.
        /// </summary>
        protected void Validate(MathOnlyObj expr)
        {
            MathOnlyObj result = ValidateExpression(expr);
            if (result != null)
                ApplyValidationProperties(result, expr);
            else
                RemoveValidationProperties(expr);
        }

        /// <summary>
        /// DataProvider must be non-null because it is dereferenced directly. The Validate command
        /// runs on a copy of expr with calculation details off and the current module settings. The
        /// result is converted from display objects and mapped out of the data namespace before it
        /// is returned.
        /// </summary>
        protected MathOnlyObj ValidateExpression(MathOnlyObj expr)
        {
            PelvetroCommand validate = DataProvider.GetCommand(NamesCommands.Validate);
            if (validate != null)
            {
                MathOnlyObj settings = BuildModuleSettings();
                CommandFunctionInfo info = new CommandFunctionInfo(validate, DataProvider, DataProvider.TypeComparer);
                info.UpdateModuleSettings(settings);
                info.CalculationDetailsStatus = ExecDetailStatus.DetailsOff;
                MathInfo result = info.ProcessExpression(new MathOnlyObj(expr), DataProvider);
                // Warnings alone keep the result; only an error discards it, and neither case
                // shows a message here.
                if (info.ErrorMessage.HasError || info.ErrorMessage.HasWarnings)
                {
                    if (info.ErrorMessage.HasError)
                        result = null;
                }
                if (result != null)
                {
                    MathOnlyObj convertedResult = MathOnlyObj.ConvertDisplayObjects(result, false);
                    convertedResult.FromDataNamespace(info.Comparer);
                    return convertedResult;
                }
            }
            return null;
        }

        /// <summary>
        /// Clears ValidationError setting properties from expr and then recurses into every
        /// parameter, so the whole tree is stripped.
        /// </summary>
        private static void RemoveValidationProperties(MathOnlyObj expr)
        {
            IEnumerable<IProperty> enumerable = expr.Properties.Items.Where(nxtProperty =>
            {
                return (nxtProperty is SettingProperty nxtSettingProperty) && (nxtSettingProperty.Expression).NameID == NamesSettings.ValidationError;
            });
            // The matches are copied into a list first because removing items while the filtered
            // enumeration is still reading the property collection would change the collection
            // during iteration.
            IEnumerable<IProperty> toDelete = enumerable.ToList();
            foreach (IProperty nxtProperty in toDelete)
                expr.Properties.Remove(nxtProperty);
            foreach (MathOnlyObj parameter in expr)
                RemoveValidationProperties(parameter);
        }

        /// <summary>
        /// First removes expr's own ValidationError properties, then adds clones of the ones on
        /// result. Cloning keeps result's property objects out of expr.
        /// </summary>
        private static void ApplyValidationProperties(MathOnlyObj result, MathOnlyObj expr)
        {
            IEnumerable<IProperty> enumerable = expr.Properties.Items.Where(nxtProperty =>
            {
                return (nxtProperty is SettingProperty nxtSettingProperty) && (nxtSettingProperty.Expression).NameID == NamesSettings.ValidationError;
            });
            IEnumerable<IProperty> toDelete = enumerable.ToList();
            foreach (IProperty nxtProperty in toDelete)
                expr.Properties.Remove(nxtProperty);

            foreach (IProperty nxtProperty in result.Properties.Items)
            {
                if (nxtProperty is SettingProperty nxtSettingProperty && nxtSettingProperty.Expression.NameID == NamesSettings.ValidationError)
                    expr.Properties.Add(nxtSettingProperty.CloneMe());
            }

            // Recursion pairs parameters by position only when both sides have the same count. For
            // example, a result with 2 parameters against an expr with 3 stops here, and expr's
            // children keep whatever markers they already had.
            if (result.ParameterCount == expr.ParameterCount)
            {
                // Parameters are indexed from 1, so the loop runs from 1 through ParameterCount
                // inclusive.
                for (int i = 1; i <= result.ParameterCount; i++)
                    ApplyValidationProperties(result.Parameter(i), expr.Parameter(i));
            }
        }

        /// <summary>
        /// Bubbles to the root, where the base version does nothing; a node that owns the module
        /// display overrides this.
        /// </summary>
        internal virtual void UpdateModuleDisplay()
        {
            if (ParentContent != null)
                ParentContent.UpdateModuleDisplay();
        }

        /// <summary>
        /// Residing modules, like chapters or sections, must set this at least once per generation task cycle (usually soon after setting expression or document style) to let
        /// contained modules know whether to show "in-page" names
        /// </summary>
        /// <param name="newEditMode"></param>
        /// <param name="newUndoGroup"></param>

        internal virtual void UpdateEditMode(EditType newEditMode, bool newUndoGroup, bool hasUndo = true)
        {
            // Ignores Unchanged and a mode equal to the current one. Otherwise the change travels
            // as a command carrying both the old and the new mode, so it goes through the same
            // command path, and optionally the same undo handling, as any other edit.
            if (newEditMode != EditMode && newEditMode != EditType.Unchanged)
            {
                ProcessCommand(new EditModeChangeCommand(EditMode, newEditMode, newUndoGroup, true) { HasUndo = hasUndo });
            }
        }

        internal virtual void UpdateBeforeSave()
        { }

        internal virtual void RenderVisuals(RenderType whichRender)
        {}

        internal virtual CommandBindingCollection SetupCommands()
        {
            return new CommandBindingCollection();
        }

        internal virtual void Disconnect()
        {}

        /// <summary>
        /// CommandSource is set only when it is empty, so it keeps the node where the command
        /// started. Module is overwritten at each level that runs this method, so it ends up naming
        /// the last node the command passed through.
        /// </summary>
        protected virtual void UpdateCommand(IActionCommand command)
        {
            if (command.CommandSource == null)
                command.CommandSource = this;
            command.Module = this;
        }

        /// <summary>
        /// Stamps the command and then passes it to the parent. A root that does not override this
        /// throws NotSupportedException, so some ancestor has to handle commands.
        /// </summary>
        public virtual void ProcessCommand(IActionCommand command)
        {
            UpdateCommand(command);
            if (ParentContent != null)
                ParentContent.ProcessCommand(command);
            else
                throw new NotSupportedException();
        }

        internal virtual bool CanProcess(PelvetroGesture gesture)
        {
            return false;
        }

        /// <summary>
        /// A root must override this, because at the root ParentContent is null and it is
        /// dereferenced here.
        /// </summary>
        internal virtual MathInfo GetRequiredType(ITypeComparer typeComparer)
        {
            // If derived classes need a default type then overide this method.
            return ParentContent.GetRequiredType(typeComparer);
        }

        /// <summary>
        /// Builds document settings from the module-settings chain and lets the inherited Generator
        /// update the expression; Generator must be non-null somewhere in the chain.
        /// </summary>
        internal virtual void Generate(SymExpression expr)
        {
            DocumentSettingInfo dsInfo = new DocumentSettingInfo(BuildModuleSettings(), null);

            Generator.Update(expr, dsInfo, TypeComparer);
        }

        /// <summary>
        /// After the generator update, the object's existing scale is set again and its size is
        /// then recalculated, in that order.
        /// </summary>
        internal virtual void Generate(MathObj mathObject)
        {
            DocumentSettingInfo dsInfo = new DocumentSettingInfo(BuildModuleSettings(), null);
            
            Generator.Update(mathObject, dsInfo, TypeComparer);

            mathObject.SetScale(mathObject.Scale);
            mathObject.CalculateSize();
        }

        #region Content Controls

        internal virtual bool UpdateAfterFindReplace(FindItem findItem)
        {
            return false;
        }

        #endregion

        #region Context Menus

        internal virtual void ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {}

        #endregion

        #region Highlighted Content

        /// <summary>
        /// Completion notices travel up to the root, where the base version does nothing.
        /// </summary>
        public virtual void CommandComplete(IActionCommand command)
        {
            if (ParentContent != null)
                ParentContent.CommandComplete(command);
        }

        public virtual void ExternalCommandComplete(IActionCommand command)
        {
        }

        internal virtual bool HasMark(MarkType whichMark)
        {
            return false;
        }

        internal virtual void ClearHighlightMark(MarkType whichMark)
        {}

        internal virtual bool HasHighlight()
        {
            return false;
        }

        internal virtual void ClearHighlight(IEnumerable<ContentBase> excludedItem = null)
        {}

        internal virtual void ClearParentHighlight()
        {
            if (ParentContent != null)
                ParentContent.ClearParentHighlight();
        }

        internal virtual void SetHighlight()
        {}

        internal virtual void SetHighlightMultiple(MarkType startMark, MarkType endMark)
        {}

        internal virtual bool HasID(int id)
        {
            return ID == id;
        }

        internal virtual IPropertiesInfo GetPropertiesInfo()
        {
            return null;
        }

        /// <summary>
        /// Yields nothing here. HasMultipleHighlights, GetFindExpression, CanCopy, CanCut and
        /// CanDelete all depend on this sequence.
        /// </summary>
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

        /// <summary>
        /// Throws unless a subclass that holds child items overrides it.
        /// </summary>
        internal virtual int GetItemIndex(ContentBase nxtExpr)
        {
            throw new NotSupportedException();
        }
        #endregion
            

        #region Editing

        internal virtual bool IsFindReplaceEnabled()
        {
            return false;
        }

        /// <summary>
        /// Delegates to the first highlighted item, recursing down until some override returns an
        /// expression. With nothing highlighted it returns a new empty box.
        /// </summary>
        internal virtual MathOnlyObj GetFindExpression()
        {
            ContentBase firstItem = GetHighlightedItems().FirstOrDefault();
            if (firstItem == null)
                return MathCommon.NewEmptyBox();
            else
                return firstItem.GetFindExpression();
        }

        internal virtual void GenerateDisplayInTask(DispatcherPriority priority)
        {}

        internal virtual void GenerateDisplay(bool normalPriority = true)
        {}
            
        #endregion

        #region Clipboard

        /// <summary>
        /// Offers Text and then Expression, in that order, when at least one expression in
        /// GetExpressionList is highlighted, and offers nothing otherwise. BuildDataObject asks
        /// ClipboardData for each format in this order.
        /// </summary>
        internal virtual IEnumerable<PelvetroClipboardFormat> SupportedClipboardFormats()
        {
            if (GetExpressionList().Count(nxt => nxt.HasHighlight()) > 0)
            {
                yield return PelvetroClipboardFormat.Text;
                yield return PelvetroClipboardFormat.Expression;
            }
        }

        internal virtual bool ReadyToRender()
        {
            return true;
        }

        internal virtual void UpdateSize()
        {
        }

        internal virtual string ClipboardData(PelvetroClipboardFormat format)
        {
            return null;
        }

        /// <summary>
        /// Passes the request up to the root, and throws when it reaches a node with no parent that
        /// has not overridden it.
        /// </summary>
        internal virtual IInputElement MouseElement()
        {
            if (ParentContent == null)
                throw new Exception("ParentContent is null");
            return ParentContent.MouseElement();
        }

        #endregion

        // Numbering Groups
        internal virtual IEnumerable<MathOnlyObj> GetNumberingGroups()
        {
            yield break;
        }


        #region Translation

        public virtual MathInfo ToSym() 
        {
            return null;
        }
            
        internal virtual IEnumerable<MathInfo> ToSymData()
        {
            yield break;
        }

        /// <summary>
        /// Maps the current edit mode to a name registered under the "UITest" namespace. A mode not
        /// listed in the switch leaves the name ID at 0.
        /// </summary>
        protected MathInfo ToSymEditMode()
        {
            int nameId = 0;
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

        #region Editing

        /// <summary>
        /// Copy and delete need only a highlighted item. Cut also needs Editable, while paste,
        /// insert, enter and set-namespace need only Editable.
        /// </summary>
        internal virtual bool CanCopy()
        {
            return GetHighlightedItems().Any();
        }

        internal virtual bool CanCut()
        {
            return Editable && GetHighlightedItems().Any();
        }

        internal virtual bool CanPaste()
        {
            return Editable;
        }

        internal virtual bool CanDelete()
        {
            return GetHighlightedItems().Any();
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

        /// <summary>
        /// Requires the Copy command to be a PelvetroCommandFunction, and does nothing otherwise.
        /// Errors and warnings are both shown, but only an error discards the output. Any non-null
        /// output replaces the clipboard contents, even when none of its items qualify and the list
        /// stays empty.
        /// </summary>
        protected void ProcessCopyCommand(MathOnlyObj expr)
            {
            //
            // because details have already been expanded we need to bypass our command processing code
            // let the regular command build process create the output and we can just use that output
            // ProcessCopyItems expects this built content to be in an item list
            //

            PelvetroCommand cmd = this.DataProvider.GetCommand(NamesCommands.Copy);
            if (cmd is PelvetroCommandFunction cmdFuncInfo)
                {
                var cmdInfo = new CommandFunctionInfo(cmdFuncInfo, this.DataProvider, this.TypeComparer);
                cmdInfo.CalculationDetailsStatus = ExecDetailStatus.DetailsOff;
                MathInfo output = cmdInfo.ProcessExpression(expr, this.DataProvider);
                if (cmdInfo.ErrorMessage.HasError || cmdInfo.ErrorMessage.HasWarnings)
                    {
                    if (cmdInfo.ErrorMessage.HasError)
                        output = null;
                    UICommon.ShowErrorMessage(cmdInfo.ErrorMessage.BuildErrorString());
                    }

                if (output is not null)
                    {
                    var clipExprList = new ClipboardExpressionList(this.DataProvider);

                    // Only a CommandResult with at least one parameter contributes items; each
                    // parameter is checked by AddClipboardItem.
                    if (output.NameID == NamesCode.CommandResult && output.ParameterCount > 0)
                        {
                        var buildExpr = new MathOnlyObj(output);
                        buildExpr.FromDataNamespace(cmdInfo.Comparer);
                        foreach (MathOnlyObj item in buildExpr)
                            AddClipboardItem(item, clipExprList);
                        }

                    SymExpressionClipboard.SetDataObject(clipExprList.BuildDataObject());
                    }
                }
            }

        /// <summary>
        /// Keeps only clipboard wrappers with exactly one parameter and adds that inner expression.
        /// Any other item is ignored.
        /// </summary>
        private static void AddClipboardItem(MathOnlyObj expr, ClipboardExpressionList clipExprList)
            {
            if (expr.NameID == NamesActiveDotCode.Clipboard && expr.ParameterCount == 1)
                clipExprList.AddClipboardExpression(expr.Parameter(1));
            }

        /// <summary>
        /// Wraps a copy of expr, marked highlighted, as the single entry of an ItemList region,
        /// which is the shape the Copy command expects to receive.
        /// </summary>
        protected static MathOnlyObj BuildItemList(MathOnlyObj expr)
            {
            var item = new MathOnlyObj(expr);
            item.SetHighlightProperty(1);

            return new MathOnlyObj(NamesRegions.ItemList)
                {
                new MathOnlyObj(item)
                };
            }

        /// <summary>
        /// Leaves the clipboard untouched and returns false when no supported format produced data.
        /// </summary>
        internal virtual bool CopyDefault()
        {
            DataObject dataObject = BuildDataObject();
            if (dataObject != null)
            {
                SymExpressionClipboard.SetDataObject(dataObject);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns null rather than an empty DataObject when no format returns data, so callers can
        /// tell there was nothing to copy.
        /// </summary>
        internal DataObject BuildDataObject()
        {
            bool hasData = false;
            DataObject dataObject = new DataObject();
            foreach (PelvetroClipboardFormat nxt in SupportedClipboardFormats())
            {
                if (AddCopyData(dataObject, nxt))
                    hasData = true;
            }
            return hasData ? dataObject : null;
        }

        /// <summary>
        /// A null from ClipboardData skips the format. Otherwise the text is stored under the name
        /// that PelvetroClipboard gives that format.
        /// </summary>
        private bool AddCopyData(DataObject dataObject, PelvetroClipboardFormat format)
        {
            string data = ClipboardData(format);
            if (data != null)
            {
                dataObject.SetData(PelvetroClipboard.FormatName(format), data);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Delete runs whether or not the copy produced anything, and the result reports only
        /// whether the delete succeeded.
        /// </summary>
        internal virtual bool CutDefault()
        {
            CopyDefault();
            return Delete();
        }

        /// <summary>
        /// Forwards to the active content only when it is a different node, so a root whose
        /// ActiveContent is itself does not call itself forever.
        /// </summary>
        internal virtual bool PasteDefault()
        {
            return (ActiveContent != null && ActiveContent != this) ? ActiveContent.PasteDefault() : false;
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

        /// <summary>
        /// Undo is disabled and the event is marked handled, so the routed command stops here
        /// unless a subclass overrides this.
        /// </summary>
        internal virtual void CanExecuteUndo(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = false;
            e.Handled = true;
        }

        internal virtual void ExecuteUndo(object sender, ExecutedRoutedEventArgs e)
        {}

        internal virtual void CanExecuteRedo(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = false;
            e.Handled = true;
        }

        internal virtual void ExecuteRedo(object sender, ExecutedRoutedEventArgs e)
        {}

        /// <summary>
        /// Find is always enabled; Replace below is enabled only while the content is Editable.
        /// </summary>
        internal virtual void CanExecuteFindExpression(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }

        /// <summary>
        /// Requires a DataProvider in the chain because its FormManager is dereferenced directly.
        /// </summary>
        internal virtual void ExecuteFindExpression(object sender, ExecutedRoutedEventArgs e)
        {
            DataProvider.FormManager.ShowFindReplace(FindReplaceMode.Find, null);
        }

        internal virtual void CanExecuteReplaceExpression(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = Editable;
            e.Handled = true;
        }

        internal virtual void ExecuteReplaceExpression(object sender, ExecutedRoutedEventArgs e)
        {}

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

        #region Mouse and Keyboard

        #region Keyboard

        internal virtual void PreviewKeyDown(ProcessKeyGesture processGesture)
        {
            if (ParentContent != null)
                ParentContent.PreviewKeyDown(processGesture);
        }

        /// <summary>
        /// Marking focus events handled stops them from routing further up the element tree.
        /// </summary>
        internal virtual void GotFocus(object sender, RoutedEventArgs e)
        {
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

        #endregion

        #region Mouse
        internal virtual void ProcessPreviewMouseClick(ContentClickInfo info)
        { }

        internal virtual void ProcessMouseClick(ContentClickInfo info)
        {
            if (ParentContent != null)
                ParentContent.ProcessMouseClick(info);
        }

        internal virtual void GiveFeeback(object sender, GiveFeedbackEventArgs e)
        {
        }

        /// <summary>
        /// Takes the screen offset of content's view from this node's view and subtracts it from
        /// the scrolled position. For example, origins (100, 50) and (130, 90) give an offset of
        /// (30, 40), and a scrolled point of (45, 60) maps to (15, 20). PointToScreen throws unless
        /// both views are connected to a presentation source.
        /// </summary>
        protected Point GetRelativeMousePosition(MouseInfo info, ContentBase content)
        {
            Point documentOrigin = View.PointToScreen(new Point(0, 0));
            Point contentOrigin = content.View.PointToScreen(new Point(0, 0));
            Point contentPosition = new Point(contentOrigin.X - documentOrigin.X, contentOrigin.Y - documentOrigin.Y);
            return new Point(info.ScrolledPosition.X - contentPosition.X, info.ScrolledPosition.Y - contentPosition.Y);
        }

        internal virtual DragType CanDrag(ClickInfo info)
        {
            return DragType.None;
        }

        internal virtual void MouseLeftUpShift(ContentClickInfo info)
        {
            if (ParentContent != null)
                ParentContent.MouseLeftUpShift(info);
        }

        internal virtual void MouseLeftUpControl(ContentClickInfo info)
        {
            if (ParentContent != null)
                ParentContent.MouseLeftUpControl(info);
        }

        internal virtual void MouseLeftDoubleClick(ContentClickInfo info)
        {
        }

        internal virtual void MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (ParentContent != null)
                ParentContent.MouseWheel(sender, e);
        }
        internal virtual void MouseMove(MouseInfo info)
        {
            if (ParentContent != null)
                ParentContent.MouseMove(info);
        }
#endregion
#endregion

    }

    /// <summary>
    /// Adds a stored highlight flag to a content node, so copy and cut become available whenever
    /// this node itself is highlighted.
    /// </summary>
    public abstract class HighlightedContentBase : ContentBase
    {
        public bool Highlight { get; private set; }

        public HighlightedContentBase (ContentBase parentContent) : base (parentContent) { }

        internal override bool HasHighlight()
        {
            return Highlight;
        }

        /// <summary>
        /// A node named in excludedItems keeps its highlight, which lets a caller clear everything
        /// except the current selection.
        /// </summary>
        internal override void ClearHighlight(IEnumerable<ContentBase> excludedItems = null)
        {
            if(excludedItems == null || !excludedItems.Contains(this))
                Highlight = false;
        }

        /// <summary>
        /// The flag is set before the notification is sent, so handlers reached through
        /// ProcessCommand already see the node as highlighted.
        /// </summary>
        internal override void SetHighlight()
        {
            Highlight = true;
            ProcessCommand(new NotifyHighlightChange(false));
        }

        internal override bool CanCopy()
        {
            return Highlight || base.CanCopy();
        }

        internal override bool CanCut()
        {
            return Highlight || base.CanCut();
        }
    }

    /// <summary>
    /// Content that owns a MemberContainer. It answers Container itself instead of asking its
    /// parent, and attaches that container to commands that pass through.
    /// </summary>
    public abstract class ContainerContentBase : ContentBase
    {
        protected MemberContainer container;

        public override MemberContainer Container { get { return container; } }

        /// <summary>
        /// Requires a DataProvider in the chain and asks it for the notation of this container
        /// rather than walking up the parents.
        /// </summary>
        public override int NotationID { get { return DataProvider.GetNotationID(container); } }

        public ContainerContentBase(MemberContainer container, ContentBase parentContent) : base(parentContent)
        {
            this.container = container;
        }

        /// <summary>
        /// Fills in Container only when the command has none yet, so the innermost container-owning
        /// node that the command passes through keeps its container.
        /// </summary>
        protected override void UpdateCommand(IActionCommand command)
        {
            base.UpdateCommand(command);
            ActionCommandContainer cc = command as ActionCommandContainer;
            if (cc != null && cc.Container == null)
                cc.Container = this.Container;
        }

        public override string ToString()
        {
            string containerName = (container != null) ? Container.Member.Name : "(null)";
            return "ContainerContentBase - " + containerName;
        }
    }

    #region Numbering Group

    /// <summary>
    /// Collects distinct numbering groups and builds the setting expressions that list the used
    /// groups and name the next free group.
    /// </summary>
    class NumberingGroupSetting
    {
        internal int Count { get { return groupsList.Count; } }

        private readonly List<MathOnlyObj> groupsList = new List<MathOnlyObj>();

        public NumberingGroupSetting()
        { }

        /// <summary>
        /// Duplicates are judged by IsSameAs rather than by reference, so structurally equal groups
        /// are stored once.
        /// </summary>
        internal void Add(MathOnlyObj group)
        {
            if (!Contains(group))
                groupsList.Add(group);
        }

        private bool Contains(MathOnlyObj group)
        {
            bool found = false;
            foreach (MathOnlyObj nxtGroup in groupsList)
            {
                if (nxtGroup.IsSameAs(group))
                {
                    found = true;
                    break;
                }
            }
            return found;
        }

        /// <summary>
        /// An empty list yields a None object instead of an empty list expression.
        /// </summary>
        private MathOnlyObj BuildGroupList()
        {
            if (groupsList.Count == 0)
                return new MathOnlyObj(NamesCore.None);
            else
            {
                MathOnlyObj list = new MathOnlyObj(NamesCode.List);
                foreach (MathOnlyObj nxtGroup in groupsList)
                    list.Add(nxtGroup);
                return list;
            }
        }

        /// <summary>
        /// Tries the names NumberingGroup1, NumberingGroup2 and so on until one is not in the list,
        /// and registers each candidate name under "Settings" along the way. For example, with
        /// groups 1 and 2 present the loop tries 1, 2 and 3 and returns 3.
        /// </summary>
        internal MathOnlyObj BuildFirstUnusedGroup()
        {
            string noneName = "NumberingGroup";
            int groupId = 1;
            MathOnlyObj group;
            do
            {
                group = new MathOnlyObj(MathCommon.NameList.RegisterName(noneName + groupId.ToString(), "Settings"));
                groupId++;

            } while (Contains(group));

            return new MathOnlyObj(NamesSettings.UnusedNumberingGroupSetting) { group };
        }

        /// <summary>
        /// Wraps the current group list, or None when it is empty, in the numbering-groups setting.
        /// </summary>
        internal MathOnlyObj BuildNumberingGroupsSetting()
        {
            return new MathOnlyObj(NamesSettings.NumberingGroupsSetting) { BuildGroupList() };
        }
    }

    #endregion
}
