/*
 * Base for WPF content that lets the user edit an expression document: it passes keys, text, mouse
 * clicks and menu commands to a highlight object that stands for the current edit mode, and sends
 * document changes through the data provider. Many menu commands are turned into synthesized key
 * gestures, so menu and keyboard input take the same KeyDown path into the highlight. Commands go
 * out through ProcessCommand and come back through CommandComplete or ExternalCommandComplete.
 * There they fill the undo list, swap the highlight when the edit mode changes, or mark child
 * contents for re-rendering. The constructor registers this object as a command processor and
 * Disconnect unregisters it. Close defers Shutdown while a module rendering task is still running.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Pelvetro.DataController;
using Pelvetro.Engine;
using Pelvetro.VisualDisplay;

namespace Pelvetro.WPF
{
    /// <summary>
    /// Drag behaviour exposed through EditableContentBase.DragMode. The base NextDragMode does
    /// nothing, so the value stays Basic unless a derived class assigns the protected dragMode
    /// field.
    /// </summary>
    public enum DragMode
        {
            Basic,
            Rearrange,
            Delete,
            Copy,
            Connect
        }

    /// <summary>
    /// An object that can allow the user to edit Sym Content
    /// </summary>
    public abstract class EditableContentBase : ContainerContentBase
    {
        #region Attributes
        /// <summary>
        /// Type settings from the previous UpdateDefinedTypes call. It starts as
        /// Predefined.CoreNone so that the first call has something to compare with; names from
        /// both the old and the new settings count as changed.
        /// </summary>
        private MathInfo lastDefinedTypes;
        /// <summary>
        /// Current module rendering job. Null means none is kept. Non-null and not Completed means
        /// a render is still running, which makes Close defer shutdown and makes UpdateRendering
        /// leave the task alone.
        /// </summary>
        private ModuleRenderingTask moduleRenderingTask;
        /// <summary>
        /// Snapshot of the highlighted items taken after the last successful undoable command.
        /// CommandComplete hands it to undoList.Push with the next undoable command, pairing that
        /// command with the highlights that stood before it. It is null until the first such
        /// command.
        /// </summary>
        private List<IHighlightInfo> highlightList;
        protected UndoList undoList;
        /// <summary>
        /// Handler for the current edit mode, of type expression, name or text. Input, find
        /// expressions and several queries are delegated to it. SetEffectiveHighlight replaces it
        /// and Shutdown sets it to null.
        /// </summary>
        protected SymHighlightBase highlight;
        private double scrollHor;
        private double scrollVer;

        /// <summary>
        /// Set true by UpdateRendering and reset to false when a build starts, so it tracks whether
        /// rendering has been requested since the last build began.
        /// </summary>
        public bool HasInitialRendering { get; private set; } = false;

        public override IDataProvider DataProvider { get; }

        /// <summary>
        /// Generator of the data provider passed to the constructor, read on every access.
        /// </summary>
        public override MathObjectGenerator Generator
        {
            get
            {
                return DataProvider.Generator;
            }
        }

        public override EditType EditMode
        {
            get
            {
                // Falls back to Expression when there is no highlight, which is the state after
                // Shutdown.
                if (highlight == null)
                    return EditType.Expression;
                return highlight.EditMode;
            }     
        }

        public DragMode DragMode
        {
            get
            {
                return dragMode;
            }
        }

        public override ContentBase ActiveContent
        {
            get
            {
                // Null when there is no highlight or the highlight has no active content.
                return highlight?.ActiveContent;
            }
        }

        public override Point LastClick
        {
            get
            {
                // Returns the origin (0,0) when there is no highlight.
                if (highlight == null)
                    return new Point();
                return highlight.LastClick;
            }
        }

        /// <summary>
        /// Created in the constructor with an AutocompleteContent bound to this object, and set to
        /// null by Shutdown.
        /// </summary>
        public AutocompleteViewModel AutoComplete {get; protected set;}

        public double ScrollOffsetHorizontal
        {
            get
            {
                return this.scrollHor;
            }
            set
            {
                this.scrollHor = value;
                // Each assignment notifies the autocomplete popup, even when the value did not
                // change, so an open popup can move with the scrolled content.
                ScrollOffsetChanged();
            }
        }

        public double ScrollOffsetVertical
        {
            get
            {
                return this.scrollVer;
            }
            set
            {
                this.scrollVer = value;
                ScrollOffsetChanged();
            }
        }

        public override bool RenderingChanged
        {
            get
            {
                // True as soon as any child content reports a rendering change. FirstOrDefault
                // stops at the first match, and an empty content list yields false.
                return GetContentList().FirstOrDefault(item => item.RenderingChanged) != null;
            }
        }

        public override bool PositionChanged
        {
            get
            {
                // Same any-child test as RenderingChanged, applied to position changes.
                return GetContentList().FirstOrDefault(item => item.PositionChanged) != null;
            }
        }

        /// <summary>
        /// Changed only through SetCursor, which also raises the property notification that the
        /// view binds to.
        /// </summary>
        public Cursor Cursor { get; private set; } = Cursors.Arrow;

        #endregion  // End of Attributes

        #region Constructor
        /// <summary>
        /// Backing field for DragMode. Derived classes change it, for example from NextDragMode.
        /// </summary>
        protected DragMode dragMode = DragMode.Basic;

        /// <summary>
        /// Creates the editable content object
        /// </summary>
        /// <param name="container">The container for this content</param>
        /// <param name="dataProvider">The IDataProvider for this editable content object.</param>
        public EditableContentBase(MemberContainer container, IDataProvider dataProvider, ContentBase parentContent) : base(container, parentContent)
        {
            // Order matters here: AutoComplete and the undo list must exist before registration,
            // because registered processors receive CommandComplete and ExternalCommandComplete
            // calls that use them.
            DataProvider = dataProvider;
            AutoComplete = new AutocompleteViewModel(new AutocompleteContent(this));
            undoList = new UndoList();
            // Baseline for the first UpdateDefinedTypes comparison.
            lastDefinedTypes = Predefined.CoreNone;
            // Registers this object so the data provider reports completed commands back to it.
            // Disconnect removes the registration.
            dataProvider.AddCommandProcessor(this);
            // Virtual call made last. A derived override runs before the derived constructor body,
            // so it must not rely on fields that this body has not set yet.
            SetupHighlight();
        }

        /// <summary>
        /// Hook run after every scroll offset assignment. It raises PlacementRect and
        /// PlacementTarget only while the popup is open, so a closed popup is not re-measured.
        /// </summary>
        protected virtual void ScrollOffsetChanged()
        {
            if (AutoComplete.IsOpen)
            {
                AutoComplete.OnPropertyChanged("PlacementRect");
                AutoComplete.OnPropertyChanged("PlacementTarget");
            }
        }

        #endregion  // End of Constructor

        #region Highlight mode changes

        /// <summary>
        /// Cycles the drag mode in derived classes. The base class has a single Basic mode and does
        /// nothing.
        /// </summary>
        public virtual void NextDragMode() { }

        #endregion  // End of Highlight mode changes

        /// <summary>
        /// Base content answers itself as the active content; derived classes may narrow this.
        /// </summary>
        internal virtual ContentBase GetActiveContent()
        {
            return this;
        }

        /// <summary>
        /// Stores the cursor and raises the Cursor notification on the view model, which must exist
        /// at that point.
        /// </summary>
        public void SetCursor(Cursor whichCursor)
        {
            Cursor = whichCursor;
            ViewModel.OnPropertyChanged("Cursor");
        }

        /// <summary>
        /// A rendering task that has not completed is told to shut this content down when it
        /// finishes, so the fields cleared by Shutdown stay usable until the render ends. With no
        /// task, or a completed one, shutdown happens at once.
        /// </summary>
        public override void Close()
        {
            if (moduleRenderingTask != null && moduleRenderingTask.Status != SymTaskStatus.Completed)
            {
                moduleRenderingTask.ShutDownOnComplete();
            }
            else
            {
                Shutdown();
            }
        }

        /// <summary>
        /// Sets highlight, AutoComplete and undoList to null. After this EditMode reports
        /// Expression, LastClick reports the origin, and CommandComplete does nothing because of
        /// its IsShutdown check.
        /// </summary>
        public override void Shutdown()
        {
            highlight = null;
            AutoComplete = null;
            undoList = null;
            base.Shutdown();
        }

        #region Methods that operate on Transaction

        internal override void GotFocus(object sender, RoutedEventArgs e)
        {
            // Starts rendering and sends a NotifyRenderCommand only while moduleRenderingTask is
            // null. Any kept task, finished or not, skips this step.
            if (moduleRenderingTask == null)
            {
                UpdateRendering();
                ProcessCommand(new NotifyRenderCommand());
            }
            base.GotFocus(sender, e);
        }

        internal override void LostFocus(object sender, RoutedEventArgs e)
        {
            base.LostFocus(sender, e);
        }

        internal override void GotKeyboardFocus(object sender, RoutedEventArgs e)
        {
            // The caret is shown only in text edit mode; other modes leave it as it is.
            if (highlight is SymHighlightText)
            {
                Caret.Enabled = true;
            }
            base.GotKeyboardFocus(sender, e);
        }

        internal override void LostKeyboardFocus(object sender, RoutedEventArgs e)
        {
            // Turns the caret off when focus leaves in text mode, mirroring GotKeyboardFocus.
            if (highlight is SymHighlightText)
            {
                Caret.Enabled = false;
            }
            base.LostKeyboardFocus(sender, e);
        }  
        
        #endregion // End of Methods that operate on Transaction

        /// <summary>
        /// Renders in two timed passes: first every ExpressionContainerContent, then all other
        /// children. InvalidateMeasure is queued at ContextIdle priority, so layout is requested
        /// after pending dispatcher work. When Application.Current is null, for example outside a
        /// running WPF application, the call is skipped.
        /// </summary>
        internal override void RenderVisuals(RenderType whichRender)
        {
            NamedTimer timer = SymTimer.Start("Render containers");
            foreach (ContentBase item in GetContentList().Where(item => item is ExpressionContainerContent))
            {
                item.RenderVisuals(whichRender);
            }
            timer.Stop();
            timer = SymTimer.Start("Render expressions");
            foreach (ContentBase item in GetContentList().Where(item => !(item is ExpressionContainerContent)))
            {
                item.RenderVisuals(whichRender);
            }
            timer.Stop();
            Application.Current?.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new Action(() => { InvalidateMeasure(); }));
        }

        internal virtual void UpdatePositions()
        {
        }

        /// <summary>
        /// Builds the module settings list in a fixed order: notation, edit mode, parent type,
        /// reference list id, then numbering group entries, then exporter and importer only when
        /// they are not "Default".
        /// </summary>
        public override MathOnlyObj BuildModuleSettings()
        {
            MathOnlyObj settings = new MathOnlyObj(NamesCode.List)
            {
                BuildNotationSetting(),
                BuildEditModeSetting(),
                BuildParentTypeSetting(),
                BuildReferenceIDSetting()
            };

            AddNumberingGroupSettings(settings);

            MathOnlyObj exporter = BuildExporterSetting();
            if (exporter != null)
            {
                settings.Add(exporter);
            }

            MathOnlyObj importer = BuildImporterSetting();
            if (importer != null)
            {
                settings.Add(importer);
            }

            return settings;
        }

        /// <summary>
        /// Wraps the document reference list ID as text in a ReferenceListIDSetting. Unlike the
        /// exporter and importer builders, this reads DataProvider.Doc without a null test.
        /// </summary>
        private MathOnlyObj BuildReferenceIDSetting()
        {
            string referenceID = DataProvider.Doc.DocumentReferenceList.ID.ToString();
            MathOnlyObj referenceIDParam = MathCommon.NewText(referenceID);
            MathOnlyObj referenceSetting = new MathOnlyObj(NamesSettings.ReferenceListIDSetting)
            {
                referenceIDParam
            };
            return referenceSetting;
        }

        /// <summary>
        /// Adds all numbering group settings to the specified {settings} object.
        /// </summary>
        /// <param name="settings"></param>
        private void AddNumberingGroupSettings(MathOnlyObj settings)
        {
            // Collects numbering groups from every child content. The groups setting is added only
            // when at least one group was found, while the first-unused-group entry is added every
            // time, even with zero groups.
            NumberingGroupSetting nGroupSettings = new NumberingGroupSetting();

            foreach (ContentBase pItem in GetContentList())
            {
                foreach(MathOnlyObj groupExpr in pItem.GetNumberingGroups())
                {
                    nGroupSettings.Add(groupExpr);
                }
            }

            if(nGroupSettings.Count > 0)
                settings.Add(nGroupSettings.BuildNumberingGroupsSetting());

            settings.Add(nGroupSettings.BuildFirstUnusedGroup());
        }

        /// <summary>
        /// Returns null when the copy exporter is "Default" or there is no document. For example, a
        /// CopyExporter of "Default" gives null and BuildModuleSettings adds nothing; any other
        /// name becomes an ExporterSetting with that name as text.
        /// </summary>
        private MathOnlyObj BuildExporterSetting()
        {
            var exporter = "Default";

            if (DataProvider.Doc != null)
                exporter = DataProvider.Doc.Settings.CopyExporter;

            if (exporter != "Default")
            {
                MathOnlyObj exporterParam = MathCommon.NewText(exporter);
                MathOnlyObj exporterSetting = new MathOnlyObj(NamesSettings.ExporterSetting)
                {
                    exporterParam
                };
                return exporterSetting;
            }
            else
                return null;

        }

        /// <summary>
        /// Same rule as BuildExporterSetting, applied to the paste importer: "Default" or no
        /// document yields null, and anything else becomes an ImporterSetting holding the name as
        /// text.
        /// </summary>
        private MathOnlyObj BuildImporterSetting()
        {
            var importer = "Default";

            if (DataProvider.Doc != null)
                importer = DataProvider.Doc.Settings.PasteImporter;

            if (importer != "Default")
            {
                MathOnlyObj importerParam = MathCommon.NewText(importer);
                MathOnlyObj importerSetting = new MathOnlyObj(NamesSettings.ImporterSetting)
                {
                    importerParam
                };
                return importerSetting;
            }
            else
                return null;

        }

        /// <summary>
        /// Stores the current NotationID as a numeric parameter of NotationSetting.
        /// </summary>
        private MathOnlyObj BuildNotationSetting()
        {
            int notationID = NotationID;

            MathOnlyObj notationSetting = new MathOnlyObj(NamesSettings.NotationSetting)
            {
                new MathOnlyObj(notationID)
            };
            return notationSetting;
        }

        /// <summary>
        /// Maps Name to NameMode and Text to TextMode. Expression and any other EditType value map
        /// to ExpressionMode.
        /// </summary>
        private MathOnlyObj BuildEditModeSetting()
        {
            MathOnlyObj editSetting = new MathOnlyObj(NamesSettings.EditModeSetting);
            switch (EditMode)
            {
                case EditType.Name:
                    editSetting.Add(new MathOnlyObj(NamesSettings.NameMode));
                    break;
                case EditType.Text:
                    editSetting.Add(new MathOnlyObj(NamesSettings.TextMode));
                    break;
                default:
                    editSetting.Add(new MathOnlyObj(NamesSettings.ExpressionMode));
                    break;
            }
            return editSetting;
        }

        /// <summary>
        /// The type tests run in order and the first match wins. A content that is none of the
        /// three types gets a ParentContentSetting with no parameter. Derived classes may override
        /// this.
        /// </summary>
        protected virtual MathOnlyObj BuildParentTypeSetting()
        {
            MathOnlyObj parentSetting = new MathOnlyObj(NamesSettings.ParentContentSetting);

            if (this is UnitTestContent)
            {
                parentSetting.Add(new MathOnlyObj(NamesSettings.UnitTestModule));
            }
            else if (this is ObjectModuleContent)
            {
                parentSetting.Add(new MathOnlyObj(NamesSettings.ObjectModule));
            }
            else if (this is DocumentModuleContent)
            {
                parentSetting.Add(new MathOnlyObj(NamesSettings.DocumentModule));
            }

            return parentSetting;
        }

        /// <summary>
        /// Telles the container that the types have been updated.
        /// </summary>
        /// <param name="definedTypes"></param>
        public override void UpdateDefinedTypes(MathInfo definedTypes)
        {
            // Compares old and new type definitions by collecting the names defined in either set.
            // For example, if the old settings define types 5 and 9 and the new ones define 5 and
            // 7, the set is {5, 7, 9}, so removed names also count as changed.
            HashSet<int> changedTypes = new HashSet<int>();

            foreach (int typeID in GetDefinedNames(definedTypes))
            {
                changedTypes.Add(typeID);
            }
            foreach (int typeID in GetDefinedNames(lastDefinedTypes))
            {
                changedTypes.Add(typeID);
            }

            // Marks only the expressions that mention a changed name; all others keep their
            // current rendering.
            foreach (var exprContent in GetExpressionList())
            {
                if (exprContent.HighlightExpression.MathExpr.ContainsChangedName(changedTypes))
                    exprContent.SetRenderingChanged(true);
            }

            // Stored last, so the next call compares against these definitions.
            lastDefinedTypes = definedTypes;
        }

        /// <summary>
        /// Accepts either a List of settings or a single TypeSetting. A TypeSetting counts only
        /// when it has exactly two parameters, and the name of parameter 1 is yielded. Any other
        /// shape yields nothing.
        /// </summary>
        private static IEnumerable<int> GetDefinedNames(MathInfo definedTypeList)
        {
            if(definedTypeList.NameID == NamesCode.List)
            {
                foreach(MathInfo type in definedTypeList)
                {
                    if (type.NameID == NamesCore.TypeSetting && type.ParameterCount == 2)
                    {
                        MathInfo pType = type.Parameter(1);
                        yield return pType.NameID;
                    }
                }
            }
            else if (definedTypeList.NameID == NamesCore.TypeSetting && definedTypeList.ParameterCount == 2)
            {
                MathInfo pType = definedTypeList.Parameter(1);
                yield return pType.NameID;
            }
        }

        /// <summary>
        /// Delegates to the highlight. It fails if called after Shutdown has set highlight to null.
        /// </summary>
        public bool ProcessSymCommandNameId(int cmdNameId, MathOnlyObj addedParameters = null)
        {
            return highlight.ProcessSymCommandNameId(cmdNameId, addedParameters);
        }

        /// <summary>
        /// Returns an enumerator of HighlightContent items in document order
        /// </summary>
        /// <returns>An enumeration of HighlightContent in document order</returns>
        public IEnumerable<PositionedContent> HighlightsInDocumentOrder()
        {
            // Keeps positioned children whose object has a highlight, then orders them top to
            // bottom by AbsY and left to right by AbsX. Containers must also report IsHighlighted
            // to be yielded. The sequence is lazy and is re-evaluated on each enumeration.
            IEnumerable<PositionedContent> highlights = GetContentList().Where((nxt) => nxt is PositionedContent expr && expr.PositionedObject.HasHighlight()).Cast<PositionedContent>().OrderBy((nxt) => nxt.PositionedObject.AbsY).ThenBy((nxt) => nxt.PositionedObject.AbsX);

            foreach (PositionedContent nxt in highlights)
            {
                if (nxt is ExpressionContainerContent container)
                {
                    PositionedPaintObj positionedObj = container.PositionedObject;

                    if (positionedObj.IsHighlighted())
                    {
                        yield return container;
                    }
                }
                else
                {
                    yield return nxt;
                }
            }
        }

        public IEnumerable<MathExpressionContent> InDocumentOrder()
        {
            // Same ordering by AbsY then AbsX, but over expression contents only and with no
            // container check.
            IEnumerable<MathExpressionContent> highlights = GetExpressionList().Where((nxt) => nxt.HasHighlight()).OrderBy((expr) => expr.HighlightExpression.AbsY).ThenBy((expr) => expr.HighlightExpression.AbsX);

            foreach (MathExpressionContent nxt in highlights)
            {
                yield return nxt;
            }
        }

        /// <summary>
        /// The default handler is expression mode. Derived classes override this to start in
        /// another mode; it runs from the base constructor.
        /// </summary>
        protected virtual void SetupHighlight()
        {
            highlight = new SymHighlightExpression(this);
        }

        /// <summary>
        /// Does nothing here; derived contents that accept dropped or pasted expressions override
        /// it.
        /// </summary>
        internal virtual void PasteExpression(SymExpression expr, Point location, bool isNewUndoGroup)
        {
        }

        /// <summary>
        /// Set the EditableContent to redisplay and indicates that sizing has changed
        /// </summary>
        public override void SetRenderingChanged(bool changed)
        {
            // Passes the flag to every child; the module itself keeps no separate flag.
            foreach (ContentBase content in GetContentList())
            {
                content.SetRenderingChanged(changed);
            }
        }

        internal override void Disconnect()
        {
            // Unregisters before the base disconnect, so no further command notifications reach
            // this object.
            DataProvider.RemoveCommandProcessor(this);
            base.Disconnect();
        }

        #region Command Processing
        /// <summary>
        /// A IActionCommand has been completed locally. We sneak this in prior to passing it up the command queue so this is 
        /// the first part of the command completion process. This allows us to adjust our current state based on the cmd's
        /// status after it has been executed.
        /// </summary>
        /// <param name="command">The IActionCommand</param>
        public override void CommandComplete(IActionCommand command)
        {
            // Does nothing after Shutdown, because the undo list and highlight are gone by then.
            if (!IsShutdown)
            {
                // Only successful commands that carry an undo are recorded. The command is paired
                // with the snapshot taken after the previous recorded command, and then a fresh
                // snapshot is taken for the next one.
                if (command.Status == ActionCommandStatus.Success && command.Undo != null)
                {
                    undoList.Push(command, highlightList);
                    highlightList = BuildHighlightList();
                }

                // The current highlight sees the command before any mode swap below, so an
                // EditModeChangeCommand is handled by the old mode's handler.
                highlight.CommandComplete(command);

                if (command is NotifyKeyboardFocus)
                {
                    SetKeyboardFocus();
                }
                else if (command is EditModeChangeCommand editModeChange)
                {
                    // After the swap EditMode reads from the new handler. Text mode gets an I-beam
                    // cursor and every other mode gets the arrow.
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

                // Raised for every command handled here, so the status bar colour can follow mode
                // or state changes.
                ViewModel?.OnPropertyChanged("StatusBarBackground");
            }
        }

        /// <summary>
        /// Wraps each currently highlighted item in a HighlightInfo. The result is empty when
        /// nothing is highlighted.
        /// </summary>
        private List<IHighlightInfo> BuildHighlightList()
        {
            List<IHighlightInfo> increasedHighlights = new List<IHighlightInfo>();

            foreach (ContentBase item in GetHighlightedItems())
            {
                increasedHighlights.Add(new HighlightInfo(item));
            }

            return increasedHighlights;
        }

        /// <summary>
        /// A IActionCommand has been completed externally. We sneak this in prior to passing it up the command queue so this is 
        /// the first part of the command completion process. This allows us to adjust our current state based on the external
        /// command's status after it has been executed.
        /// </summary>
        /// <param name="command">The IActionCommand</param>
        public override void ExternalCommandComplete(IActionCommand command)
        {
            // Reacts to commands completed elsewhere. The checks run in order and only the first
            // matching command type is handled.
            if (command is EditReferencesCmd || command is RemoveReference)
            {
                //The reference list has been changed so adjust this file as required.
                ClearHighlight();
                // When no owner in the active link list holds this container any more, the window
                // is closed; otherwise every expression is rebuilt against the new references.
                if (DataProvider.Doc.ActiveLinkList.Owner(Container) == null)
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
                //Another file wants to replace all references.
                RefreshWindow();
            }
            else if (command is UpdateDocumentSettingsCommand)
            {
                // A settings change matters only to containers whose notation is Automatic,
                // because their display follows the document setting.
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
            else if (command is NotifyRedrawCommand redrawCommand)
            {
                RedrawChanged(redrawCommand.RedrawNameList);
            }
            else if (command is PasteClipboardCommand)
            {
                // A clipboard paste request is turned into a Ctrl+V gesture, but only for the
                // content that currently has focus, so one paste lands in one place.
                if (UICommon.FocusedContent == this)
                {
                    ProcessKeyGesture gesture = new ProcessKeyGesture(new PelvetroKeyGesture(Key.V, ModifierKeys.Control));
                    KeyDown(gesture);
                }
            }
            else if (command is NotifyBuildProgressCommand buildProgress)
            {
                // A build start marks every child for re-rendering and clears HasInitialRendering.
                // A completed build refreshes the type comparer unless it was cancelled. Other
                // statuses are ignored.
                switch (buildProgress.BuildStatus)
                {
                    case BuildProgress.Starting:
                        HasInitialRendering = false;
                        foreach (ContentBase content in GetContentList())
                        {
                            content.SetRenderingChanged(true);
                        }
                        break;
                    case BuildProgress.Completed:
                        if (buildProgress.BuildType != BuildType.Cancel)
                        {
                            UpdateTypeComparer();
                        }
                        break;
                }
            }
            else if (command is NotifyCommandPanelCommand commandPanel)
            {
                // Group entries in the command panel are ignored; a single command is run by name
                // through the highlight of the focused content only.
                if (UICommon.FocusedContent == this && !commandPanel.IsGroup)
                {
                    highlight.ProcessSymCommandNameId(commandPanel.CommandExpr.NameID);
                }
            }
        } 
        #endregion

        /// <summary>
        /// Finds the PositionedContent object whose positioned object whose paint object that references 
        /// a specified paint referenceObj.
        /// </summary>
        /// <param name="referenceObj">The PaintObj to be used to match to the PositionedObject of a PositionedContent object in the collection</param>
        /// <returns>The PositionedContent object who's PositionedObject referenceObj.</returns>
        public PositionedContent GetPositionedContent(PaintObj referenceObj)
        {
            // Returns the first child that contains the paint object and is a PositionedContent.
            // Matching children of other types are skipped, and the result is null when none
            // matches.
            foreach (ContentBase content in GetContentList())
            {
                if (content.Contains(referenceObj))
                {
                    if (content is PositionedContent positionedContent)
                    {
                        return positionedContent;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Finds the MathExpressionContent object whose HighlightExpression.DisplayExpr references 
        /// the paint referenceObj.
        /// </summary>
        /// <param name="referenceObj">The PaintObj to be used to match to the PositionedObject of a PositionedContent object in the collection</param>
        /// <returns>The PositionedContent object who's PositionedObject referenceObj.</returns>
        public MathExpressionContent GetExpressionContent(PaintObj referenceObj)
        {
            // Searches expression contents only and returns the first one containing the paint
            // object, or null.
            foreach (MathExpressionContent exprContent in GetExpressionList())
            {
                if (exprContent.Contains(referenceObj))
                {
                    return exprContent;
                }
            }
            return null;
        }

        /// <summary>
        /// mark the module as needing a redisplay
        /// </summary>
        public override void UpdateRendering()
        {
            // A new task is built only when none is kept or the last one completed. A task with
            // zero items is dropped back to null so a later call or GotFocus can try again.
            // SynchronizationContext.Current captures the calling thread's context, normally the
            // UI thread.
            if (moduleRenderingTask == null || moduleRenderingTask.Status == SymTaskStatus.Completed)
            {
                moduleRenderingTask = new ModuleRenderingTask(this, SynchronizationContext.Current, new Canceler());
                if (moduleRenderingTask.Count > 0)
                {
                    moduleRenderingTask.Start();
                }
                else
                {
                    moduleRenderingTask = null;
                }
            }
            // Set on every call, including when a previous task was still running and no new one
            // was started.
            HasInitialRendering = true;
        }

        /// <summary>
        /// Overides the required type for the container.
        /// </summary>
        /// <param name="typeComparer"></param>
        /// <returns></returns>
        internal override MathInfo GetRequiredType(ITypeComparer typeComparer)
        {
            // The module as a whole has no required type, so null is returned whatever comparer is
            // passed.
            return null;
        }

        internal override void GenerateDisplay(bool normalPriority = true)
        {
            // Regenerates display only for children flagged as changed; unchanged children are
            // left alone. The pass is timed.
            NamedTimer timer = SymTimer.Start("GenerateDisplay");
            foreach (ContentBase content in GetContentList())
            {
                if (content.RenderingChanged)
                {
                    content.GenerateDisplay(true);
                }
            }
            timer.Stop();
        }

        /// <summary>
        /// Update the size of the object to the content of the TextBlocks
        /// </summary>
        internal override void UpdateSize()
        {
            // Asks every child to recompute its size; the module adds no size of its own here.
            foreach (ContentBase content in GetContentList())
            {
                content.UpdateSize();
            }
        }

        /// <summary>
        /// Indicates that one of its items has changed size. It will pass it up
        /// the chain so its parent can adjust.
        /// </summary>
        public virtual void InvalidateMeasure()
        {
        }

        /// <summary>
        /// Lazily flattens every child's rendering tasks in child order.
        /// </summary>
        public override IEnumerable<GenerateRenderingTask> BuildRenderingTasks()
        {
            foreach (ContentBase item in GetContentList())
            {
                foreach (var task in item.BuildRenderingTasks())
                {
                    yield return task;
                }
            }
        }

        /// <summary>
        /// Forces a full rebuild: each expression loses its display tree and render key, then is
        /// flagged for re-rendering.
        /// </summary>
        protected void RefreshWindow()
        {
            foreach (MathExpressionContent exprContent in GetExpressionList())
            {
                exprContent.HighlightExpression.DisplayExpr.Clear();
                exprContent.HighlightExpression.RenderKey = null;
                exprContent.SetRenderingChanged(true);
            }
        }
        /// <summary>
        /// Updates EditMode ignoring undo. This is used by undo itself and for clicks on expressions.
        /// </summary>
        /// <param name="newEditMode"></param>
        /// <param name="newUndoGroup">True indicates it should be in a new undogroup</param>
        internal override void UpdateEditMode(EditType newEditMode, bool newUndoGroup, bool hasUndo = true)
        {
            // The positioned object's highlight is adjusted to the new mode first. Then an
            // expression content applies the mode itself, and any other active content falls back
            // to the base handling.
            if (ActiveContent is PositionedContent positionedContent)
            {
                positionedContent.PositionedObject.AdjustHighlightToEditMode(newEditMode);
            }

            if (ActiveContent is MathExpressionContent exprContent)
            {
                exprContent.UpdateEditMode(newEditMode, newUndoGroup, hasUndo);
            }
            else
            {
                base.UpdateEditMode(newEditMode, newUndoGroup, hasUndo);
            }
        }

        internal override void SetError(Exception ex)
        {
            // The exception is submitted to the data provider before the modal message box is
            // shown, so the report does not wait on the user. The parts of the message are joined
            // with carriage returns.
            DataProvider.SubmitException(ex);
            string baseMessage = "There has been an internal error in the Sym application: ";
            string reportMessage = "The error has been automatically sent to us. ";
            string closeMessage = "We recommend that you close and reopen the application";

            MessageBox.Show($"{baseMessage}\r         {ex.Message}\r\r{reportMessage}\r{closeMessage}",
                "Internal error", MessageBoxButton.OK);
        }

        /// <summary>
        /// Sets the Effective edit mode based on the effective mode. EditMode is stored
        /// in a SymHighlight class so this basically replaces the highlightBase object with
        /// a new highlight for the effective EditType, while preserving the internal selections
        /// in the content list.
        /// </summary>
        /// <param name="newEditMode"></param>
        private void SetEffectiveHighlight(EditType newEditMode)
        {
            // Each new handler is built from the old one, which keeps the selections in the
            // content list. Nothing changes when the handler already has the right type, and
            // EditType values other than these three leave it as is.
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
            }
        }

        /// <summary>
        /// Only expressions whose highlight expression reports that it cleared keys for the changed
        /// names are flagged for re-rendering.
        /// </summary>
        protected virtual void RedrawChanged(HashSet<int> changedNames)
        {
            foreach(var exprContent in GetExpressionList())
            {
                if(exprContent.HighlightExpression.ClearChangedKeys(changedNames))
                {
                    exprContent.SetRenderingChanged(true);
                }
            }
        }

        /// <summary>
        /// Escape closes an open autocomplete popup first and reports the key as used; otherwise
        /// false lets other handling proceed.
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

        #region ProcessCommand
        /// <summary>
        /// Local commands that modify the document must have their undo command set.
        /// Regular Actions have their commands set by the action, UpdateParamActions have theirs set in this call.
        /// </summary>
        /// <param name="command">The new command object</param>
        public override void ProcessCommand(IActionCommand command)
        {
            // UpdateCommand runs first so the command has its undo data before the data provider
            // executes it and reports completion back through CommandComplete.
            UpdateCommand(command);
            DataProvider.ProcessCommand(command);
        }
        #endregion

        #region Document Methods

        /// <summary>
        /// Clearing the parent highlight here clears this module's own highlights, since the module
        /// is the top content.
        /// </summary>
        internal override void ClearParentHighlight()
        {
            ClearHighlight();
        }

        /// <summary>
        /// Each highlighted child clears its own highlight; excludedItems is passed through to
        /// every child unchanged.
        /// </summary>
        internal override void ClearHighlight(IEnumerable<ContentBase> excludedItems = null)
        {
            foreach (ContentBase item in GetHighlightedItems())
            { 
                    item.ClearHighlight(excludedItems);
            }
        }

        /// <summary>
        /// Delegates rubber-band selection between the two points to the current handler.
        /// </summary>
        internal void HighlightRect(Point startPoint, Point endPoint)
        {
            highlight.HighlightRect(startPoint, endPoint);
        }

        /// <summary>
        /// Describes the module as its container member's name, registered under "Local", carrying
        /// the edit mode and the autocomplete status. It returns null when there is no container.
        /// </summary>
        public override MathInfo ToSym()
        {
            if (Container != null)
            {
                return new MathInfo(MathCommon.NameList.RegisterName(Container.Member.Name, "Local"), null, null, Predefined.TypeObject, TypeComparer).Add(ToSymEditMode()).Add(ToSymAutocompleteStatus());
            }
            return null;
        }

        internal override IInputElement MouseElement()
        {
            // Mouse input is taken from the view element.
            return View;
        }

        #endregion  // End of Document Methods
        #region Events

        #region Interface Event Handlers

        /// <summary>
        /// Base navigation has no neighbouring expressions; derived contents override this and
        /// PreviousExpression.
        /// </summary>
        internal virtual PositionedPaintObj NextExpression(PositionedPaintObj subExpr)
        {
            return null;
        }

        internal virtual PositionedPaintObj PreviousExpression(PositionedPaintObj subExpr)
        {
            return null;
        }

        /// <summary>
        /// Base rectangle hit test yields nothing.
        /// </summary>
        public virtual IEnumerable<PositionedContent> InRect(Rect rect)
        {           
            yield break;
        } 

        #endregion  // End of Interface Event Handlers

        /// <summary>
        /// Focus is set only when the view model is a KeyViewModelBase; other view models are left
        /// unfocused.
        /// </summary>
        public virtual void SetKeyboardFocus()
        {
            if (ViewModel is KeyViewModelBase keyModelBase)
            {
                UICommon.SetFocus(keyModelBase);
            }
        } 

        #endregion  // End of Events

        #region Reference Search
        /// <summary>
        /// Searches one expression recursively. It checks the math expression's name, then the
        /// display expression's name, then each display parameter, and returns true at the first
        /// name found in the list.
        /// </summary>
        private static bool HasInstancesOf(SymExpression expr, IEnumerable<int> changedNameList)
        {
            if (expr.MathExpr != null)
            {
                if (changedNameList.Contains(expr.MathExpr.NameID))
                {
                    return true;
                }
            }

            if (changedNameList.Contains(expr.DisplayExpr.NameID))
            {
                return true;
            }

            foreach (ParamDispObj parameter in expr.DisplayExpr.Parameters)
            {
                if (HasInstancesOf(parameter.MExpr, changedNameList))
                {
                    return true;
                }
            }
            return false;
        }


        #endregion // End of Reference Search

        /// <summary>
        /// Custom handling for exporting. Some objects (SymObjectModuleContent) will export a
        /// custom html output instead of a graphic. This method will create the custom html.
        /// </summary>
        /// <returns></returns>
        internal virtual IEnumerable<MathOnlyObj> GetExportList()
        {
            // The base content exports no custom items.
            yield break;
        }

        /// <summary>
        /// Builds an equality of Autocomplete with Open or Closed, both names registered under
        /// "UITest". For example, with the popup showing the result is Autocomplete = Open. It
        /// fails if AutoComplete is null, as after Shutdown.
        /// </summary>
        protected MathInfo ToSymAutocompleteStatus()
        {
            MathInfo autoSym = new MathInfo(MathCommon.NameList.RegisterName("Autocomplete", "UITest"), null, null, Predefined.TypeObject, TypeComparer);
            string status = "Closed";
            if (AutoComplete.IsOpen)
                status = "Open";
            MathInfo statusSym = new MathInfo(MathCommon.NameList.RegisterName(status, "UITest"), null, null, Predefined.TypeObject, TypeComparer);
            return new MathInfo(NamesLogic.Equal, MathCommon.GetParameters(autoSym, statusSym), null, Predefined.TypeBool, TypeComparer);
        }

        /// <summary>
        /// The base returns the expression list in its stored order; overrides supply true document
        /// order for numbering.
        /// </summary>
        internal virtual IEnumerable<PositionedContent> DocumentOrderedExpressions()
        {
            return GetExpressionList();
        }

        protected virtual void ExternalCmdCompleteFindReplace(MakeReplacementCommmand findReplaceCmd) { }

        /// <summary>
        /// A single AutoNumber counter is shared across the walk, so numbering continues from one
        /// container to the next in the order DocumentOrderedExpressions gives.
        /// </summary>
        internal override void UpdateModuleDisplay()
        {
            AutoNumber autoNumbers = new AutoNumber();

            foreach (PositionedContent pNxt in DocumentOrderedExpressions())
            {
                if (pNxt is ExpressionContainerContent container)
                {
                    // Only formatted regions holding exactly one expression take part in auto
                    // numbering.
                    if (container.ExprContainer.ContainerExpr.NameID == NamesRegions.FormattedRegion
                         && container.ExprContainer.Count == 1)
                    {
                        ContainerFormatting format = container.ExprContainer.Formatting;
                        // When a number changes, both rendering and size are flagged, since the
                        // new label can change the width of the region.
                        if (format.UpdateNumbering(autoNumbers))
                        {
                            container.SetRenderingChanged(true);
                            container.ExprContainer.SizeChanged = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Non-editable content never allows paste. With no active content the answer depends on
        /// the clipboard holding expression data. A fully highlighted expression can always take a
        /// paste, and any other active child decides for itself.
        /// </summary>
        internal override bool CanPaste()
        {
            if (Editable)
            {
                if (ActiveContent == null)
                {
                    if (PelvetroClipboard.ContainsData(PelvetroClipboardFormat.Expression))
                        return true;
                    if (PelvetroClipboard.ContainsData(PelvetroClipboardFormat.Expression))
                        return true;
                }
            else
            {
                if (ActiveContent is MathExpressionContent exprContent && exprContent.HighlightExpression == exprContent.SubExpr)
                    return true;

                if (ActiveContent != null && ActiveContent != this)
                    return ActiveContent.CanPaste();
            }
        }
            return false;
        }

        /// <summary>
        /// Backspace is offered to the parent of the active content rather than to the active
        /// content itself, and never to this module. It returns false when there is no such parent
        /// or the parent declines.
        /// </summary>
        internal override bool Backspace()
        {
            if (ActiveContent != null && ActiveContent != this)
            {
                ContentBase parentContent = ActiveContent.ParentContent;

                if (parentContent != null && parentContent != this &&
                    parentContent.Backspace())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Removal goes through the active content's parent, and only after ShouldRemove approves
        /// it.
        /// </summary>
        internal override bool Delete()
        {
            if (ActiveContent != null && ActiveContent != this)
            {
                if (ShouldRemove(ActiveContent) && ActiveContent.ParentContent.Remove(ActiveContent))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Refuses removal for null content, content with no parent, content in Name mode, and an
        /// expression where only a sub-expression is highlighted. All other content may be removed.
        /// </summary>
        private static bool ShouldRemove(ContentBase content)
        {
            if (content == null)
                return false;

            if (content.ParentContent == null)
                return false;

            if (content.EditMode == EditType.Name)
                return false;

            if (content is MathExpressionContent exprContent && exprContent.HighlightExpression != exprContent.SubExpr)
                return false;

            return true;
        }

        /// <summary>
        /// Unions the display rectangles of highlighted positioned items. A Width of zero marks the
        /// rectangle as not yet set, so a first rectangle of zero width is replaced by the next
        /// one. With nothing highlighted the result is an empty Rect at (0,0).
        /// </summary>
        internal override Rect GetDispRect()
        {
            Rect dispRect = new Rect();
            foreach (ContentBase item in GetHighlightedItems())
            {
                if (item is PositionedContent positioneditem)
                {
                    if (dispRect.Width == 0)
                        dispRect = positioneditem.PositionedObject.GetDispRect();
                    else
                        dispRect.Union(positioneditem.PositionedObject.GetDispRect());
                }
            }
            return dispRect;
        }
        /// <summary>
        /// Adds this class's bindings to the base set. Copy, cut, paste and delete are routed as
        /// key gestures through KeyDown, so menu commands and keyboard shortcuts share one path.
        /// </summary>
        internal override CommandBindingCollection SetupCommands()
        {
            CommandBindingCollection commands = base.SetupCommands();

            //Text commands
            commands.Add(new CommandBinding(CommandList.CopyCommand, ExecuteCopy, CanExecuteCopy));
            commands.Add(new CommandBinding(CommandList.CutCommand, ExecuteCut, CanExecuteCut));
            commands.Add(new CommandBinding(CommandList.PasteCommand, ExecutePaste, CanExecutePaste));
            commands.Add(new CommandBinding(CommandList.DeleteCommand, ExecuteDelete, CanExecuteDelete));
            commands.Add(new CommandBinding(CommandList.AutocompleteUpdate, ExecuteShowAutocomplete, CanExecuteShowAutocomplete));
            commands.Add(new CommandBinding(CommandList.OpenLink, ExecuteOpenLink, CanExecuteLinkExists));
            commands.Add(new CommandBinding(CommandList.EditLink, ExecuteEditLink, CanExecuteLinkExists));
            commands.Add(new CommandBinding(CommandList.CreateLink, ExecuteCreateLink, CanExecuteCreateLink));
            commands.Add(new CommandBinding(CommandList.RemoveLink, ExecuteRemoveLink, CanExecuteLinkExists));
            commands.Add(new CommandBinding(CommandList.SetNamespace, ExecuteSetNamespace, CanExecuteSetNamespace));
            commands.Add(new CommandBinding(CommandList.GoToDefinition, ExecuteGoToDefinition, CanExecuteGoToDefinition));
            commands.Add(new CommandBinding(CommandList.FindExpression, ExecuteFindExpression, CanExecuteFindExpression));
            commands.Add(new CommandBinding(CommandList.ReplaceExpression, ExecuteReplaceExpression, CanExecuteReplaceExpression));
            commands.Add(new CommandBinding(ReferenceListCommands.ReferenceSearchCommand, ExecuteReferenceSearch, CanExecuteReferenceSearch));
            commands.Add(new CommandBinding(ReferenceListCommands.AddDocumentReferencesCommand, ExecuteAddDocumentReferences, CanExecuteAddDocumentReferences));
            return commands;
        }

        #region Edit menu methods
        #region UNDO
        /// <summary>
        /// Disabled when the content is not editable, after Shutdown (undoList is null), or when
        /// there is nothing to undo.
        /// </summary>
        internal override void CanExecuteUndo(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = Editable && (undoList != null) && undoList.CanUndo;
            e.Handled = true;
        }

        internal override void ExecuteUndo(object sender, ExecutedRoutedEventArgs e)
        {
            // The undo/redo flag stays set while the stored commands replay, and the finally block
            // resets it even if a command throws.
            undoList.SetUndoRedoActive(true);
            try
            {
                // Highlights are cleared before replay; NotifyHighlightChange afterwards lets the
                // view pick up the highlights that result.
                ClearHighlight();

                foreach (var command in undoList.Undo().GetUndoCommands())
                {
                    ProcessCommand(command);
                }

                ProcessCommand(new NotifyHighlightChange(true));
            }
            finally
            {
                undoList.SetUndoRedoActive(false);
            }

            e.Handled = true;
        }
        #endregion

        #region REDO
        internal override void CanExecuteRedo(object sender, CanExecuteRoutedEventArgs e)
        {
            // Same availability rule as undo, using CanRedo.
            e.CanExecute = Editable && (undoList != null) && undoList.CanRedo;
            e.Handled = true;
        }

        internal override void ExecuteRedo(object sender, ExecutedRoutedEventArgs e)
        {
            undoList.SetUndoRedoActive(true);
            try
            {
                // Redo replays the stored redo commands through ProcessCommand, so each one gets
                // UpdateCommand and goes to the data provider like a fresh command.
                foreach (var command in undoList.Redo().GetRedoCommands())
                {
                    ProcessCommand(command);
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
            // The search term comes from the current handler's find expression; the data provider
            // carries out the find.
            FindCommand findCmd = new FindCommand(highlight.GetFindExpression());
            ProcessCommand(findCmd);
            e.Handled = true;
        }

        internal override void ExecuteReplaceExpression(object sender, ExecutedRoutedEventArgs e)
        {
            // Replace starts from the same find expression as Find.
            ReplaceCommand replaceCmd = new ReplaceCommand(highlight.GetFindExpression());
            ProcessCommand(replaceCmd);
            e.Handled = true;
        }

        #endregion

        #region COPY
        private void CanExecuteCopy(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CanCopy();
            e.Handled = true;
        }

        /// <summary>
        /// Copy is sent as a synthesized Ctrl+C gesture so the current handler performs it; the
        /// time taken is measured.
        /// </summary>
        private void ExecuteCopy(object sender, ExecutedRoutedEventArgs e)
        {
            NamedTimer timer = SymTimer.Start("ExecuteCopy");
            ProcessKeyGesture gesture = new ProcessKeyGesture(new PelvetroKeyGesture(Key.C, ModifierKeys.Control));
            KeyDown(gesture);
            e.Handled = true;
            timer.Stop();
        }
        #endregion

        #region CUT
        private void CanExecuteCut(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CanCut();
            e.Handled = true;
        }

        private void ExecuteCut(object sender, ExecutedRoutedEventArgs e)
        {
            // Cut is sent as a synthesized Ctrl+X gesture.
            ProcessKeyGesture gesture = new ProcessKeyGesture(new PelvetroKeyGesture(Key.X, ModifierKeys.Control));
            KeyDown(gesture);
            e.Handled = true;
        }
        #endregion

        #region Paste
        private void CanExecutePaste(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CanPaste();
            e.Handled = true;
        }

        private void ExecutePaste(object sender, ExecutedRoutedEventArgs e)
        {
            // Paste is sent as Ctrl+V only when editable; otherwise the not-editable message is
            // shown. The event ends up marked handled in both cases.
            if (Editable)
            {
                ProcessKeyGesture gesture = new ProcessKeyGesture(new PelvetroKeyGesture(Key.V, ModifierKeys.Control));
                KeyDown(gesture);
                e.Handled = gesture.Handled;
            }
            else
            {
                NotEditableMessage();
            }
            e.Handled = true;
        }
        #endregion

        #region Delete
        private void CanExecuteDelete(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CanDelete();
            e.Handled = true;
        }

        private void ExecuteDelete(object sender, ExecutedRoutedEventArgs e)
        {
            // Maps whichever routed delete command arrived to its gesture, so one binding serves
            // every delete variant. Commands that are not RoutedUICommand are only marked handled.
            if (e.Command is RoutedUICommand command)
            {
                if (Editable)
                {
                    ProcessKeyGesture gesture = ProcessKeyGesture.GetGesture(command);
                    KeyDown(gesture);
                }
                else
                {
                    NotEditableMessage();
                }
            }
            e.Handled = true;
        }

        #endregion  // End of Delete
        #region AutoComplete
        /// <summary>
        /// Autocomplete is offered only when the highlighted sub-expression consists of a name
        /// alone.
        /// </summary>
        private void CanExecuteShowAutocomplete(object sender, CanExecuteRoutedEventArgs e)
        {
            if (ActiveContent is MathExpressionContent exprContent && exprContent.SubExpr != null)
            {
                e.CanExecute = MathOnlyObj.IsNameOnly(exprContent.SubExpr.MathExpr, TypeComparer);
            }
            else
            {
                e.CanExecute = false;
            }
            e.Handled = true;
        }

        private void ExecuteShowAutocomplete(object sender, ExecutedRoutedEventArgs e)
        {
            // Works as a toggle. When closed, it switches an expression to Name mode without
            // starting a new undo group and then sends ShowAutocomplete; when open, it closes the
            // popup.
            if (!AutoComplete.IsOpen)
            {
                if (ActiveContent is MathExpressionContent exprContent)
                {
                    if (EditMode != EditType.Name)
                    {
                        exprContent.UpdateEditMode(EditType.Name, false);
                    }
                    ShowAutocomplete showAutocmplCmd = new ShowAutocomplete(AutocompleteMode.Expression);
                    ProcessCommand(showAutocmplCmd);
                }
            }
            else
            {
                if (AutoComplete.IsOpen)
                {
                    AutoComplete.Close();
                }
            }
            e.Handled = true;
        }
        #endregion
        #region Hyperlinks
        /// <summary>
        /// A link exists when the highlighted sub-expression is a Hyperlink, or when its direct
        /// parent in the highlight expression is one, such as the text inside a link.
        /// </summary>
        private void CanExecuteLinkExists(object sender, CanExecuteRoutedEventArgs e)
        {
            if (ActiveContent is MathExpressionContent exprContent && exprContent.SubExpr != null)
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

        /// <summary>
        /// Creating a link is offered when the highlighted sub-expression is a text expression.
        /// </summary>
        private void CanExecuteCreateLink(object sender, CanExecuteRoutedEventArgs e)
        {
            if (ActiveContent is MathExpressionContent exprContent && exprContent.SubExpr != null)
            {
                if (exprContent.SubExpr.MathExpr.NameID == NamesText.Text)
                {
                    e.CanExecute = true;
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
            if (ActiveContent is MathExpressionContent exprContent && exprContent.SubExpr != null)
            {
                // the link CanExecuteLinkExists found: the highlighted expression or the link around its text
                SymExpression linkExpr = exprContent.SubExpr.MathExpr.NameID == NamesCore.Hyperlink ? exprContent.SubExpr : exprContent.HighlightExpression.Parent(exprContent.SubExpr);
                OpenLink(linkExpr.MathExpr);
            }
        }

        /// <summary>
        /// Opens the URL held in parameter 2 of a two-parameter Hyperlink. Any other expression
        /// gives empty text and nothing opens.
        /// </summary>
        private static void OpenLink(MathOnlyObj expr)
        {
            string linkText = GetLinkText(expr);
            if (linkText.Length > 0)
            {
                LinkInfo link = new LinkInfo(linkText);
                link.OpenLink();
            }
        }

        /// <summary>
        /// Unwraps a link by replacing the Hyperlink with parameter 1, its display expression. For
        /// example, Hyperlink(text, url) becomes text. The tree is changed in place and the
        /// expression is flagged for re-rendering.
        /// </summary>
        private void ExecuteRemoveLink(object sender, ExecutedRoutedEventArgs e)
        {
            if (ActiveContent is MathExpressionContent exprContent && exprContent.SubExpr != null)
            {
                MathOnlyObj linkExpr = (exprContent.SubExpr.MathExpr.NameID == NamesCore.Hyperlink ? exprContent.SubExpr : exprContent.HighlightExpression.Parent(exprContent.SubExpr))?.MathExpr;
                if (linkExpr != null && linkExpr.NameID == NamesCore.Hyperlink && linkExpr.ParameterCount == 2)
                {
                    linkExpr.ReplaceBy(linkExpr.Parameter(1));
                    exprContent.SetRenderingChanged(true);
                }
            }
        }

        /// <summary>
        /// Only a highlighted text expression with no parameters can become a link. The dialog is
        /// modal, and an empty URL or a cancelled dialog leaves the expression unchanged.
        /// </summary>
        private void ExecuteCreateLink(object sender, ExecutedRoutedEventArgs e)
        {
            EditLinkContent linkContent = new EditLinkContent(DataProvider);
            if (ActiveContent is MathExpressionContent exprContent)
            {
                MathOnlyObj linkExpr = exprContent.HighlightExpression.MathExpr.FindHighlightProperty();
                if (linkExpr != null && linkExpr.NameID == NamesText.Text && linkExpr.ParameterCount == 0)
                {
                    EditLink linkPopup = new EditLink
                    {
                        DataContext = linkContent.ViewModel,
                        WindowStartupLocation = WindowStartupLocation.CenterScreen,
                        ResizeMode = ResizeMode.NoResize
                    };

                    if (linkPopup.ShowDialog() == true)
                    {
                        string hyperlink = linkContent.Hyperlink;

                        if (hyperlink.Length > 0)
                        {
                            MathOnlyObj linkParamExpr = MathCommon.NewText(hyperlink);
                            // The new Hyperlink holds a copy of the text as parameter 1 and the
                            // URL text as parameter 2, the layout that GetLinkText and
                            // ExecuteRemoveLink read back.
                            MathOnlyObj linkNameExpr = new MathOnlyObj(linkExpr);

                            MathOnlyObj hyperlinkExpr = new MathOnlyObj(NamesCore.Hyperlink)
                            {
                            linkNameExpr,
                            linkParamExpr
                            };

                            linkExpr.ReplaceBy(hyperlinkExpr);
                            exprContent.SetRenderingChanged(true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Prefills the dialog with the current URL from parameter 2. On confirmation with a
        /// non-empty URL only that parameter is replaced, so the display text is kept.
        /// </summary>
        private void ExecuteEditLink(object sender, ExecutedRoutedEventArgs e)
        {
            EditLinkContent linkContent = new EditLinkContent(DataProvider);
            if (ActiveContent is MathExpressionContent exprContent && exprContent.SubExpr != null)
            {
                MathOnlyObj linkExpr = (exprContent.SubExpr.MathExpr.NameID == NamesCore.Hyperlink ? exprContent.SubExpr : exprContent.HighlightExpression.Parent(exprContent.SubExpr))?.MathExpr;
                if (linkExpr != null && linkExpr.NameID == NamesCore.Hyperlink && linkExpr.ParameterCount == 2)
                {
                    MathOnlyObj textExpr = linkExpr.Parameter(2);
                    linkContent.Hyperlink = textExpr.Properties.GetText();

                    EditLink linkPopup = new EditLink
                    {
                        DataContext = linkContent.ViewModel,
                        WindowStartupLocation = WindowStartupLocation.CenterScreen,
                        ResizeMode = ResizeMode.NoResize
                    };

                    if (linkPopup.ShowDialog() == true)
                    {
                        string hyperlink = linkContent.Hyperlink;

                        if (hyperlink.Length > 0)
                        {
                            MathOnlyObj linkParamExpr = MathCommon.NewText(hyperlink);
                            linkExpr.Parameter(2).ReplaceBy(linkParamExpr);
                            exprContent.SetRenderingChanged(true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns an empty string for anything that is not a two-parameter Hyperlink, which
        /// callers test by length.
        /// </summary>
        private static string GetLinkText(MathOnlyObj testExpr)
        {
            if (testExpr.NameID == NamesCore.Hyperlink && testExpr.ParameterCount == 2)
            {
                return testExpr.Parameter(2).Properties.GetText();
            }
            return string.Empty;
        }

        #endregion
        #region Go to Namespace
        /// <summary>
        /// Allowed only when exactly one item is highlighted and the active content agrees.
        /// Otherwise CanExecute keeps its default value.
        /// </summary>
        private void CanExecuteSetNamespace(object sender, CanExecuteRoutedEventArgs e)
        {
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
                // Does nothing when there is no active content.
                ActiveContent?.SetNamespace();
            }
            else
            {
                NotEditableMessage();
            }
            e.Handled = true;
        }
        #endregion

        #region Go to Definition
        private void CanExecuteGoToDefinition(object sender, CanExecuteRoutedEventArgs e)
        {
            // Defers to the active content when there is one, otherwise to the base class's own
            // answer.
            e.CanExecute = (ActiveContent != null) ? ActiveContent.CanGoToDefinition() : base.CanGoToDefinition();
            e.Handled = true;
        }

        private void ExecuteGoToDefinition(object sender, ExecutedRoutedEventArgs e)
        {
            ActiveContent?.GoToDefinition();
            e.Handled = true;
        }
        #endregion

        #region Reference Search
        /// <summary>
        /// Reference search is enabled only when the highlighted sub-expression contains a
        /// reference ID name anywhere inside it.
        /// </summary>
        private void CanExecuteReferenceSearch(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = false;
            if (ActiveContent is MathExpressionContent exprContent && exprContent.SubExpr != null)
            {
                if (exprContent.SubExpr.MathExpr.ContainsNameID(NamesReference.ID))
                {
                    e.CanExecute = true;
                }
            }
            e.Handled = true;
        }

        private void ExecuteReferenceSearch(object sender, ExecutedRoutedEventArgs e)
        {
            // The search term is the current handler's find expression.
            ReferenceSearchCommand searchCmd = new ReferenceSearchCommand(highlight.GetFindExpression());
            ProcessCommand(searchCmd);
            e.Handled = true;
        }
        #endregion

        #region Add References
        /// <summary>
        /// Enabled when any highlighted expression, or any expression inside a highlighted
        /// container, contains a ReferenceObject anywhere in its tree.
        /// </summary>
        private void CanExecuteAddDocumentReferences(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = false;
            foreach (ContentBase item in GetHighlightedItems())
            {
                if (item is MathExpressionContent exprContent && exprContent.HighlightExpression.MathExpr.ContainsNameID(NamesReference.ReferenceObject))
                {
                    e.CanExecute = true;
                    break;
                }

                if (item is ExpressionContainerContent expressionContainer)
                {
                    foreach (PositionedPaintObj innerItem in expressionContainer.ExprContainer.Expressions)
                    {
                        if (innerItem is SymExpression innerExpr && innerExpr.MathExpr.ContainsNameID(NamesReference.ReferenceObject))
                        {
                            e.CanExecute = true;
                            break;
                        }
                    }
                }
            }
            e.Handled = true;
        }

        /// <summary>
        /// Gathers reference objects from the same places CanExecuteAddDocumentReferences checks,
        /// in highlight order, and sends them all in one command.
        /// </summary>
        private void ExecuteAddDocumentReferences(object sender, ExecutedRoutedEventArgs e)
        {
            List<MathOnlyObj> referenceExprs = new List<MathOnlyObj>();
            foreach (ContentBase item in GetHighlightedItems())
            {
                if (item is MathExpressionContent exprContent)
                {
                    foreach(var expr in GetReferences(exprContent.HighlightExpression.MathExpr))
                    {
                        referenceExprs.Add(expr);
                    }   
                }

                if (item is ExpressionContainerContent containerContent)
                {
                    foreach (PositionedPaintObj innerItem in containerContent.ExprContainer.Expressions)
                    {
                        if (innerItem is SymExpression innerExpr)
                        {
                            foreach (var expr in GetReferences(innerExpr.MathExpr))
                            {
                                referenceExprs.Add(expr);
                            }
                        }
                    }
                }
            }

            AddDocumentReferencesCommand addCmd = new AddDocumentReferencesCommand(referenceExprs, DataProvider);
            ProcessCommand(addCmd);

        }

        /// <summary>
        /// Depth-first search that stops descending at a ReferenceObject. For example, in f(Ref(a),
        /// g(Ref(b))) it yields Ref(a) and then Ref(b), but a ReferenceObject nested inside another
        /// one is not yielded separately.
        /// </summary>
        private static IEnumerable<MathOnlyObj> GetReferences(MathOnlyObj expr)
        {
            if(expr.NameID == NamesReference.ReferenceObject)
            {
                yield return expr;
            }
            else
            {
                foreach(var child in expr)
                {
                    foreach(var inner in GetReferences(child))
                    {
                        yield return inner;
                    }
                }
            }
        }
        #endregion

        #endregion



        #region Render/Highlight Methods

        internal override void PreviewKeyDown(ProcessKeyGesture processGesture)
        {
            // Key handling is delegated to the current handler; its type decides what a key does
            // in each edit mode.
            highlight.PreviewKeyDown(processGesture);
        }

        internal virtual void KeyDown(ProcessKeyGesture processGesture)
        {
            highlight.KeyDown(processGesture);
        }

        internal virtual bool TextInput(ProcessCharGesture processGesture)
        {
            // The handler marks the gesture; the returned flag tells the caller whether the text
            // was used.
            highlight.TextInput(processGesture);

            return processGesture.Handled;
        }

        #endregion

        internal override void MouseMove(MouseInfo info)
        {
            highlight.ProcessMouseMove(info);
        }


        #region Window Click Events

        internal override void ProcessMouseClick(ContentClickInfo info)
        {
            // After the handler runs, a mouse-down gives this content keyboard focus, except for
            // clicks on the autocomplete list, which would otherwise take focus from the popup.
            highlight.ProcessMouseClick(info);

            if (info.Direction == ClickDirection.Down && !(info.ClickedContent is AutocompleteContent))
            {
                SetKeyboardFocus();
            }
        }

        /// <summary>
        /// This is used as a mouse up because we need to know that the user has confirmed the selection of a SymExpression.
        /// If you do it on MouseDown you may be doing drag/drop or similar. The mouse left up is for maximum feedback to the user.
        /// </summary>
        /// <param name="info"></param>
        internal override void MouseLeftUpControl(ContentClickInfo info)
        {
            // Selection is settled on mouse-up for expressions and containers. For an expression,
            // a click on a hyperlink opens it; otherwise the click leaves Name mode and toggles
            // the highlight of the sub-expression under the pointer.
            if (info.ClickedContent is PositionedContent positionedContent && !(info.ClickedContent is ExpressionContainerContent))
            {
                positionedContent.PositionedObject.ClearParentHighlight();

                if (info.ClickedContent is MathExpressionContent exprContent)
                {
                    SymExpression linkExpr = exprContent.HighlightExpression.GetHyperlink(info.ScrolledPosition);

                    if (linkExpr != null)
                    {
                        OpenLink(linkExpr.MathExpr);
                    }
                    else
                    {
                        if (EditMode == EditType.Name)
                        {
                            // Leaving Name mode redraws the previously active content and starts a
                            // new undo group for the mode change.
                            ActiveContent.SetRenderingChanged(true);
                            UpdateEditMode(EditType.Expression, true);
                        }

                        SymExpression itemClicked = exprContent.HighlightExpression.GetSubExprAtExpressionMode(info.ScrolledPosition);

                        if (itemClicked != null)
                        {
                            // A click on an already highlighted sub-expression clears it.
                            // Otherwise any highlighted ancestors are cleared first, so a
                            // sub-expression and its ancestor are not highlighted together, and
                            // the caret position is taken from the click point.
                            if (itemClicked.MathExpr.HasHighlightProperty())
                            {
                                exprContent.ClearHighlightSubExpr(itemClicked);
                                exprContent.SetRenderingChanged(true);
                            }
                            else
                            {
                                ClearParentHighlights(itemClicked.MathExpr, exprContent);
                                exprContent.AddHighlightSubExpr(itemClicked);
                                int caretPosition = itemClicked.GetCaretPosition(info.ScrolledPosition);
                                itemClicked.MathExpr.SetHighlightProperty(caretPosition);
                            }
                        }

                        // The notice updates properties and the caret X position but leaves the
                        // sub-expression and active content as they are.
                        ProcessCommand(new NotifyHighlightChange(false) { UpdateProperties = true, UpdateCaretXPos = true, UpdateSubExpr = false, UpdateActiveContent = false });
                    }
                    // Expression clicks end here and are marked handled, whether a link was opened
                    // or the highlight changed.
                    info.Handled = true;
                    return;
                }
            }
            else if (info.ClickedContent is ExpressionContainerContent containerContent)
            {
                // Container clicks toggle the container's highlight after leaving Name mode, then
                // send a notice that updates properties only.
                containerContent.PositionedObject.ClearParentHighlight();

                if (EditMode == EditType.Name)
                {
                    ActiveContent.SetRenderingChanged(true);
                    UpdateEditMode(EditType.Expression, true);
                }

                if (containerContent.HasHighlight())
                {
                    //clear the highlight
                    containerContent.ClearHighlight();
                }
                else
                {
                    //add the new highlight.
                    containerContent.SetHighlight();
                }

                ProcessCommand(new NotifyHighlightChange(false) { UpdateProperties = true });
                info.Handled = true;
            }
        }

        /// <summary>
        /// Walks from the clicked expression's parent up to the root of the highlight expression
        /// and clears every ancestor that carries a highlight property.
        /// </summary>
        protected static void ClearParentHighlights(MathOnlyObj clickedExpr, MathExpressionContent exprContent)
        {
            MathOnlyObj testExpr = exprContent.HighlightExpression.MathExpr.Parent(clickedExpr);

            while (testExpr != null)
            {
                if (testExpr.HasHighlightProperty())
                {
                    testExpr.ClearHighlight();
                }
                testExpr = exprContent.HighlightExpression.MathExpr.Parent(testExpr);
            }
        }

        #endregion // End of Window Clicks

        /// <summary>
        /// Base content has no hit testing by point; derived contents override this.
        /// </summary>
        internal virtual PositionedPaintObj GetContentAt(Point startPoint)
        {
            return null;
        }
    }
}
