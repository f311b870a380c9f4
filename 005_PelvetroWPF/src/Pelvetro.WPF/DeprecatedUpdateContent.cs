/*
 * Shows the deprecated results of the last build through a FindAndReplaceResultsContent in Find
 * mode. The list is refreshed when a build-completed notification arrives and when the
 * ResumeLastFileCommand binding runs; the view model exposes that binding as SearchCommand.
 * Rendering and shutdown are passed on to Results.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using Pelvetro.DataController;
using Pelvetro.Engine;

namespace Pelvetro.WPF
{
    /// <summary>
    /// The Deprecated Update pane: lists the expressions that the last build updated or renamed because they used
    /// deprecated objects (MathCommon.DeprecatedData.DeprecatedResults, filled by the deprecated validators), to go to them.
    /// </summary>
    public class DeprecatedUpdateContent : ModuleContentBase
    {
        public FindAndReplaceResultsContent Results { get; }

        public DeprecatedUpdateContent(IDataProvider dataProvider)
            : base(null, dataProvider, null)
        {
            Results = new FindAndReplaceResultsContent(this, dataProvider);
            Results.Mode = FindReplaceMode.Find;
            ViewModel = new DeprecatedUpdateViewModel(this);
        }

        /// <summary>
        /// Shows the deprecated objects found by the last build.
        /// </summary>
        public void ShowDeprecatedResults()
        {
            // StartSearch runs before the results are handed over. The new List copies the current
            // DeprecatedResults, so later changes to that collection do not alter what is shown.
            Results.StartSearch();
            Results.DisplaySearchResults(FindReplaceMode.Find, new List<FindItem>(MathCommon.DeprecatedData.DeprecatedResults));
        }

        protected override void RebuildDisplay()
        {
            Results.UpdateRendering();
        }

        public override void UpdateRendering()
        {
            Results.UpdateRendering();
        }

        public override void ExternalCommandComplete(IActionCommand command)
        {
            // The base class handles the command first, then this pane does its own refresh.
            base.ExternalCommandComplete(command);
            // Starting and InProgress notifications are ignored, so the list changes only once a
            // build has finished.
            if (command is NotifyBuildProgressCommand buildProgress && buildProgress.BuildStatus == BuildProgress.Completed)
            {
                ShowDeprecatedResults();
            }
        }

        public override void Shutdown()
        {
            // The nested results content is shut down before this content's own shutdown.
            Results.Shutdown();
            base.Shutdown();
        }

        internal override CommandBindingCollection SetupCommands()
        {
            CommandBindingCollection bindings = base.SetupCommands();
            // ResumeLastFileCommand is reused as this pane's refresh command.
            bindings.Add(new CommandBinding(CommandList.ResumeLastFileCommand, ExecuteSearch));
            return bindings;
        }

        private void ExecuteSearch(object sender, ExecutedRoutedEventArgs e)
        {
            ShowDeprecatedResults();
            e.Handled = true;
        }
    }

    public class DeprecatedUpdateViewModel : KeyViewModelBase
    {
        private readonly DeprecatedUpdateContent content;
        public override ContentBase Content { get { return content; } }

        public RoutedUICommand SearchCommand { get { return CommandList.ResumeLastFileCommand; } }
        public ViewModelBase Results { get { return content.Results.ViewModel; } }

        public override FrameworkElement KeyboardFocusedControl
        {
            // The pane's view itself takes keyboard focus, so the command bindings apply while it
            // is active.
            get { return View; }
        }

        public DeprecatedUpdateViewModel(DeprecatedUpdateContent content)
        {
            this.content = content;
        }
    }
}
