/*
 * Base for editable module content that owns a caret, a properties-panel content and a text-edit
 * toolbar content, and keeps them in step with the document. Command notifications from the data
 * layer decide when to refresh the properties panel, the toolbar or the status bar text. Property
 * refreshes are posted to the WPF dispatcher at Background priority rather than run inline. Focus
 * loss, key presses and mouse clicks first close toolbar popups, and focus loss also closes the
 * autocomplete, before base handling runs. Shutdown and Disconnect reach the owned parts before
 * the base class.
 */
namespace Zenlavik.WPF
{
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Documents;

    using Zenlavik.DataController;
    using Zenlavik.Engine;
    using Zenlavik.VisualDisplay;

    using Xceed.Wpf.Toolkit;

    public abstract class ModuleContentBase : EditableContentBase
    {
        #region Private Fields

        /// <summary>
        /// Created with the content, returned by the Caret override, and shut down together with
        /// it.
        /// </summary>
        private readonly CaretDisplayObj caret = new CaretDisplayObj();

        protected MathPropertiesContent propertiesContent;

        protected TextEditToolbarContent toolbarContent;

        protected abstract void RebuildDisplay();

        #endregion

        #region Public Properties

        public override CaretDisplayObj Caret
        {
            get
            {
                return this.caret;
            }
        }

        /// <summary>
        /// The casts require the owned contents' ViewModel objects to be of these types.
        /// </summary>
        public MathPropertiesViewModel PropertiesData => (MathPropertiesViewModel)this.propertiesContent.ViewModel;

        public TextEditToolbarViewModel ToolbarData => (TextEditToolbarViewModel)this.toolbarContent.ViewModel;

        public virtual string ToolTip => "test";

        #endregion

        #region Public Constructor
        public ModuleContentBase(MemberContainer container, IDataProvider dataProvider, ContentBase parentContent)
            : base(container, dataProvider, parentContent)
        {
            // The properties content is created with no parent content; the dispatcher callback
            // below refreshes it from ActiveContent.
            this.propertiesContent = new MathPropertiesContent(dataProvider, null);
            // The toolbar receives this content as its owner.
            this.toolbarContent = new TextEditToolbarContent(this);
        }

        #endregion

        #region Public Methods

        public virtual DocumentPaginator Print(Size pageSize)
        {
            return null;
        }

        #endregion Public Methods

        #region Internal methods

        public override void Shutdown()
        {
            // Owned parts are shut down before the base class's own Shutdown runs.
            this.caret.Shutdown();
            this.propertiesContent.Shutdown();
            this.toolbarContent.Shutdown();
            base.Shutdown();
        }

        #endregion

        #region Input Commands

        internal override System.Windows.Input.CommandBindingCollection SetupCommands()
        {
            var commandBindings = base.SetupCommands();

            // Adds the properties-panel toggle to the bindings produced by the base class.
            commandBindings.Add(new System.Windows.Input.CommandBinding(
                CommandList.PropertiesShowCommand,
                ExecuteMathPropertiesShow));

            return commandBindings;
        }

        #endregion

        #region Notify methods

        /// <inheritdoc cref="EditableContentBase.CommandComplete"/>
        public override void CommandComplete(IActionCommand command)
        {
            base.CommandComplete(command);
            // Adding a library, object module or unit test refreshes both the properties and the
            // status text. Link or object changes refresh the properties and toolbar, but only
            // when the command is a DocumentReplaceExpression. Colour caching and highlight-type
            // notices refresh only the status text.
            switch (command.Command)
            {
                case ActionCommandType.NotifyAddLibrary:
                case ActionCommandType.NotifyAddObjectModule:
                case ActionCommandType.NotifyAddUnitTest:
                    this.UpdateProperties();
                    this.ViewModel?.OnPropertyChanged("StatusText");
                    break;

                case ActionCommandType.LinkNoFile:
                case ActionCommandType.ObjectUnlink:
                case ActionCommandType.ObjectAdd:
                case ActionCommandType.ObjectDelete:
                    if (command is DocumentReplaceExpression)
                    {
                        this.UpdateProperties();
                        this.toolbarContent.Update();
                    }

                    break;

                case ActionCommandType.DrawColorCached:
                case ActionCommandType.NotifyHighlightType:
                    this.ViewModel?.OnPropertyChanged("StatusText");
                    break;
            }

            // Runs after the switch and independently of it, so a highlight change flagged with
            // UpdateProperties refreshes the panel and toolbar only while a view model is
            // attached.
            if (command is NotifyHighlightChange updateCommands &&
                updateCommands.UpdateProperties &&
                this.ViewModel != null)
            {
                this.UpdateProperties();
                this.toolbarContent.Update();
            }
        }

        /// <inheritdoc cref="EditableContentBase.ExternalCommandComplete"/>
        public override void ExternalCommandComplete(IActionCommand command)
        {
            if (command is NotifyBuildProgressCommand buildCommand)
            {
                // Only the Build stage of a build progress notice triggers a refresh; other stages
                // go straight to the base.
                if (buildCommand.BuildStatus == BuildProgress.Build)
                {
                    this.UpdateProperties();
                }
            }

            base.ExternalCommandComplete(command);
        }

