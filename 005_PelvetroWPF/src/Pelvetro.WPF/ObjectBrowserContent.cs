/*
 * Runs the Object Browser pane. A search name, from the bound view or from NameSearch, is combined
 * with the checks in the selection tree to build an OBSelector. An ObjectBrowserQueryCommand then
 * sends the selector through the data provider. Successful results are sorted by name and wrapped
 * as result items that fill the results list. Selecting a result in the list box highlights it and
 * makes it the target of Go To Definition. The tree is built on the first search and is rebuilt
 * after each completed build while a document is open.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Pelvetro.DataController;
using Pelvetro.Engine;

namespace Pelvetro.WPF
{
    /// <summary>
    /// The Object Browser pane: lists the objects of the document and its libraries that match a name
    /// and the selections checked in its tree (libraries, types, namespaces, kinds of object).
    /// </summary>
    public class ObjectBrowserContent : ContentBase
    {
        private readonly IDataProvider dataProvider;
        private readonly ViewModelList<ObjectDefinitionItemViewModel, ObjectDefinitionItemContent> results;

        public override IDataProvider DataProvider => dataProvider;
        public override ITypeComparer TypeComparer => dataProvider.TypeComparer;
        public override MathObjectGenerator Generator => dataProvider.Generator;

        public ObjectBrowserTreeContent Tree { get; }
        public ObservableCollection<ObjectDefinitionItemViewModel> Results => results.Items;
        public string SearchName { get; set; } = string.Empty;
        public string StatusText { get; private set; } = string.Empty;

        /// <summary>
        /// Public field that stays null until a result is selected and is reset by every search. It
        /// also serves as the pane's ActiveContent, so that can be null too.
        /// </summary>
        public ObjectDefinitionItemContent SelectedItem;
        public override ContentBase ActiveContent => SelectedItem;

        /// <summary>
        /// The pane has no parent content. The view model is created last because its TreeItems and
        /// Results properties forward to Tree and results.
        /// </summary>
        public ObjectBrowserContent(IDataProvider dataProvider) : base(null)
        {
            this.dataProvider = dataProvider;
            this.dataProvider.AddCommandProcessor(this);
            Tree = new ObjectBrowserTreeContent(this);
            results = new ViewModelList<ObjectDefinitionItemViewModel, ObjectDefinitionItemContent>();
            ViewModel = new ObjectBrowserViewModel(this);
        }

        /// <summary>
        /// Lists the objects whose name matches (Browse object, or the form manager's ObjectBrowserSearch).
        /// </summary>
        public void NameSearch(string objectName)
        {
            // The change notice makes the bound search box show the name before the query runs.
            SearchName = objectName;
            ViewModel.OnPropertyChanged(nameof(SearchName));
            Search();
        }

        internal void Search()
        {
            // Without an open document nothing is queried, and the results and status keep their
            // previous values.
            if (dataProvider.Doc == null)
                return;
            // The tree is filled lazily on the first search. The view is then told that TreeItems
            // changed so it binds to the new nodes.
            if (Tree.Count == 0)
            {
                Tree.Update();
                ViewModel.OnPropertyChanged("TreeItems");
            }

            OBSelector selector = Tree.BuildSelector(SearchName);
            // An invalid selector never reaches the data provider. Its error text replaces the
            // status, and the previous results stay listed.
            if (!selector.IsValid)
            {
                SetStatus(selector.ValidationErrorText);
                return;
            }

            ObjectBrowserQueryCommand command = new ObjectBrowserQueryCommand(selector);
            ProcessCommand(command);

            // The selection and the old results are dropped before the status check, so this
            // happens whether or not the query succeeded.
            SelectedItem = null;
            results.Shutdown();
            if (command.Status == ActionCommandStatus.Success)
            {
                // Results are ordered by Name before wrapping, so names "b", "a", "c" are listed
                // as a, b, c. Each item's type display is generated only once the item has been
                // added to the list.
                foreach (OBResultItem resultItem in command.Results.OrderBy(r => r.Name))
                {
                    ObjectDefinitionItemContent item = new ObjectDefinitionItemContent(resultItem, this);
                    results.Add(item);
                    item.TypeExpression.GenerateDisplay(true);
                }
            }
            // The count is read from the list after adding, so five results give "5 objects
            // found".
            SetStatus($"{results.Count} objects found");
        }

        private void SetStatus(string text)
        {
            StatusText = text;
            ViewModel.OnPropertyChanged(nameof(StatusText));
        }

        /// <summary>
        /// The old item's highlight is cleared before the new one is set. A null item only clears
        /// the highlight.
        /// </summary>
        internal void Select(ObjectDefinitionItemContent item)
        {
            SelectedItem?.ClearHighlight();
            SelectedItem = item;
            SelectedItem?.SetHighlight();
        }

        internal override MathInfo GetRequiredType(ITypeComparer typeComparer)
        {
            return null;
        }

        public override void ProcessCommand(IActionCommand command)
        {
            UpdateCommand(command);
            DataProvider.ProcessCommand(command);
        }

        public override void ExternalCommandComplete(IActionCommand command)
        {
            // a build (also after new or open) changes the libraries, types and namespaces the tree selects from
            if (command is NotifyBuildProgressCommand buildProgress && buildProgress.BuildStatus == BuildProgress.Completed && dataProvider.Doc != null)
                Tree.Update();
        }

        public override void UpdateRendering()
        {
            foreach (ObjectDefinitionItemContent item in results)
                item.UpdateRendering();
        }

        public override void Shutdown()
        {
            results.Shutdown();
            Tree.Shutdown();
            base.Shutdown();
        }

        internal override IInputElement MouseElement()
        {
            return View;
        }

        /// <summary>
        /// Go To Definition is enabled only when CanExecuteGoToDefinition allows it.
        /// </summary>
        internal override CommandBindingCollection SetupCommands()
        {
            CommandBindingCollection bindings = base.SetupCommands();
            bindings.Add(new CommandBinding(CommandList.ObjectBrowserQueryCommand, ExecuteQuery));
            bindings.Add(new CommandBinding(CommandList.ObjectBrowserTreeItemDoubleClick, ExecuteTreeItemDoubleClick));
            bindings.Add(new CommandBinding(CommandList.GoToDefinition, ExecuteGoToDefinition, CanExecuteGoToDefinition));
            return bindings;
        }

        private void ExecuteQuery(object sender, ExecutedRoutedEventArgs e)
        {
            Search();
            e.Handled = true;
        }

        private void ExecuteTreeItemDoubleClick(object sender, ExecutedRoutedEventArgs e)
        {
            // Any parameter other than a tree item view model is ignored, but the event is still
            // marked handled.
            if (e.Parameter is ObjectBrowserTreeItemViewModel itemViewModel)
            {
                ((ObjectBrowserTreeItemContent)itemViewModel.Content).SelectOnly();
                // A double click checks only that item within its group and runs the query at
                // once.
                Search();
            }
            e.Handled = true;
        }

        private void CanExecuteGoToDefinition(object sender, CanExecuteRoutedEventArgs e)
        {
            // The command is enabled only for a selected result that has at least one defining
            // module item.
            e.CanExecute = SelectedItem != null && SelectedItem.CanGoToDefinition();
            e.Handled = true;
        }

        private void ExecuteGoToDefinition(object sender, ExecutedRoutedEventArgs e)
        {
            SelectedItem?.GoToDefinition();
            e.Handled = true;
        }
    }

    public class ObjectBrowserViewModel : ViewModelBase
    {
        private readonly ObjectBrowserContent content;

        public override ContentBase Content => content;

        public RoutedUICommand QueryCommand => CommandList.ObjectBrowserQueryCommand;
        public RoutedUICommand TreeItemDoubleClickCommand => CommandList.ObjectBrowserTreeItemDoubleClick;

        public string SearchName
        {
            get => content.SearchName;
            // A null from the binding is stored as an empty string.
            set => content.SearchName = value ?? string.Empty;
        }

        public string StatusText => content.StatusText;
        public ObservableCollection<ObjectBrowserTreeItemViewModel> TreeItems => content.Tree.Items;
        public ObservableCollection<ObjectDefinitionItemViewModel> Results => content.Results;

        public ObjectBrowserViewModel(ObjectBrowserContent content)
        {
            this.content = content;
        }

        public override void Connect(FrameworkElement frameworkElement)
        {
            // Only an ObjectBrowserView is connected. Its results list box gets the selection
            // handler, which Disconnect removes again.
            if (frameworkElement is ObjectBrowserView view)
            {
                base.Connect(frameworkElement);
                view.resultsListBox.SelectionChanged += ResultsSelectionChanged;
            }
        }

        public override void Disconnect(FrameworkElement frameworkElement)
        {
            if (frameworkElement is ObjectBrowserView view)
            {
                view.resultsListBox.SelectionChanged -= ResultsSelectionChanged;
                base.Disconnect(frameworkElement);
            }
        }

        private void ResultsSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBox listBox = (ListBox)sender;
            // When the list selection is cleared, null reaches Select, which clears the highlight
            // without setting a new one.
            content.Select((listBox.SelectedItem as ObjectDefinitionItemViewModel)?.Content as ObjectDefinitionItemContent);
        }
    }
}
