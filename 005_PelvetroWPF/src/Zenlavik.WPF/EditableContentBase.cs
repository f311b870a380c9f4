/*
 * Provides the shared editing behaviour for module views: it owns the highlight object that
 * interprets keys, text and clicks, the undo list, the autocomplete view model and the background
 * rendering task. User actions arrive as routed WPF commands or mouse events and are mostly turned
 * into key gestures or action commands. Those commands go through ProcessCommand to the data
 * provider, and results come back through CommandComplete for this view's own commands and
 * ExternalCommandComplete for others. These callbacks record undo entries, swap the highlight
 * object when the edit mode changes and mark child contents for re-rendering. Saving builds a
 * settings list from notation, edit mode, module type, numbering groups and clipboard exporter and
 * importer names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Zenlavik.Core;
using Zenlavik.DataController;
using Zenlavik.Engine;
using Zenlavik.VisualDisplay;

namespace Zenlavik.WPF
{
    /// <summary>
    /// Base for editable module contents; derived module types override the empty virtual hooks
    /// such as NextExpression, InRect, GetContentAt, PasteExpression and InvalidateMeasure.
    /// </summary>
    public abstract class EditableContentBase : ContainerContentBase
    {
        #region Data Properties

        /// <summary>
        /// Type definitions seen on the previous UpdateDefinedTypes call, kept so names that were
        /// removed from the definitions also trigger re-rendering; starts as Predefined.CoreNone.
        /// </summary>
        private MathInfo lastDefinedTypes;
        /// <summary>
        /// Background rendering task; null when nothing is pending or the last task had nothing to
        /// render, which GotFocus and Close both test.
        /// </summary>
        private ModuleRenderingTask moduleRenderingTask;
        /// <summary>
        /// Highlight snapshot taken after the previous undoable command; it is pushed together with
        /// the next undoable command and is null before the first one.
        /// </summary>
        private List<IHighlightInfo> highlightList;
        protected UndoList undoList;
        /// <summary>
        /// Current input handler, replaced by SetEffectiveHighlight when the edit mode changes and
        /// set to null by Shutdown.
        /// </summary>
        protected SymHighlightBase highlight;
        private double scrollHor;
        private double scrollVer;

        #endregion
        public bool HasInitialRendering { get; private set; }

        #region MathCommandSource Members

        public override IDataProvider DataProvider { get; }
        public override MathObjectGenerator Generator { get; }

        /// <summary>
        /// Falls back to Expression mode when highlight is null, as it is after Shutdown.
        /// </summary>
        public override EditType EditMode => highlight == null ? EditType.Expression : highlight.EditMode;

        public DragMode DragMode => dragMode;

        /// <summary>
        /// Null after Shutdown because highlight is cleared there.
        /// </summary>
        public override ContentBase ActiveContent => highlight?.ActiveContent;

        public override Point LastClick => highlight == null ? new Point() : highlight.LastClick;

        #endregion
        public AutocompleteViewModel AutoComplete { get; protected set; }
        public double ScrollOffsetHorizontal
        {
            get => scrollHor;
            // Every assignment, even of an unchanged value, notifies the autocomplete popup
            // through ScrollOffsetChanged.
            set
            {
                scrollHor = value;
                ScrollOffsetChanged();
            }
        }

        public double ScrollOffsetVertical
        {
            get => scrollVer;
            set
            {
                scrollVer = value;
                ScrollOffsetChanged();
            }
        }
        #region 'Rendering required' flag
        /// <summary>
        /// True as soon as any child content reports a change; an empty content list yields false.
        /// </summary>
        public override bool RenderingChanged => GetContentList().FirstOrDefault(item => item.RenderingChanged) != null;
        /// <summary>
        /// Same test as RenderingChanged, applied to the child position flags.
        /// </summary>
        public override bool PositionChanged => GetContentList().FirstOrDefault(item => item.PositionChanged) != null;
        #endregion

        public Cursor Cursor { get; private set; } = Cursors.Arrow;

        protected DragMode dragMode = DragMode.Basic;

        /// <summary>
        /// Registers this content as a command processor with the data provider; Disconnect removes
        /// that registration.
        /// </summary>
        public EditableContentBase(MemberContainer container, IDataProvider dataProvider, ContentBase parentContent)
        : base(container, parentContent)
        {
            DataProvider = dataProvider;
            Generator = new MathObjectGenerator(dataProvider);
            AutoComplete = new AutocompleteViewModel(new AutocompleteContent(this));
            undoList = new UndoList();
            lastDefinedTypes = Predefined.CoreNone;
            dataProvider.AddCommandProcessor(this);
            // SetupHighlight is virtual and called from this constructor, so an override runs
            // before the derived class's own constructor body.
            SetupHighlight();
        }

        protected virtual void ScrollOffsetChanged()
        {
            // Only an open popup needs its placement properties re-read after scrolling; raising
            // both names lets bindings on PlacementRect and PlacementTarget reposition it.
            if (AutoComplete.IsOpen)
            {
                AutoComplete.OnPropertyChanged("PlacementRect");
                AutoComplete.OnPropertyChanged("PlacementTarget");
            }
        }

        public virtual void NextDragMode()
        {
        }

        internal virtual ContentBase GetActiveContent() => this;

        public void SetCursor(Cursor whichCursor)
        {
            Cursor = whichCursor;
            ViewModel.OnPropertyChanged("Cursor");
        }

        #region Close, Shutdown, GotFocus
        /// <summary>
        /// Shutdown clears highlight, AutoComplete and undoList, so it is not called while a
        /// rendering task still runs; the task is asked to shut down on completion instead.
        /// </summary>
        public override void Close()
        {
            if (moduleRenderingTask != null && moduleRenderingTask.Status != SymTaskStatus.TaskComplete)
            {
                moduleRenderingTask.ShutDownOnComplete();
                return;
            }
            Shutdown();
        }

        public override void Shutdown()
        {
            highlight = null;
            AutoComplete = null;
            undoList = null;
            base.Shutdown();
        }

        internal override void GotFocus(object sender, RoutedEventArgs e)
        {
            // A running task already covers rendering, so the update and the render notification
            // are only issued when no task exists.
            if (moduleRenderingTask == null)
            {
                UpdateRendering(); // Needed when there is a delay in creating the WPF components (e.g., reopen a document)
                ProcessCommand(new NotifyRenderCommand());
            }

            base.GotFocus(sender, e);
        }
        #endregion

        #region Rendering

        /// <summary>
        /// Renders expression containers first and all other contents second, each pass timed
        /// separately.
        /// </summary>
        internal override void RenderVisuals(RenderType whichRender)
        {
            NamedTimer namedTimer = SymTimer.Start("Render containers");
            foreach (ContentBase item in GetContentList().Where(item => item is ExpressionContainerContent))
            {
                item.RenderVisuals(whichRender);
            }
            namedTimer.Stop();

            namedTimer = SymTimer.Start("Render expressions");
            foreach (ContentBase item in GetContentList().Where(item => !(item is ExpressionContainerContent)))
            {
                item.RenderVisuals(whichRender);
            }
            namedTimer.Stop();

            // Measure is invalidated at ContextIdle priority so it runs after the queued rendering
            // work; without a WPF Application the call is skipped.
            Application.Current?.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new Action(() => InvalidateMeasure()));
        }

        internal virtual void UpdatePositions()
        {
        }
        #endregion

        #region Save
        /// <summary>
        /// Settings are ordered as notation, edit mode, parent type, numbering groups (if any),
        /// first unused group, then the exporter and importer entries only when they differ from
        /// "Default".
        /// </summary>
        public override MathOnlyObj BuildModuleSettings()
        {
            MathOnlyObj settings = new MathOnlyObj(NamesCode.List)
            {
                BuildNotationSetting(),
                BuildEditModeSetting(),
                BuildParentTypeSetting()
            };

            AddNumberingGroupSettings(settings);
            MathOnlyObj exporterSetting = BuildExporterSetting();
            if (exporterSetting != null)
            {
                settings.Add(exporterSetting);
            }

            MathOnlyObj importerSetting = BuildImporterSetting();
            if (importerSetting != null)
            {
                settings.Add(importerSetting);
            }
            return settings;
        }
        /// <summary>
        /// Collects numbering groups from every child; the first-unused-group entry is added even
        /// when no groups exist, the groups setting only when at least one was found.
        /// </summary>
        private void AddNumberingGroupSettings(MathOnlyObj settings)
        {
            NumberingGroupSetting groupSetting = new NumberingGroupSetting();
            foreach (ContentBase item in GetContentList())
            {
                foreach (MathOnlyObj nxtGroupSetting in item.GetNumberingGroups())
                {
                    groupSetting.Add(nxtGroupSetting);
                }
            }
            if (groupSetting.Count > 0)
            {
                settings.Add(groupSetting.BuildNumberingGroupsSetting());
            }
            settings.Add(groupSetting.BuildFirstUnusedGroup());
        }

        private MathOnlyObj BuildExporterSetting()
        {
            // Without a document the exporter stays "Default", which means no setting is written.
            string copyExporter = "Default";
            if (DataProvider.Doc != null)
            {
                copyExporter = DataProvider.Doc.Settings.CopyExporter;
            }

            // A custom exporter name is stored as a text parameter; "Default" returns null and
            // BuildModuleSettings leaves it out.
            if (copyExporter != "Default")
            {
                MathOnlyObj exporterNameString = MathCommon.NewText(copyExporter);
                return new MathOnlyObj(NamesSettings.ExporterSetting) { exporterNameString };
            }
            return null;
        }

        private MathOnlyObj BuildImporterSetting()
        {
            // Mirrors BuildExporterSetting for the paste importer: missing document or "Default"
            // gives null.
            string pasteImporter = "Default";
            if (DataProvider.Doc != null)
            {
                pasteImporter = DataProvider.Doc.Settings.PasteImporter;
            }

            if (pasteImporter != "Default")
            {
                MathOnlyObj importerNameString = MathCommon.NewText(pasteImporter);
                return new MathOnlyObj(NamesSettings.ImporterSetting) { importerNameString };
            }
            return null;
        }

        private MathOnlyObj BuildNotationSetting()
        {
            int notationId = NotationID;
            MathOnlyObj notationSetting = new MathOnlyObj(NamesSettings.NotationSetting)
            {
                new MathOnlyObj(notationId)
            };
            return notationSetting;
        }
        private MathOnlyObj BuildEditModeSetting()
        {
            MathOnlyObj editModeSetting = new MathOnlyObj(NamesSettings.EditModeSetting);
            // Name and Text map to their own markers; Expression and any other edit mode are saved
            // as ExpressionMode.
            switch (EditMode)
            {
                case EditType.Name:
                    editModeSetting.Add(new MathOnlyObj(NamesSettings.NameMode));
                    break;
                case EditType.Text:
                    editModeSetting.Add(new MathOnlyObj(NamesSettings.TextMode));
                    break;
                default:
                    editModeSetting.Add(new MathOnlyObj(NamesSettings.ExpressionMode));
                    break;
            }
            return editModeSetting;
        }

        /// <summary>
        /// The first matching type wins; a content that is none of the three listed types gets a
        /// parent-type setting with no parameter.
        /// </summary>
        protected virtual MathOnlyObj BuildParentTypeSetting()
        {
            MathOnlyObj setting = new MathOnlyObj(NamesSettings.ParentContentSetting);
            if (this is UnitTestContent)
            {
                setting.Add(new MathOnlyObj(NamesSettings.UnitTestModule));
            }
            else if (this is ObjectModuleContent)
            {
                setting.Add(new MathOnlyObj(NamesSettings.ObjectModule));
            }
            else if (this is DocumentModuleContent)
            {
                setting.Add(new MathOnlyObj(NamesSettings.DocumentModule));
            }
            return setting;
        }
        #endregion

        #region Change the definitions

        /// <summary>
        /// Collects names from both the new and the previous definitions so adding and removing a
        /// type both mark affected expressions for re-rendering.
        /// </summary>
        public override void UpdateDefinedTypes(MathInfo definedTypes)
        {
            HashSet<int> nameSet = new HashSet<int>();
            foreach (int nxtType in GetDefinedNames(definedTypes))
            {
                nameSet.Add(nxtType);
            }
            foreach (int nxtType in GetDefinedNames(lastDefinedTypes))
            {
                nameSet.Add(nxtType);
            }
            // Only expressions whose math tree contains one of the collected names are flagged;
            // others keep their current rendering.
            foreach (MathExpressionContent nxtItem in GetExpressionList())
            {
                if (nxtItem.HighlightExpression.MathExpr.ContainsChangedName(nameSet))
                {
                    nxtItem.SetRenderingChanged(true);
                }
            }
            // Stored after the scan so the next call can compare against these definitions.
            lastDefinedTypes = definedTypes;
        }
        /// <summary>
        /// Accepts either a List of TypeSetting entries or a single TypeSetting; entries without
        /// exactly two parameters are skipped. For List(TypeSetting(x, a), TypeSetting(y, b)) it
        /// yields the NameIDs of Parameter(1) of each, and any other shape yields nothing.
        /// </summary>
        private static IEnumerable<int> GetDefinedNames(MathInfo definedTypeList)
        {
            if (definedTypeList.NameID == NamesCode.List)
            {
                foreach (MathInfo nxtParameter in definedTypeList)
                {
                    if (nxtParameter.NameID == NamesCore.TypeSetting && nxtParameter.ParameterCount == 2)
                    {
                        MathInfo changedMember = nxtParameter.Parameter(1);
                        yield return changedMember.NameID;
                    }
                }
            }
            else if (definedTypeList.NameID == NamesCore.TypeSetting && definedTypeList.ParameterCount == 2)
            {
                MathInfo changedMember = definedTypeList.Parameter(1);
                yield return changedMember.NameID;
            }
        }
        #endregion

        /// <summary>
        /// Forwards a command name to the current highlight; fails if called after Shutdown, when
        /// highlight is null.
        /// </summary>
        public bool ProcessSymCommandNameId(int cmdNameId, MathOnlyObj addedParameters = null)
        {
            return highlight.ProcessSymCommandNameId(cmdNameId, addedParameters);
        }

        /// <summary>
        /// Sorts highlighted positioned contents top to bottom, then left to right within the same
        /// AbsY: items at (50,10), (5,20) and (0,10) come out as (0,10), (50,10), (5,20).
        /// </summary>
        public IEnumerable<PositionedContent> HighlightsInDocumentOrder()
        {
            foreach (PositionedContent highlight in GetContentList().Where(nxt => nxt is PositionedContent positioned && positioned.PositionedObject.HasHighlight()).Cast<PositionedContent>().OrderBy(nxt => nxt.PositionedObject.AbsY).ThenBy(nxt => nxt.PositionedObject.AbsX))
            {
                // Expression containers additionally need IsHighlighted to be yielded; other
                // positioned contents only need HasHighlight from the filter.
                if (highlight is ExpressionContainerContent)
                {
                    if (highlight.PositionedObject.IsHighlighted())
                    {
                        yield return highlight;
                    }
                }
                else
                {
                    yield return highlight;
                }
            }
        }

        /// <summary>
        /// Same ordering as HighlightsInDocumentOrder but over expressions only, using the
        /// highlight expression's absolute coordinates.
        /// </summary>
        public IEnumerable<MathExpressionContent> InDocumentOrder()
        {
            foreach (MathExpressionContent nxt in GetExpressionList().Where(nxt => nxt.HasHighlight()).OrderBy(nxt=>nxt.HighlightExpression.AbsY).ThenBy(nxt => nxt.HighlightExpression.AbsX))
            {
                yield return nxt;
            }
        }

        protected virtual void SetupHighlight()
        {
            highlight = new SymHighlightExpression(this);
        }

        internal virtual void PasteExpression(SymExpression expr, Point location, bool isNewUndoGroup)
        {
        }
        #region Rendering
        /// <summary>
        /// Applies the flag to each child rather than storing it here, since RenderingChanged is
        /// computed from the children.
        /// </summary>
        public override void SetRenderingChanged(bool changed)
        {
            foreach (ContentBase context in GetContentList())
            {
                context.SetRenderingChanged(changed);
            }
        }
        #endregion
        internal override void Disconnect()
        {
            DataProvider.RemoveCommandProcessor(this);
            base.Disconnect();
        }

        #region MathCommandSource Members

        /// <summary>
        /// Ignored after shutdown because the undo list and highlight have been cleared.
        /// </summary>
        public override void CommandComplete(IActionCommand command)
        {
            if (IsShutdown)
            {
                return;
            }

            // Only completed commands that carry an undo are recorded; the highlight list stored
            // with them is the one captured after the previous undoable command, and a new
            // snapshot is taken for the next push.
            if (command.Status == ActionCommandStatus.Completed && command.Undo != null)
            {
                undoList.Push(command, highlightList);
                highlightList = BuildHighlightList();
            }
            // The highlight sees the command before any edit-mode swap below, so the handler that
            // was active when the command ran receives it.
            highlight.CommandComplete(command);

            if (command is NotifyKeyboardFocus)
            {
                SetKeyboardFocus();
            }
            else if (command is EditModeChangeCommand editModeChange)
            {
                // Replaces the highlight object to match the new mode, then sets the cursor:
                // I-beam for Text mode, arrow for every other mode.
                SetEffectiveHighlight(editModeChange.EditMode);

                if (EditMode == EditType.Text)
                {
                    SetCursor(Cursors.IBeam);
                }
                else
                {
                    SetCursor(Cursors.Arrow);
                }
            }
            // The status bar colour is re-read after every completed command.
            ViewModel?.OnPropertyChanged("StatusBarBackground");
        }
        private List<IHighlightInfo> BuildHighlightList()
        {
            List<IHighlightInfo> list = new List<IHighlightInfo>();
            foreach (ContentBase nxt in GetHighlightedItems())
            {
                list.Add(new HighlightInfo(nxt));
            }
            return list;
        }

        /// <summary>
        /// Reacts to commands completed elsewhere; each command type is handled by at most one
        /// branch, and unlisted types are ignored.
        /// </summary>
        public override void ExternalCommandComplete(IActionCommand command)
        {
            if (command is EditReferencesCmd|| command is RemoveReference)
            {
                ClearHighlight();
                // After a reference edit, a container no longer owned by any active link is
                // closed; one that is still linked is only redrawn.
                MemberLink parent = DataProvider.Doc.ActiveLinkList.Owner(Container);
                if (parent == null)
                {
                    DataProvider.FormManager.CloseContainer(Container);
                }
                else
                {
                    RefreshWindow();
                }
            }

            else if (command is RefreshAllWindows)
            {
                RefreshWindow();
            }
            else if (command is UpdateDocumentSettingsCommand)
            {
                // Only modules whose notation is Automatic are refreshed when document settings
                // change.
                if (container != null && (container.Member as IAssignedNotation).NotationNameID == NamesNotation.Automatic)
                {
                    RefreshWindow();
                }
            }
            else if (command is FileSaveBase)
            {
                ViewModel.OnPropertyChanged("StatusText");
            }
            else if (command is ActionCommandChangeParent)
            {
                ViewModel.OnPropertyChanged("StatusText");
            }
            else if (command is MakeReplacementCommmand findReplaceCmd)
            {
                ExternalCmdCompleteFindReplace(findReplaceCmd);
            }
            else if (command is NotifyRedrawCommand redrawCmd)
            {
                RedrawChanged(redrawCmd.RedrawNameList);
            }
            else if (command is PasteClipboardCommand)
            {
                // A clipboard paste request is turned into a Ctrl+V gesture, but only in the
                // focused content, so the same paste path as the keyboard is used.
                if (UICommon.FocusedContent == this)
                {
                    ProcessKeyGesture processGesture = new ProcessKeyGesture(new SymKeyGesture(Key.V, ModifierKeys.Control));
                    KeyDown(processGesture);
                }
            }
            else if (command is NotifyBuildProgressCommand nxtProgress)
            {
                switch (nxtProgress.BuildStatus)
                {
                    // A rerun clears the initial-rendering flag and marks every child for
                    // rendering again.
                    case BuildProgress.ReRun:
                        HasInitialRendering = false;
                        foreach (ContentBase item in GetContentList())
                        {
                            item.SetRenderingChanged(true);
                        }
                        break;
                    case BuildProgress.Ended:
                        // Builds of type ReRun skip this; other finished builds refresh the type
                        // comparer and re-render right away when this content has focus, instead
                        // of waiting for the next focus change.
                        if (nxtProgress.BuildType != BuildType.ReRun)
                        {
                            UpdateTypeComparer();
                            if (UICommon.FocusedContent == this)
                            {
                                UpdateRendering(); // Needed would have to wait for next focus shift until the binding was completed.
                            }
                        }
                        break;
                    default:
                        break;
                }
            }
            else if (command is NotifyCommandPanelCommand nxtCommand)
            {
                // Command panel clicks go only to the focused content; group entries are not
                // executed.
                if (UICommon.FocusedContent == this)
                {
                    if (!nxtCommand.IsGroup)
                    {
                        highlight.ProcessSymCommandNameId(nxtCommand.CommandExpr.NameID, null);
                    }
                }
            }
        }
        #endregion

        #region Events methods
        /// <summary>
        /// Returns the first child containing the paint object that is also a PositionedContent;
        /// matching children of other types are passed over, and null means no match.
        /// </summary>
        public PositionedContent GetPositionedContent(PaintObj referenceObj)
        {
            foreach (ContentBase nxtShape in GetContentList())
            {
                if (nxtShape.Contains(referenceObj))
                {
                    if (nxtShape is PositionedContent nxtPlotPoint)
                    {
                        return nxtPlotPoint;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Searches only expression contents and returns the first one containing the paint object,
        /// or null.
        /// </summary>
        public MathExpressionContent GetExpressionContent(PaintObj referenceObj)
        {
            foreach (MathExpressionContent nxtShape in GetExpressionList())
            {
                if (nxtShape.Contains(referenceObj))
                {
                    return nxtShape;
                }
            }
            return null;
        }
        #endregion

        #region  Rendering
        /// <summary>
        /// Starts a new task only when none is running; a task with nothing to render is discarded
        /// so later checks see null. The flag is set true in every case, including when a task was
        /// already running.
        /// </summary>
        public void InitialRendering()
        {
            if (moduleRenderingTask == null || moduleRenderingTask.Status == SymTaskStatus.TaskComplete)
            {
                // The current synchronization context is captured so the task can post back to the
                // calling thread.
                moduleRenderingTask =
                    new ModuleRenderingTask(this, SynchronizationContext.Current, new Canceler());
                if (moduleRenderingTask.Count > 0)
                {
                    moduleRenderingTask.Start();
                }
                else
                {
                    moduleRenderingTask = null;
                }
            }
            HasInitialRendering = true;
        }

        /// <summary>
        /// Same steps as InitialRendering; also called from GotFocus and after builds end.
        /// </summary>
        public override void UpdateRendering()
        {
            if (moduleRenderingTask == null || moduleRenderingTask.Status == SymTaskStatus.TaskComplete)
            {
                moduleRenderingTask =
                    new ModuleRenderingTask(this, SynchronizationContext.Current, new Canceler());
                if (moduleRenderingTask.Count > 0)
                {
                    moduleRenderingTask.Start();
                }
                else
                {
                    moduleRenderingTask = null;
                }
            }
            HasInitialRendering = true;
        }

        internal override MathInfo GetRequiredType(ITypeComparer typeComparer)
        {
            return null; // Initial default return value
        }

        /// <summary>
        /// Regenerates display only for children flagged with RenderingChanged; unchanged children
        /// keep their current display.
        /// </summary>
        internal override void GenerateDisplay(bool normalPriority = true)
        {
            NamedTimer timer = SymTimer.Start("GenerateDisplay");
            foreach (ContentBase item in GetContentList())
            {
                if (item.RenderingChanged)
                {
                    item.GenerateDisplay();
                }
            }
            timer.Stop();
        }
        internal override void UpdateSize()
        {
            foreach (ContentBase item in GetContentList())
            {
                item.UpdateSize();
            }
        }
        public virtual void InvalidateMeasure()
        {
        }
        /// <summary>
        /// Flattens the rendering tasks of all children into one lazy sequence in content-list
        /// order.
        /// </summary>
        public override IEnumerable<GenerateRenderingTask> BuildRenderingTasks()
        {
            foreach (ContentBase item in GetContentList())
            {
                foreach (GenerateRenderingTask task in item.BuildRenderingTasks())
                {
                    yield return task;
                }
            }
        }
        #endregion
        /// <summary>
        /// Clears each expression's display tree and render key and flags it, forcing a full
        /// regeneration on the next render rather than reuse of cached output.
        /// </summary>
        protected void RefreshWindow()
        {
            foreach (MathExpressionContent exprController in GetExpressionList())
            {
                exprController.HighlightExpression.DisplayExpr.Clear();
                exprController.HighlightExpression.RenderKey = null;
                exprController.SetRenderingChanged(true);
            }
        }

        #region Remove Operations
        /// <summary>
        /// The active positioned object first adjusts its highlight to the new mode; an active
        /// expression handles the mode change itself, otherwise the base implementation does.
        /// </summary>
        internal override void UpdateEditMode(EditType newEditMode, bool newUndoGroup, bool hasUndo = true)
        {
            if (ActiveContent is PositionedContent nxt)
            {
                nxt.PositionedObject.AdjustHighlightToEditMode(newEditMode);
            }
            if (ActiveContent is MathExpressionContent expr)
            {
                expr.UpdateEditMode(newEditMode, newUndoGroup, hasUndo);
            }
            else
            {
                base.UpdateEditMode(newEditMode, newUndoGroup, hasUndo);
            }
        }
        /// <summary>
        /// Reports the exception to the data provider, then shows a blocking message box with the
        /// exception message.
        /// </summary>
        internal override void SetError(Exception ex)
        {
            DataProvider.SubmitException(ex);

            string msg1 = "There has been an internal error in the Sym application: ";
            string msg2 = "The error has been automatically sent to us. ";
            string msg3 = "We recommend that you close and reopen the application";
            MessageBox.Show(string.Format("{0}\r         {1}\r\r{2}\r{3}", msg1, ex.Message, msg2, msg3), "Internal error", MessageBoxButton.OK);
        }
        /// <summary>
        /// Wraps the current highlight in a handler for the new mode only when the type differs, so
        /// a repeated change to the same mode keeps the existing instance; unknown modes leave it
        /// unchanged.
        /// </summary>
        private void SetEffectiveHighlight(EditType newEditMode)
        {
            switch (newEditMode)
            {
                case EditType.Expression:
                    if (!(highlight is SymHighlightExpression))
                    {
                        highlight = new SymHighlightExpression(highlight);
                    }
                    break;
                case EditType.Name:
                    if (!(highlight is SymHighlightName))
                    {
                        highlight = new SymHighlightName(highlight);
                    }
                    break;
                case EditType.Text:
                    if (!(highlight is SymHighlightText))
                    {
                        highlight = new SymHighlightText(highlight);
                    }
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Flags only expressions whose ClearChangedKeys reports that one of the changed names was
        /// present.
        /// </summary>
        protected virtual void RedrawChanged(HashSet<int> changedNames)
        {
            foreach (MathExpressionContent exprContainer in GetExpressionList())
            {
                if (exprContainer.HighlightExpression.ClearChangedKeys(changedNames))
                {
                    exprContainer.SetRenderingChanged(true);
                }
            }
        }
        /// <summary>
        /// An open autocomplete consumes the Escape and reports true; otherwise false lets other
        /// handling continue.
        /// </summary>
        internal override bool EscapeNoneBefore()
        {
            if (AutoComplete != null && AutoComplete.IsOpen)
            {
                AutoComplete.Close();
                return true;
            }

            return false;
        }
        #endregion

        /// <summary>
        /// The command is updated by this content before being handed to the data provider.
        /// </summary>
        public override void ProcessCommand(IActionCommand command)
        {
            UpdateCommand(command);
            DataProvider.ProcessCommand(command);
        }

        internal override void ClearParentHighlight()
        {
            ClearHighlight();
        }

        /// <summary>
        /// Clears highlights on the highlighted children only, passing excluded items through to
        /// each.
        /// </summary>
        internal override void ClearHighlight(IEnumerable<ContentBase> excludedItems = null)
        {
            foreach (ContentBase item in GetHighlightedItems())
            {
                item.ClearHighlight(excludedItems);
            }
        }
        internal void HighlightRect(Point startPoint, Point endPoint)
        {
            highlight.HighlightRect(startPoint, endPoint);
        }
        #region Sym Interface
        /// <summary>
        /// Describes this module as a Local name built from the container member's name, with edit
        /// mode and autocomplete status attached; null without a container.
        /// </summary>
        public override MathInfo ToSym()
        {
            if (Container != null)
            {
                return new MathInfo(MathCommon.NameList.RegisterName(Container.Member.Name, "Local"), null, null, Predefined.TypeObject, TypeComparer)
                    .Add(ToSymEditMode())
                    .Add(ToSymAutocompleteStatus());
            }
            return null;
        }
        internal override IInputElement MouseElement() => View;

        #endregion

        internal virtual PositionedPaintObj NextExpression(PositionedPaintObj subExpr)
        {
            return null;
        }

        internal virtual PositionedPaintObj PreviousExpression(PositionedPaintObj subExpr)
        {
            return null;
        }

        public virtual IEnumerable<PositionedContent> InRect(Rect rect)
        {
            yield break;
        }

        public virtual void SetKeyboardFocus()
        {
            if (ViewModel is KeyViewModelBase viewModel)
            {
                UICommon.SetFocus(viewModel);
            }
        }

        private bool HasInstancesOf(SymExpression expr, IEnumerable<int> changedNameList)
        {
            if (expr.MathExpr != null && changedNameList.Contains(expr.MathExpr.NameID))
            {
                return true;
            }
            if (changedNameList.Contains(expr.DisplayExpr.NameID))
            {
                return true;
            }
            foreach (ParamDispObj nxtParam in expr.DisplayExpr.Parameters)
            {
                if (HasInstancesOf(nxtParam.MExpr, changedNameList))
                {
                    return true;
                }
            }
            return false;
        }

        #region Exporting


        internal virtual IEnumerable<MathOnlyObj> GetExportList()
        {
            yield break;
        }
        #endregion

        /// <summary>
        /// Builds Equal(Autocomplete, Open) when the popup is open and Equal(Autocomplete, Closed)
        /// otherwise, as a boolean expression.
        /// </summary>
        protected MathInfo ToSymAutocompleteStatus()
        {
            MathInfo uiTest = new MathInfo(MathCommon.NameList.RegisterName("Autocomplete", "UITest"), null, null, Predefined.TypeObject, TypeComparer);
            string openStatus = "Closed";
            if (AutoComplete.IsOpen)
            {
                openStatus = "Open";
            }
            MathInfo openNameID = new MathInfo(MathCommon.NameList.RegisterName(openStatus, "UITest"), null, null, Predefined.TypeObject, TypeComparer);
            return new MathInfo(NamesLogic.Equal, MathCommon.GetParameters(uiTest, openNameID, null, null, null), null, Predefined.TypeBool, TypeComparer);
        }

        internal virtual IEnumerable<PositionedContent> DocumentOrderedExpressions()
        {
            return GetExpressionList();
        }
        protected virtual void ExternalCmdCompleteFindReplace(MakeReplacementCommmand findReplaceCmd)
        {
        }

        /// <summary>
        /// One AutoNumber is shared across all contents in document order so numbering continues
        /// from one region to the next.
        /// </summary>
        internal override void UpdateModuleDisplay()
        {
            AutoNumber autoNumbering = new AutoNumber();
            foreach (PositionedContent nxtContent in DocumentOrderedExpressions())
            {
                // Only formatted regions holding exactly one item take part; a region whose
                // numbering changed is flagged for rendering and resizing.
                if (nxtContent is ExpressionContainerContent containerContent && containerContent.ExprContainer.ContainerExpr.NameID == NamesRegions.FormattedRegion && containerContent.ExprContainer.Count == 1)
                {
                    if (containerContent.ExprContainer.Formatting.UpdateNumbering(autoNumbering))
                    {
                        containerContent.SetRenderingChanged(true);
                        containerContent.ExprContainer.SizeChanged = true;
                    }
                }
            }
        }

        /// <summary>
        /// With nothing active, paste needs MathOnlyObject or XML data on the clipboard; a fully
        /// highlighted expression can always paste; other active contents decide for themselves.
        /// Read-only content, or this content being active, gives false.
        /// </summary>
        internal override bool CanPaste()
        {
            if (Editable)
            {
                if (ActiveContent == null)
                {
                    if (SymClipboard.ContainsData(SymClipboardFormat.MathOnlyObject))
                    {
                        return true;
                    }
                    if (SymClipboard.ContainsData(SymClipboardFormat.XML))
                    {
                        return true;
                    }
                }
                else if (ActiveContent is MathExpressionContent exprContent && exprContent.HighlightExpression == exprContent.SubExpr)
                {
                    return true;
                }
                else if (ActiveContent != null && ActiveContent != this)
                {
                    return ActiveContent.CanPaste();
                }
            }
            return false;
        }

        /// <summary>
        /// Backspace is passed to the parent of the active content, not to the active content, and
        /// only when that parent is neither null nor this content.
        /// </summary>
        internal override bool Backspace()
        {
            if (ActiveContent != null && ActiveContent != this)
            {
                ContentBase removeParent = ActiveContent.ParentContent;
                if (removeParent != null && removeParent != this)
                {
                    if (removeParent.Backspace())
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// The active content is removed through its parent, and only when ShouldRemove allows it.
        /// </summary>
        internal override bool Delete()
        {
            if (ActiveContent != null && ActiveContent != this && ShouldRemove(ActiveContent))
            {
                if (ActiveContent.ParentContent.Remove(ActiveContent))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Refuses null content, top-level content, content in Name mode and expressions where only
        /// part of the expression is highlighted.
        /// </summary>
        private bool ShouldRemove(ContentBase content)
        {
            if (content == null)
            {
                return false;
            }
            if (content.ParentContent == null)
            {
                return false;
            }
            if (content.EditMode == EditType.Name)
            {
                return false;
            }
            if (content is MathExpressionContent exprContent)
            {
                if (exprContent.HighlightExpression != exprContent.SubExpr)
                {
                    return false;
                }
            }


            return true;
        }

        /// <summary>
        /// Unions display rectangles of highlighted positioned items; zero width marks the
        /// rectangle as not yet set, so the first item replaces it and later ones are merged. No
        /// such items gives an empty Rect.
        /// </summary>
        internal override Rect GetDispRect()
        {
            Rect dispRect = new Rect();
            foreach (ContentBase item in GetHighlightedItems())
            {
                if (item is PositionedContent paintItem)
                {
                    if (dispRect.Width == 0)
                    {
                        dispRect = paintItem.PositionedObject.GetDispRect();
                    }
                    else
                    {
                        dispRect.Union(paintItem.PositionedObject.GetDispRect());
                    }
                }
            }
            return dispRect;
        }

        /// <summary>
        /// Adds clipboard, delete, autocomplete, link, namespace, definition and find/replace
        /// bindings to those set up by the base.
        /// </summary>
        internal override CommandBindingCollection SetupCommands()
        {
            CommandBindingCollection commands = base.SetupCommands();
            commands.Add(new CommandBinding(CommandList.CopyCommand, ExecuteCopy, CanExecuteCopy));
            commands.Add(new CommandBinding(CommandList.CutCommand, ExecuteCut, CanExecuteCut));
            commands.Add(new CommandBinding(CommandList.PasteCommand, ExecutePaste, CanExecutePaste));
            commands.Add(new CommandBinding(CommandList.DeleteCommand, ExecuteDelete, CanExecuteDelete));
            commands.Add(new CommandBinding(CommandList.AutocompleteUpdate, ExecuteShowAutocomplete, CanExecuteShowAutocomplete));
            commands.Add(new CommandBinding(CommandList.OpenLink, ExecuteOpenLink, CanExecuteOpenLink));
            commands.Add(new CommandBinding(CommandList.SetNamespace, ExecuteSetNamespace, CanExecuteSetNamespace));
            commands.Add(new CommandBinding(CommandList.GoToDefinition, ExecuteGoToDefinition, CanExecuteGoToDefinition));
            commands.Add(new CommandBinding(CommandList.FindExpression, ExecuteFindExpression, CanExecuteFindExpression));
            commands.Add(new CommandBinding(CommandList.ReplaceExpression, ExecuteReplaceExpression, CanExecuteReplaceExpression));
            return commands;
        }

        internal override void CanExecuteUndo(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = Editable && undoList.CanUndo;
            e.Handled = true;
        }

        /// <summary>
        /// The undo-redo flag is set for the whole replay and reset in finally, so a failing
        /// command does not leave it on; the highlight is cleared before the undo commands are
        /// replayed.
        /// </summary>
        internal override void ExecuteUndo(object sender, ExecutedRoutedEventArgs e)
        {
            undoList.SetUndoRedoActive(true);
            try
            {
                ClearHighlight();
                foreach (IActionCommand nxtCommand in undoList.Undo().GetUndoCommands())
                {
                    ProcessCommand(nxtCommand);
                }
                ProcessCommand(new NotifyHighlightChange(true));
            }
            finally
            {
                undoList.SetUndoRedoActive(false);
            }
            e.Handled = true;
        }

        internal override void CanExecuteRedo(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = Editable && undoList.CanRedo;
            e.Handled = true;
        }

        internal override void ExecuteRedo(object sender, ExecutedRoutedEventArgs e)
        {
            undoList.SetUndoRedoActive(true);
            try
            {
                // Unlike undo, redo keeps the current highlight while the redo commands are
                // replayed.
                foreach (IActionCommand nxtCommand in undoList.Redo().GetRedoCommands())
                {
                    ProcessCommand(nxtCommand);
                }
                ProcessCommand(new NotifyHighlightChange(true));
            }
            finally
            {
                undoList.SetUndoRedoActive(false);
            }
            e.Handled = true;
        }

        internal override void ExecuteFindExpression(object sender, ExecutedRoutedEventArgs e)
        {
            // The search starts from the expression the highlight supplies.
            FindCommand findExprCmd = new FindCommand(highlight.GetFindExpression());
            ProcessCommand(findExprCmd);
            e.Handled = true;
        }

        internal override void ExecuteReplaceExpression(object sender, ExecutedRoutedEventArgs e)
        {
            ReplaceCommand replaceExprCmd = new ReplaceCommand(highlight.GetFindExpression());
            ProcessCommand(replaceExprCmd);
            e.Handled = true;
        }

        void CanExecuteCopy(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CanCopy();
            e.Handled = true;
        }

        /// <summary>
        /// Copy is executed as a Ctrl+C gesture through the highlight so menu and keyboard share
        /// one path.
        /// </summary>
        void ExecuteCopy(object sender, ExecutedRoutedEventArgs e)
        {
            NamedTimer timer = SymTimer.Start("ExecuteCopy");
            ProcessKeyGesture processGesture = new ProcessKeyGesture(new SymKeyGesture(Key.C, ModifierKeys.Control));
            KeyDown(processGesture);
            e.Handled = true;
            timer.Stop();
        }

        void CanExecuteCut(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CanCut();
            e.Handled = true;
        }

        void ExecuteCut(object sender, ExecutedRoutedEventArgs e)
        {
            ProcessKeyGesture processGesture = new ProcessKeyGesture(new SymKeyGesture(Key.X, ModifierKeys.Control));
            KeyDown(processGesture);
            e.Handled = true;
        }
        void CanExecutePaste(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CanPaste();
            e.Handled = true;
        }

        /// <summary>
        /// When editable, a Ctrl+V gesture goes through KeyDown; otherwise a not-editable message
        /// is shown. The event ends up marked handled either way.
        /// </summary>
        void ExecutePaste(object sender, ExecutedRoutedEventArgs e)
        {
            if (Editable)
            {
                ProcessKeyGesture processGesture = new ProcessKeyGesture(new SymKeyGesture(Key.V, ModifierKeys.Control));
                KeyDown(processGesture);
                e.Handled = processGesture.Handled;
            }
            else
            {
                NotEditableMessage();
            }
            e.Handled = true;
        }

        void CanExecuteDelete(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CanDelete();
            e.Handled = true;
        }

        /// <summary>
        /// Only RoutedUICommand instances are mapped to a gesture; the event is marked handled in
        /// all cases.
        /// </summary>
        void ExecuteDelete(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Command is RoutedUICommand gestureCommand)
            {
                if (Editable)
                {
                    ProcessKeyGesture processGesture = ProcessKeyGesture.GetGesture(gestureCommand);
                    KeyDown(processGesture);
                }
                else
                {
                    NotEditableMessage();
                }
            }
            e.Handled = true;
        }

        /// <summary>
        /// Enabled only when the active expression's current subexpression is a bare name.
        /// </summary>
        private void CanExecuteShowAutocomplete(object sender, CanExecuteRoutedEventArgs e)
        {
            MathExpressionContent exprContent = ActiveContent as MathExpressionContent;
            if (exprContent != null && exprContent.SubExpr != null)
            {
                e.CanExecute = MathOnlyObj.IsNameOnly(exprContent.SubExpr.MathExpr, TypeComparer);
            }
            else
            {
                e.CanExecute = false;
            }
            e.Handled = true;
        }

        /// <summary>
        /// Toggles the popup: when closed, switches the active expression to Name mode if needed
        /// and requests a user-triggered autocomplete; when open, closes it.
        /// </summary>
        private void ExecuteShowAutocomplete(object sender, ExecutedRoutedEventArgs e)
        {
            if (!AutoComplete.IsOpen)
            {
                if (ActiveContent is MathExpressionContent exprContent)
                {
                    if (EditMode != EditType.Name)
                    {
                        exprContent.UpdateEditMode(EditType.Name, false);
                    }
                    ShowAutocomplete show = new ShowAutocomplete(AutocompleteMode.User);
                    ProcessCommand(show);
                }
            }
            else if (AutoComplete.IsOpen)
            {
                AutoComplete.Close();
            }
            e.Handled = true;
        }

        /// <summary>
        /// Enabled when the current subexpression or its direct parent is a Hyperlink.
        /// </summary>
        private void CanExecuteOpenLink(object sender, CanExecuteRoutedEventArgs e)
        {
            MathExpressionContent exprContent = ActiveContent as MathExpressionContent;
            if (exprContent != null && exprContent.SubExpr != null)
            {
                SymExpression testExpr = exprContent.SubExpr;
                if (testExpr.MathExpr.NameID == NamesCore.Hyperlink)
                {
                    e.CanExecute = true;
                }
                else
                {
                    testExpr = exprContent.HighlightExpression.Parent(exprContent.SubExpr);
                    if (testExpr != null && testExpr.MathExpr.NameID == NamesCore.Hyperlink)
                    {
                        e.CanExecute = true;
                    }
                    else
                    {
                        e.CanExecute = false;
                    }
                }
            }
            else
            {
                e.CanExecute = false;
            }
            e.Handled = true;
        }

        private void ExecuteOpenLink(object sender, ExecutedRoutedEventArgs e)
        {
            MathExpressionContent exprContent = ActiveContent as MathExpressionContent;
            if (exprContent != null && exprContent.SubExpr != null)
            {
                SymExpression testExpr = exprContent.SubExpr;
                // An empty text from the subexpression falls back to its parent, matching the two
                // cases CanExecuteOpenLink accepts.
                string linkString = GetLinkText(testExpr);
                if (linkString.Length == 0)
                {
                    testExpr = exprContent.HighlightExpression.Parent(exprContent.SubExpr);
                    linkString = testExpr != null ? GetLinkText(testExpr) : string.Empty;
                }
                if (linkString.Length > 0 && Uri.TryCreate(linkString, UriKind.Absolute, out Uri linkUri) && IsWebLink(linkUri))
                {
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(linkUri.AbsoluteUri) { UseShellExecute = true });
                }
            }
        }

        private static bool IsWebLink(Uri linkUri)
        {
            return linkUri.Scheme == Uri.UriSchemeHttp
                || linkUri.Scheme == Uri.UriSchemeHttps
                || linkUri.Scheme == Uri.UriSchemeMailto;
        }

        /// <summary>
        /// Returns Parameter(2) as text only for a Hyperlink with exactly two parameters; anything
        /// else gives an empty string.
        /// </summary>
        private string GetLinkText(SymExpression testExpr)
        {
            if (testExpr.MathExpr.NameID == NamesCore.Hyperlink)
            {
                if (testExpr.MathExpr.ParameterCount == 2)
                {
                    return testExpr.MathExpr.Parameter(2).ToString();
                }
            }
            return string.Empty;
        }

        private void CanExecuteSetNamespace(object sender, CanExecuteRoutedEventArgs e)
        {
            // Requires an active content and exactly one highlighted item.
            if (highlight.ActiveContent != null && GetHighlightedItems().Count() == 1)
            {
                e.CanExecute = highlight.ActiveContent.CanSetNamespace();
            }
            e.Handled = true;
        }

        private void ExecuteSetNamespace(object sender, ExecutedRoutedEventArgs e)
        {
            if (Editable)
            {
                ActiveContent?.SetNamespace();
            }
            else
            {
                NotEditableMessage();
            }
            e.Handled = true;
        }

        private void CanExecuteGoToDefinition(object sender, CanExecuteRoutedEventArgs e)
        {
            // With no active content the base implementation decides.
            e.CanExecute = ActiveContent != null ? ActiveContent.CanGoToDefinition() : base.CanGoToDefinition();
            e.Handled = true;
        }
        private void ExecuteGoToDefinition(object sender, ExecutedRoutedEventArgs e)
        {
            ActiveContent?.GoToDefinition();
            e.Handled = true;
        }

        #region Mouse/Keyboard Processing
        /// <summary>
        /// Key and text input are forwarded unchanged to the current highlight object, which
        /// depends on the edit mode.
        /// </summary>
        internal override void PreviewKeyDown(ProcessKeyGesture processGesture)
        {
            highlight.PreviewKeyDown(processGesture);
        }
        internal virtual void KeyDown(ProcessKeyGesture processGesture)
        {
            highlight.KeyDown(processGesture);
        }
        internal virtual bool TextInput(ProcessCharGesture processGesture)
        {
            highlight.TextInput(processGesture);
            return processGesture.Handled;
        }
        internal override void ProcessMouseClick(ContentClickInfo info)
        {
            highlight.ProcessMouseClick(info);
            // Mouse-down moves keyboard focus to this view, except for clicks on the autocomplete
            // content.
            if (info.Direction == ClickDirection.Down && !(info.ClickedContent is AutocompleteContent))
            {
                SetKeyboardFocus();
            }
        }

        /// <summary>
        /// A left click leaves Name mode first, then toggles the highlight of the clicked
        /// subexpression or container.
        /// </summary>
        internal override void MouseLeftUpControl(ContentClickInfo info)
        {
            if (info.ClickedContent is PositionedContent positionedContent)
            {
                positionedContent.PositionedObject.ClearParentHighlight();
                if (info.ClickedContent is MathExpressionContent exprContent)
                {
                    if (EditMode == EditType.Name)
                    {
                        ActiveContent.SetRenderingChanged(true);
                        UpdateEditMode(EditType.Expression, true);
                    }
                    SymExpression subExpr = exprContent.HighlightExpression.GetSubExprAtExpressionMode(info.ScrolledPosition);
                    if (subExpr != null)
                    {
                        // Clicking an already highlighted subexpression clears it; otherwise
                        // ancestor highlights are cleared, the subexpression is added and a caret
                        // position is set from the click point.
                        if (subExpr.MathExpr.HasHighlightProperty())
                        {
                            exprContent.ClearHighlightSubExpr(subExpr);
                            exprContent.SetRenderingChanged(true);
                        }
                        else
                        {
                            ClearParentHighlights(subExpr.MathExpr, exprContent);
                            exprContent.AddHighlightSubExpr(subExpr);
                            int caretPosition = subExpr.GetCaretPosition(info.ScrolledPosition);
                            subExpr.MathExpr.SetHighlightProperty(caretPosition);
                        }
                    }

                    // Notifies listeners of the highlight change without recomputing subexpression
                    // or active content.
                    ProcessCommand(new NotifyHighlightChange(false) { UpdateProperties = true, UpdateCaretXPos = true, UpdateSubExpr = false, UpdateActiveContent = false });
                    info.Handled = true;
                }
                else if (info.ClickedContent is ExpressionContainerContent containerContent)
                {

                    if (EditMode == EditType.Name)
                    {
                        ActiveContent.SetRenderingChanged(true);
                        UpdateEditMode(EditType.Expression, true);
                    }

                    // Containers toggle: a highlighted one is cleared, otherwise highlighted.
                    if (containerContent.HasHighlight())
                    {
                        containerContent.ClearHighlight();
                    }
                    else
                    {
                        containerContent.SetHighlight();
                    }

                    ProcessCommand(new NotifyHighlightChange(false) { UpdateProperties = true });
                    info.Handled = true;
                }
            }
        }

        /// <summary>
        /// Walks from the clicked expression up through every ancestor until Parent returns null,
        /// clearing each highlighted one so no highlighted ancestor remains around the new
        /// selection.
        /// </summary>
        protected void ClearParentHighlights(MathOnlyObj clickedExpr, MathExpressionContent exprContent)
        {
            MathOnlyObj parentExpr = exprContent.HighlightExpression.MathExpr.Parent(clickedExpr);
            while (parentExpr != null)
            {
                if (parentExpr.HasHighlightProperty())
                {
                    parentExpr.ClearHighlight();
                }
                parentExpr = exprContent.HighlightExpression.MathExpr.Parent(parentExpr);
            }
        }
        #endregion
        internal virtual PositionedPaintObj GetContentAt(Point startPoint)
        {
            return null;
        }
    }
}