        /// <inheritdoc cref="IMemberViewer.RedrawChanged"/> 
        /// <summary>
        /// This member of the module is changing.
        /// </summary>
        protected override void RedrawChanged(HashSet<int> changedNames)
        {
            // A change to this module's own notation name redraws the whole window instead of
            // doing the base class's per-member redraw.
            if (changedNames.Contains(this.NotationID))
            {
                this.RefreshWindow();
            }
            else
            {
                base.RedrawChanged(changedNames);
            }
        }

        #endregion Notify Methods

        #region Internal Disconnect 

        internal override void Disconnect()
        {
            this.propertiesContent.Disconnect();
            this.toolbarContent.Disconnect();
            base.Disconnect();
        }

        #endregion

        #region Update Methods

        protected void UpdateProperties()
        {
            // Posting at Background priority lets pending input and rendering run first; with no
            // current Application, nothing is scheduled.
            System.Windows.Application.Current?.Dispatcher.BeginInvoke(
                System.Windows.Threading.DispatcherPriority.Background, (System.Action)this
                    .UpdateMathPropertiesContentCallback);
        }

        /// <returns>
        /// The following expression/autocomplete expression items.
        /// </returns>
        internal virtual IEnumerable<MathExpressionContent> GetNextItem(ContentBase previousItem)
        {
            // The default yields no items; derived modules supply the expressions that follow
            // previousItem.
            yield break;
        }
        #endregion // Update Methods

        #region Public methods

        public string GetStatusBarText()
        {
            // Without an open document the status bar text is empty.
            if (this.DataProvider.Doc == null)
            {
                return string.Empty;
            }

            var notationName = MathCommon.NameList.GetName(this.NotationID);
            var link = this.DataProvider.Doc.ActiveLinkList.Owner(this.container);
            string containerName = "Document";
            // The container is labelled "Library" only when its owning link is a library member,
            // and "Document" otherwise.
            if (link != null && link.MemberType == MemberType.Library)
            {
                containerName = "Library";
            }

            var type = "None";
            // For example, a DocumentModuleContent in a library in text mode gives "Library:
            // <owner name>        Module type:  Document        Notation:  <notation>        Edit
            // mode:  Text        Drag mode:", and any other module kind reads "None".
            switch (this)
            {
                case DocumentModuleContent _:
                    type = "Document";
                    break;
                case UnitTestContent _:
                    type = "Unit tests";
                    break;
                case ObjectModuleContent _:
                    type = "Object module";
                    break;
            }

            var editMode = "Expression";
            if (this.EditMode == EditType.Text)
            {
                editMode = "Text";
            }

            var statusBarFormat = "{0}:  {1}        Module type:  {2}        Notation:  {3}        Edit mode:  {4}";
            if (this is DocumentModuleContent)
            {
                statusBarFormat = "{0}:  {1}        Module type:  {2}        Notation:  {3}        Edit mode:  {4}        Drag mode:";
            }

            return string.Format(statusBarFormat, containerName,
                this.DataProvider.GetOwnerDocumentName(this.Container), type,
                notationName, editMode);
        }

        #endregion

        #region Input Command Methods

        internal void ExecuteMathPropertiesShow(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            // The cast requires the attached view to implement IPropertiesView; each execution
            // flips visibility and marks the command handled.
            var properties = (IPropertiesView)this.View;
            properties.PropertiesVisible = !properties.PropertiesVisible;
            e.Handled = true;
        }

        #endregion


        #region Popup and AutoComplete Cleanup

        internal override void LostFocus(object sender, RoutedEventArgs e)
        {
            // Closing the autocomplete and toolbar popups before the base handler keeps them from
            // staying open over a window that no longer has focus.
            if (this.AutoComplete.IsOpen)
            {
                this.AutoComplete.Close();
            }

            this.toolbarContent.ClosePopups();
            base.LostFocus(sender, e);
        }

        internal override void LostKeyboardFocus(object sender, RoutedEventArgs e)
        {
            if (this.AutoComplete.IsOpen)
            {
                this.AutoComplete.Close();
            }

            this.toolbarContent.ClosePopups();

            base.LostKeyboardFocus(sender, e);
        }

        internal override void PreviewKeyDown(ProcessKeyGesture processGesture)
        {
            // Any key press closes toolbar popups before the gesture is processed.
            this.toolbarContent.ClosePopups();

            base.PreviewKeyDown(processGesture);
        }

        internal override void ProcessMouseClick(ContentClickInfo info)
        {
            this.toolbarContent.ClosePopups();
            base.ProcessMouseClick(info);
        }

        internal override void ProcessPreviewMouseClick(ContentClickInfo info)
        {
            // Popups are closed on the preview click too, before the base handler sees it.
            this.toolbarContent.ClosePopups();

            base.ProcessPreviewMouseClick(info);
        }

        #endregion Popup Cleanup

        #region Private Methods

        /// <summary>
        /// Updates the properties display with the selected expression information.
        /// </summary>
        private void UpdateMathPropertiesContentCallback()
        {
                // Runs later on the dispatcher, so it reads ActiveContent as it is when the
                // callback runs, not when UpdateProperties was called.
                this.propertiesContent.Update(this.ActiveContent);
        }

        #endregion
    }
}
