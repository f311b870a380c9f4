/*
 * Shared behaviour for editable module views. Each module owns a caret, a math properties panel
 * and a text toolbar; the constructor creates the panel and toolbar, and Shutdown and Disconnect
 * release them before the base class. The zoom commands and Ctrl+mouse-wheel step ZoomSetting
 * through UICommon.ZoomSettings, update the shared ScaleTransform and rescale the scroll offsets.
 * Completed commands decide when the properties panel, toolbar and status text are refreshed, and
 * properties updates are queued on the dispatcher. Focus loss, key presses and clicks close the
 * toolbar popups before the base handling runs.
 */
using Pelvetro.DataController;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Pelvetro.Engine;
using Pelvetro.VisualDisplay;

namespace Pelvetro.WPF
{
    public abstract class ModuleContentBase : EditableContentBase
    {
        private readonly CaretDisplayObj caret = new CaretDisplayObj();

        /// <summary>
        /// Created by the constructor. PropertiesData and ToolbarData cast these objects'
        /// ViewModel, so they throw if the view models are of other types.
        /// </summary>
        protected MathPropertiesContent propertiesContent;
        protected TextEditToolbarContent toolbarContent;

        protected abstract void RebuildDisplay();

        /// <summary>
        /// Zoom percentage, where 100 means the Zoom transform is 1:1. Only the zoom commands
        /// change it, and only to values taken from UICommon.ZoomSettings.
        /// </summary>
        public int ZoomSetting { get; private set; } = 100;

        /// <summary>
        /// One transform instance is kept for the module's life. Zooming changes its ScaleX and
        /// ScaleY instead of replacing it, so anything holding this instance sees the new scale.
        /// </summary>
        public ScaleTransform Zoom { get; private set; } = new ScaleTransform(1, 1);

        public override CaretDisplayObj Caret => caret;

        public MathPropertiesViewModel PropertiesData => ((MathPropertiesViewModel)propertiesContent.ViewModel);

        public TextEditToolbarViewModel ToolbarData => ((TextEditToolbarViewModel)toolbarContent.ViewModel);

        public virtual string ToolTip
        {
            get { return "test"; }
        }

        public ModuleContentBase(MemberContainer container, IDataProvider dataProvider, ContentBase parentContent)
            : base(container, dataProvider, parentContent)
        {
            // The properties panel is created with no parent content, while the toolbar is given
            // this module.
            propertiesContent = new MathPropertiesContent(dataProvider, null);
            toolbarContent = new TextEditToolbarContent(this);
        }

        public virtual System.Windows.Documents.DocumentPaginator Print(Size pageSize)
        {
            return null;
        }

        public override void Shutdown()
        {
            caret.Shutdown();
            propertiesContent.Shutdown();
            toolbarContent.Shutdown();
            base.Shutdown();
        }

        #region Commands

        /// <summary>
        /// Adds the properties toggle and the two zoom commands to the bindings from the base
        /// class.
        /// </summary>
        internal override CommandBindingCollection SetupCommands()
        {
            var bindings = base.SetupCommands();
            bindings.Add(new CommandBinding(CommandList.PropertiesShowCommand, ExecuteMathPropertiesShow));
            bindings.Add(new CommandBinding(CommandList.ZoomOutCommand, ExecuteZoomOut));
            bindings.Add(new CommandBinding(CommandList.ZoomInCommand, ExecuteZoomIn));
            return bindings;
        }

        /// <summary>
        /// Scans the settings in ascending order and picks the smallest one above the current
        /// value. Example: with settings 50, 75, 100, 150, 200 and ZoomSetting 100, the new setting
        /// is 150 and the scale is 1.5, and a scroll offset of 400 becomes 400 * 150 / 100 = 600.
        /// At the largest setting nothing matches, ZoomSetting stays unchanged and nothing else
        /// runs.
        /// </summary>
        public void ExecuteZoomIn(object sender, ExecutedRoutedEventArgs e)
        {
            // Holds the previous zoom, used to detect a change and as the divisor when the scroll
            // offsets are rescaled.
            int relativeZoom = ZoomSetting;

            foreach (int setting in UICommon.ZoomSettings.OrderBy(item => item))
            {
                if (setting > ZoomSetting)
                {
                    ZoomSetting = setting;
                    break;
                }
            }

            if (ZoomSetting != relativeZoom)
            {
                double zoom = ((double)ZoomSetting) / 100;
                this.Zoom.ScaleX = zoom;
                this.Zoom.ScaleY = zoom;

                // The scroller is adjusted only when the view model is an EditableViewModelBase
                // with a scroller attached.
                var documentViewModel = ViewModel as EditableViewModelBase;
                if (documentViewModel != null && documentViewModel.Scroller != null)
                {
                    documentViewModel.Scroller.ScrollToHorizontalOffset(ScrollOffsetHorizontal * ZoomSetting / relativeZoom);
                    documentViewModel.Scroller.ScrollToVerticalOffset(ScrollOffsetVertical * ZoomSetting / relativeZoom);
                }

                // The toolbar is refreshed only when the zoom actually changed.
                toolbarContent.Update();
            }
        }

