/*
 * Holds the find-and-replace results pane and turns a background search into a tree of result
 * nodes. StartSearch creates the shared Canceler and shows a "(Searching...)" line. RunSearch
 * queues a FindAndReplaceTask on the system queue, and that task later posts DisplaySearchResults
 * to the UI context. DisplaySearchResults groups the FindItems into document, container and
 * expression nodes. The cancelSearch field marks a search as running: StartSearch must set it
 * before RunSearch or DisplaySearchResults, and DisplaySearchResults clears it in its finally
 * block. Routed commands let the user check, uncheck, replace or clear results; replacements go
 * through ProcessCommand to the data provider, and RemoveReplaced then prunes every node whose
 * items were replaced.
 */
using Zenlavik.DataController;
using Zenlavik.Engine;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace Zenlavik.WPF
{
    public class FindAndReplaceResultsContent : ContentBase
    {
        /// <summary>
        /// Non-null from StartSearch until DisplaySearchResults finishes, which is exactly what
        /// SearchInProgess reports. The same Canceler instance is handed to the task, so
        /// CancelSearch reaches the running search.
        /// </summary>
        private Canceler cancelSearch;
        public bool SearchInProgess
        {
            get
            {
                return cancelSearch != null;
            }
        }

        public FindAndReplaceStatus Status = FindAndReplaceStatus.Find;

        FindReplaceMode mode;
        /// <summary>
        /// The setter pushes the mode into every top-level node, and FindResultsItemContent.Mode
        /// carries it further down the tree. The view model computes ReplaceBtnVisibility from
        /// Mode, so it has to be told when Mode changes.
        /// </summary>
        public FindReplaceMode Mode
        {
            get
            {
                return mode;
            }
            set
            {
                this.mode = value;
                foreach (FindResultsItemDocument item in items)
                {
                    item.Mode = mode;
                }
                ViewModel.OnPropertyChanged("ReplaceBtnVisibility");
            }
        }
        private readonly IDataProvider dataProvider;
        public override IDataProvider DataProvider { get { return dataProvider; } }
        /// <summary>
        /// The results pane is never edited directly; changes reach the document only through
        /// commands sent to the data provider.
        /// </summary>
        public override EditType EditMode { get { return EditType.AllReadOnly; } }

        /// <summary>
        /// Top-level document nodes, each paired with its view model; Items exposes only the view
        /// models for binding.
        /// </summary>
        protected ViewModelList<FindResultsDocumentViewModel, FindResultsItemDocument> items;
        public ObservableCollection<FindResultsDocumentViewModel> Items { get { return items.Items; } }

        /// <summary>
        /// Stays null until SetContainer is called; UpdateCommand stamps whatever value is here
        /// onto outgoing container commands.
        /// </summary>
        private MemberContainer container = null;
        public override MemberContainer Container { get { return container; } }
        internal void SetContainer(MemberContainer findReplaceContainer)
        {
            container = findReplaceContainer;
        }

        /// <summary>
        /// Set by the view model whenever the tree selection changes; ActiveContent returns it so
        /// the GoTo commands act on the node the user picked.
        /// </summary>
        public FindResultsItemContent ActiveItem = null;

        public override ContentBase ActiveContent
        {
            get
            {
                return ActiveItem;
            }
        }

        /// <summary>
        /// True as soon as any top-level node reports that its rendering changed.
        /// </summary>
        public override bool RenderingChanged { get { return items.FirstOrDefault(item => item.RenderingChanged) != null; } }

        public FindAndReplaceResultsContent(ModuleContentBase parent, IDataProvider dataProvider) : base(parent)
        {
            this.dataProvider = dataProvider;
            this.dataProvider.AddCommandProcessor(this);
            items = new ViewModelList<FindResultsDocumentViewModel, FindResultsItemDocument>();
            ViewModel = new FindAndReplaceResultsViewModel(this);
        }

        /// <summary>
        /// Child nodes are shut down before the base content.
        /// </summary>
        public override void Shutdown()
        {
            items.Shutdown();
            base.Shutdown();
        }

        public override void UpdateRendering()
        {
            foreach (FindResultsItemDocument item in items)
            {
                item.UpdateRendering();
            }
        }

        public override MathOnlyObj BuildModuleSettings()
        {
            return new MathOnlyObj(NamesCode.List);
        }

        /// <summary>
        /// Does nothing when no search is running. A cancel is seen by BuildSearchResults on each
        /// item and by DisplaySearchResults when it picks its placeholder text.
        /// </summary>
        public void CancelSearch()
        {
            cancelSearch?.Cancel();
        }

        /// <summary>
        /// Must run before RunSearch, because RunSearch passes cancelSearch to the task. Any
        /// earlier results are replaced by the placeholder line.
        /// </summary>
        public void StartSearch()
        {
            cancelSearch = new Canceler(null);
            Clear();
            items.Add(new FindResultsText("(Searching...)", this));
        }

        /// <summary>
        /// Mode is read now, when the task is queued, so a later change to Mode does not affect
        /// this search.
        /// </summary>
        internal void RunSearch(MathOnlyObj findExpr, MathOnlyObj replaceExpr, FindType whichFind, FindIncludeType whichInclude)
        {
            FindAndReplaceTask task = new FindAndReplaceTask(this, findExpr, replaceExpr, whichFind, whichInclude, Mode, DataProvider, cancelSearch);
            task.QueueTask(ThreadedTaskProcessorQueue.System);
        }

        /// <summary>
        /// Called through the task's posted UpdateUI. There are three outcomes. No results and
        /// canceled shows "(Canceled)". No results shows "(None)". Otherwise the documents are
        /// listed, with "(Canceled)" appended if the search was stopped partway.
        /// </summary>
        internal void DisplaySearchResults(FindReplaceMode mode, IEnumerable<FindItem> results)
        {
            try
            {
                Clear();
                List<FindResultsItemDocument> searchResults = BuildSearchResults(mode, results);
                if (searchResults.Count == 0)
                {
                    if (cancelSearch.Canceled)
                    {
                        items.Add(new FindResultsText("(Canceled)", this));
                    }
                    else
                    {
                        items.Add(new FindResultsText("(None)", this));
                    }
                }
                else
                {
                    // Documents are ordered by the library containers in reverse. For containers
                    // A, B, C the order is C, B, A, and only those with results are shown. A
                    // result document whose OwnerId is not in this list is not added.
                    var containerIds = dataProvider.GetLibraryContainers().Reverse().Select(c => c.ID).ToList();
                    foreach (var nxtDocId in containerIds)
                    {
                        FindResultsItemDocument nxtItem = searchResults.FirstOrDefault(d => d.OwnerId == nxtDocId);
                        if (nxtItem != null)
                        {
                            items.Add(nxtItem);
                        }
                    }
                    if (cancelSearch.Canceled)
                    {
                        items.Add(new FindResultsText("(Canceled)", this));
                    }
                }
            }
            finally
            {
                // In the finally block, so SearchInProgess goes false even if building the results
                // throws.
                cancelSearch = null;
            }
            // Outside the finally block, so this notification is raised only when the try block
            // completed without throwing.
            ParentContent.ViewModel.OnPropertyChanged("SearchButtonText");
        }

        /// <summary>
        /// Walks the results in order. Consecutive results in the same container share one
        /// container node, and each owner gets one document node. If Doc is null it returns an
        /// empty list, which the caller shows as "(None)" or "(Canceled)".
        /// </summary>
        private List<FindResultsItemDocument> BuildSearchResults(FindReplaceMode mode, IEnumerable<FindItem> results)
        {
            FindResultsItemContainer previousItem = null;
            FindResultsItemDocument docItem = null;
            List<FindResultsItemDocument> findResults = new List<FindResultsItemDocument>();

            if (dataProvider.Doc != null)
            {
                var linkStack = dataProvider.Doc.ActiveLinkList.GetSingleNode(MemberType.Library);
                MemberContainer node = linkStack.Child;
                int totalFound = 0;
                foreach (FindItem nxt in results)
                {
                    // Checked before each item; results gathered before the cancel are kept and
                    // displayed.
                    if (cancelSearch.Canceled)
                    {
                        break;
                    }
                    // Removes any earlier highlight from the found expression;
                    // FindResultsItemExpression.SetSelected sets a fresh one when the row is
                    // selected.
                    nxt.Expression.ClearHighlight();
                    totalFound++;
                    MemberContainer container = dataProvider.Doc.ActiveLinkList.Get(nxt.ContainerID);
                    // A result whose ContainerID no longer resolves in ActiveLinkList is counted
                    // but not shown.
                    if (container != null)
                    {
                        // A new container node is made only when the container differs from the
                        // previous result's. Containers arriving as X, X, Y, X produce nodes X(2),
                        // Y(1), X(1).
                        if ((previousItem == null) || (container != previousItem.Container))
                        {
                            MemberContainer owner = dataProvider.Doc.ActiveLinkList.Owner(container);
                            // The current document node is reused when the owner matches.
                            // Otherwise the list is searched before a new node is created, so each
                            // owner ID gets one document node.
                            if ((docItem == null) || (owner.ID != docItem.OwnerId))
                            {
                                docItem = findResults.FirstOrDefault(dItem => dItem.OwnerId == owner.ID);
                                if (docItem == null)
                                {
                                    docItem = new FindResultsItemDocument(owner, owner.ID, mode, this);
                                    findResults.Add(docItem);
                                }
                            }
                            previousItem = new FindResultsItemContainer(container, mode, docItem);
                            docItem.Add(previousItem);
                        }
                        FindResultsItemExpression resultsItem = new FindResultsItemExpression(nxt, mode, previousItem);
                        previousItem.Add(resultsItem);
                    }
                }
            }
            return findResults;
        }

        /// <summary>
        /// Clears ActiveItem too, so a GoTo command cannot act on a node that is no longer in the
        /// tree.
        /// </summary>
        internal void Clear()
        {
            ActiveItem = null;
            items.Clear();
        }

        /// <summary>
        /// Each document first prunes its own replaced descendants. Documents left fully removed
        /// are collected and dropped afterwards, because the collection cannot change while it is
        /// being enumerated. The rest refresh, and an empty list gets "(None)".
        /// </summary>
        private void RemoveReplaced()
        {
            List<FindResultsItemDocument> removeResults = new List<FindResultsItemDocument>();
            foreach (FindResultsItemDocument item in items)
            {
                item.RemoveReplaced();
                if (item.Removed)
                {
                    removeResults.Add(item);
                }
            }
            foreach (FindResultsItemDocument nxt in removeResults)
            {
                items.Remove(nxt);
                nxt.Shutdown();
            }
            foreach (FindResultsItemDocument nxt in items)
            {
                nxt.Update();
            }
            if (items.Count == 0)
            {
                items.Add(new FindResultsText("(None)", this));
            }
            ViewModel.OnPropertyChanged("Items");
        }

        /// <summary>
        /// After a find-and-replace command completes elsewhere, every document refreshes its name,
        /// count and checkbox state.
        /// </summary>
        public override void ExternalCommandComplete(IActionCommand command)
        {
            if (command.Command == ActionCommandType.ExprFindAndReplace)
            {
                foreach (FindResultsItemDocument item in items)
                {
                    item.Update();
                }
            }
            base.ExternalCommandComplete(command);
        }

        /// <summary>
        /// After the base update, any container command is given this pane's Container, the value
        /// set by SetContainer.
        /// </summary>
        protected override void UpdateCommand(IActionCommand command)
        {
            base.UpdateCommand(command);
            if (command is ActionCommandContainer commandContainer)
            {
                commandContainer.Container = Container;
            }
        }

        /// <summary>
        /// Every command raised by this pane, including replacements and GoToExpression, passes
        /// through here to the data provider.
        /// </summary>
        public override void ProcessCommand(IActionCommand command)
        {
            UpdateCommand(command);
            DataProvider.ProcessCommand(command);
        }

        internal override IInputElement MouseElement()
        {
            return View;
        }
        internal override CommandBindingCollection SetupCommands()
        {
            CommandBindingCollection commands = base.SetupCommands();
            commands.Add(new CommandBinding(CommandList.FindResultsClearCommand, ExecuteFindResultsClear, CanExecuteFindResultsClear));

            commands.Add(new CommandBinding(CommandList.FindResultsCheckAllCommand, ExecuteFindResultsCheckAll, CanExecuteFindResultsCheckAll));
            commands.Add(new CommandBinding(CommandList.FindResultsUncheckAllCommand, ExecuteFindResultsUncheckAll, CanExecuteFindResultsUncheckAll));
            commands.Add(new CommandBinding(CommandList.FindResultsReplaceSelectedCommand, ExecuteFindResultsReplaceSelected, CanExecuteFindResultsReplaceSelected));
            commands.Add(new CommandBinding(CommandList.FindResultsReplaceAllCommand, ExecuteFindResultsReplaceAll, CanExecuteFindResultsReplaceAll));

            commands.Add(new CommandBinding(CommandList.GoToDefinition, ExecuteGoToDefinition, CanExecuteGoToDefinition));
            commands.Add(new CommandBinding(CommandList.GoToExpression, ExecuteGoToExpression, CanExecuteGoToExpression));
            return commands;
        }

        private void CanExecuteFindResultsClear(object sender, CanExecuteRoutedEventArgs e)
        {
            // Enabled whenever anything is listed, including a placeholder line.
            e.CanExecute = items.Count > 0;
            e.Handled = true;
        }
        private void ExecuteFindResultsClear(object sender, ExecutedRoutedEventArgs e)
        {
            Clear();
        }

        private void CanExecuteFindResultsReplaceSelected(object sender, CanExecuteRoutedEventArgs e)
        {
            // Enabled when any document is fully or partly checked; a null IsSelected means partly
            // checked.
            e.CanExecute = false;
            foreach (FindResultsItemDocument item in items)
            {
                if (item.IsSelected != false)
                {
                    e.CanExecute = true;
                    break;
                }
            }
            e.Handled = true;
        }
        private void ExecuteFindResultsReplaceSelected(object sender, ExecutedRoutedEventArgs e)
        {
            // Collects the FindItems of the checked expression rows only. The command is sent only
            // when something is checked, but RemoveReplaced runs either way and drops whatever is
            // now marked Replaced.
            List<FindItem> selected =  new List<FindItem>();
            foreach (FindResultsItemDocument item in items)
            {
                selected.AddRange(item.GetSelected());
            }
            if (selected.Count > 0)
            {
                MakeReplacementCommmand command = new MakeReplacementCommmand(selected);
                ProcessCommand(command);
            }
            RemoveReplaced();
            e.Handled = true;
        }

        private void CanExecuteFindResultsReplaceAll(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = items.Count > 0;
            e.Handled = true;
        }
        private void ExecuteFindResultsReplaceAll(object sender, ExecutedRoutedEventArgs e)
        {
            // Uses GetAll, so every listed result is replaced whatever its checkbox says.
            List<FindItem> findItems = new List<FindItem>();
            foreach (FindResultsItemDocument item in items)
            {
                findItems.AddRange(item.GetAll());
            }
            if (findItems.Count > 0)
            {
                MakeReplacementCommmand command = new MakeReplacementCommmand(findItems);
                ProcessCommand(command);
            }
            RemoveReplaced();
            e.Handled = true;
        }

        private void CanExecuteFindResultsCheckAll(object sender, CanExecuteRoutedEventArgs e)
        {
            // Enabled while any document is unchecked or only partly checked.
            e.CanExecute = false;
            foreach (FindResultsItemDocument item in items)
            {
                if (item.IsSelected != true)
                {
                    e.CanExecute = true;
                    break;
                }
            }
            e.Handled = true;
        }
        private void ExecuteFindResultsCheckAll(object sender, ExecutedRoutedEventArgs e)
        {
            // Setting IsSelected on a document also sets it on every node below it.
            foreach (FindResultsItemDocument item in items)
            {
                item.IsSelected = true;
            }
        }

        private void CanExecuteFindResultsUncheckAll(object sender, CanExecuteRoutedEventArgs e)
        {
            // Enabled while any document is checked or partly checked.
            e.CanExecute = false;
            foreach (FindResultsItemDocument item in items)
            {
                if (item.IsSelected != false)
                {
                    e.CanExecute = true;
                    break;
                }
            }
            e.Handled = true;
        }
        private void ExecuteFindResultsUncheckAll(object sender, ExecutedRoutedEventArgs e)
        {
            foreach (FindResultsItemDocument item in items)
            {
                item.IsSelected = false;
            }
        }

        internal void CanExecuteGoToDefinition(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }
        internal void ExecuteGoToDefinition(object sender, ExecutedRoutedEventArgs e)
        {
            if (ActiveContent is FindResultsItemContent resultItemContent)
            {
                e.Handled = true;
            }
        }

        private void CanExecuteGoToExpression(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }
        private void ExecuteGoToExpression(object sender, ExecutedRoutedEventArgs e)
        {
            // Acts only when the selected tree node is an expression row; it sends that row's
            // container and GoToExpr.
            if (ActiveContent != null)
            {
                if (ActiveContent is FindResultsItemExpression exprItemContent)
                {
                    GoToExpression command = new GoToExpression(exprItemContent.Container, exprItemContent.GoToExpr);
                    ProcessCommand(command);
                };
            }
        }

        internal override void PreviewKeyDown(ProcessKeyGesture processGesture)
        {
            // Tab is marked handled and nothing else happens.
            if (processGesture.Gesture.Key == Key.Tab)
            {
                processGesture.Handled = true;
            }
        }

        internal override void ProcessMouseClick(ContentClickInfo info)
        {
        }

    }
}