        /// <summary>
        /// Unlike zoom in, this scans the settings in their stored order and takes the first value
        /// below the current one, so the lower step chosen depends on how UICommon.ZoomSettings is
        /// ordered. With no smaller entry, nothing changes.
        /// </summary>
        public void ExecuteZoomOut(object sender, ExecutedRoutedEventArgs e)
        {
            int relativeZoom = ZoomSetting;

            foreach (int setting in UICommon.ZoomSettings)
            {
                if (setting < ZoomSetting)
                {
                    ZoomSetting = setting;
                    break;
                }
            }

            if (ZoomSetting != relativeZoom)
            {
                double zoom = ((double)ZoomSetting) / 100;
                this.Zoom.ScaleX = zoom;
                this.Zoom.ScaleY = zoom;

                var documentViewModel = ViewModel as EditableViewModelBase;
                if (documentViewModel != null && documentViewModel.Scroller != null)
                {
                    documentViewModel.Scroller.ScrollToHorizontalOffset(ScrollOffsetHorizontal * ZoomSetting / relativeZoom);
                    documentViewModel.Scroller.ScrollToVerticalOffset(ScrollOffsetVertical * ZoomSetting / relativeZoom);
                }

                toolbarContent.Update();
            }
        }

        #endregion Commands

        #region Command complete methods

        //#############################################################################
        public override void CommandComplete(IActionCommand command)
        {
            base.CommandComplete(command);

            // The base handling runs first, then the command type decides what is refreshed.
            switch (command.Command)
            {
                // A highlight change refreshes the properties panel and re-raises StatusText, so
                // bindings read GetStatusBarText again.
                case ActionCommandType.NotifyHighlightChange:
                    UpdateProperties();
                    ViewModel.OnPropertyChanged(nameof(ModuleViewModelBase.StatusText));
                    break;

                // Edit commands refresh the properties panel and toolbar only when the command
                // object is a DocumentReplaceExpression; other commands of these types cause no
                // refresh.
                case ActionCommandType.ReplaceExpression:
                case ActionCommandType.InsertList:
                case ActionCommandType.TextDelete:
                case ActionCommandType.NameDelete:
                case ActionCommandType.TextInsert:
                case ActionCommandType.ReplaceExpr:
                    if (command is DocumentReplaceExpression)
                    {
                        UpdateProperties();
                        toolbarContent.Update();
                    }

                    break;
                // A keyboard focus change only re-raises the status text.
                case ActionCommandType.NotifyKeyboardFocus:
                    ViewModel?.OnPropertyChanged(nameof(ModuleViewModelBase.StatusText));
                    break;
                default:
                    break;
            }

            // This check uses the runtime type, separately from the switch. A
            // NotifyHighlightChange with its UpdateProperties flag set also refreshes the toolbar,
            // and it can queue a second properties update after the one above.
            if (command is NotifyHighlightChange notifyHighlightChange && notifyHighlightChange.UpdateProperties && ViewModel != null)
            {
                UpdateProperties();
                toolbarContent.Update();
            }
        }

        public override void ExternalCommandComplete(IActionCommand command)
        {
            // The properties panel is refreshed when a build reports Completed, before the base
            // class handles the command.
            if (command is NotifyBuildProgressCommand notifyBuildProgressCommand &&
                notifyBuildProgressCommand.BuildStatus == BuildProgress.Completed)
                UpdateProperties();
            base.ExternalCommandComplete(command);
        }

        protected override void RedrawChanged(HashSet<int> changedNames)
        {
            // When the module's notation ID is among the changed names, the whole window is
            // refreshed instead of the base class's per-name redraw.
            if (changedNames.Contains(NotationID))
                RefreshWindow();
            else
                base.RedrawChanged(changedNames);
        }

        #endregion Command complete methods

        #region Shutdown methods

        internal override void Disconnect()
        {
            propertiesContent.Disconnect();
            toolbarContent.Disconnect();
            base.Disconnect();
        }

        #endregion Shutdown methods

        protected void UpdateProperties()
        {
            // Queued at Background priority, so it runs after pending input and render work.
            // ActiveContent is read when the callback runs, not when it is queued. When there is
            // no current Application, nothing is queued.
            Application.Current?.Dispatcher.BeginInvoke(DispatcherPriority.Background,
                new Action(() => propertiesContent.Update(ActiveContent)));
        }

        /// <summary>
        /// Yields an empty sequence by default.
        /// </summary>
        internal virtual IEnumerable<MathExpressionContent> GetNextItem(ContentBase? previousItem)
        {
            yield break;
        }

        #region Command execute methods

        /// <summary>
        /// Builds the status line from six fields: the root type (Library when the owning container
        /// is a library, otherwise Document), the owner document name, the module type by runtime
        /// class, the notation name, the edit mode and the link-list tooltip path. Returns an empty
        /// string when no document is loaded.
        /// </summary>
        public string GetStatusBarText()
        {
            if (DataProvider.Doc == null)
                return string.Empty;

            string notationName = MathCommon.NameList.GetName(NotationID);
            MemberContainer? container = DataProvider.Doc.ActiveLinkList.Owner(Container);
            string rootType = "Document";
            if (container != null && container.MemberType == MemberType.Library)
                rootType = "Library";
            string moduleType = "None";
            // The types are checked in this order, and a module matching none of the three shows
            // None.
            if (this is DocumentModuleContent)
                moduleType = "Document";
            else if (this is UnitTestContent)
                moduleType = "Unit tests";
            else if (this is ObjectModuleContent)
                moduleType = "Object module";
            string editMode = "Expression";
            if (EditMode == EditType.Text)
                editMode = "Text";
            string docPath = DataProvider.Doc.ActiveLinkList.BuildToolTip(Container.ID);
            var moduleInfoFormat = "{0}:  {1}        Module type:  {2}        Notation:  {3}        Edit mode:  {4}        Module path:  {5}";
            // Document modules use the same format with a trailing Drag mode: label, which has no
            // placeholder of its own.
            if (this is DocumentModuleContent)
                moduleInfoFormat =
                    "{0}:  {1}        Module type:  {2}        Notation:  {3}        Edit mode:  {4}        Module path:  {5}        Drag mode:";
            return string.Format(moduleInfoFormat, rootType, DataProvider.GetOwnerDocumentName(Container), moduleType,
                notationName, editMode, docPath);
        }

        internal void ExecuteMathPropertiesShow(object sender, ExecutedRoutedEventArgs e)
        {
            // The cast throws if View does not implement IPropertiesView. Marking the event
            // handled stops it from routing further.
            var view = (IPropertiesView)View;
            view.PropertiesVisible = !view.PropertiesVisible;

            e.Handled = true;
        }

        #endregion Command execute methods

        #region Event handlers

        internal override void LostFocus(object sender, RoutedEventArgs e)
        {
            // Closes any open autocomplete and the toolbar popups before the base focus handling.
            if (AutoComplete.IsOpen)
                AutoComplete.Close();

            toolbarContent.ClosePopups();

            base.LostFocus(sender, e);
        }

        internal override void LostKeyboardFocus(object sender, RoutedEventArgs e)
        {
            if (AutoComplete.IsOpen)
                AutoComplete.Close();

            toolbarContent.ClosePopups();

            base.LostKeyboardFocus(sender, e);
        }

        internal override void PreviewKeyDown(ProcessKeyGesture processGesture)
        {
            // Every key press closes the toolbar popups first.
            toolbarContent.ClosePopups();

            base.PreviewKeyDown(processGesture);
        }
        #endregion Event handlers

        #region Mouse handling

        //#############################################################################

        internal override void ProcessMouseClick(ContentClickInfo info)
        {
            toolbarContent.ClosePopups();
            base.ProcessMouseClick(info);
        }


        //#############################################################################

        internal override void ProcessPreviewMouseClick(ContentClickInfo info)
        {
            // Popups are also closed in the preview pass, before the base click handling.
            toolbarContent.ClosePopups();
            base.ProcessPreviewMouseClick(info);
        }

        #endregion Mouse handling

        //#############################################################################

        internal override void MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // With Ctrl held, each wheel event zooms one step, in for a positive Delta and out
            // otherwise, and the event is consumed. The zoom methods do not read their event
            // arguments, so null is passed. Without Ctrl the event is left unhandled here.
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                if (e.Delta > 0)
                    ExecuteZoomIn(sender, null);
                else
                    ExecuteZoomOut(sender, null);

                e.Handled = true;
            }
        }
    }
}
