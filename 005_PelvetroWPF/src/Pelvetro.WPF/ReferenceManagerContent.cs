/*
 * Provides the reference manager panel. It registers with the data provider, keeps the provider's
 * type comparer and exposes an Items collection that its view model forwards for binding. It binds
 * search and copy commands on top of the base set. Each command it processes passes through
 * UpdateCommand and is then handed on to the data provider.
 */
using System.Windows.Input;
using System.Collections.ObjectModel;

namespace Pelvetro.WPF
{
    class ReferenceManagerContent : ContentBase
    {
        // Commands
        private static readonly RoutedUICommand copyCommand = new RoutedUICommand("Copy", "CopyCmd", typeof(CommandList));
        public static RoutedUICommand CopyCommand
        {
            get { return copyCommand; }
        }

        private static readonly RoutedUICommand searchCommand = new RoutedUICommand("Search", "SearchCmd", typeof(CommandList));
        public static RoutedUICommand SearchCommand
        {
            get { return searchCommand; }
        }

        private readonly IDataProvider dataProvider;
        public override IDataProvider DataProvider => dataProvider;

        /// <summary>
        /// Captured once in the constructor, so later changes to the provider's comparer are not
        /// picked up.
        /// </summary>
        public override ITypeComparer TypeComparer { get; }

        public ReferenceManagerContent(IDataProvider dataProvider)
            : base(null)
        {
            this.dataProvider = dataProvider;
            dataProvider.AddCommandProcessor(this);
            TypeComparer = dataProvider.TypeComparer;
            ViewModel = new ReferenceManagerViewModel(this);
        }

        public override void ProcessCommand(IActionCommand command)
        {
            // UpdateCommand runs before the provider sees the command, so any change it makes is
            // in place when the provider handles it.
            UpdateCommand(command);
            DataProvider.ProcessCommand(command);
        }

        /// <summary>
        /// Backing list for Items; the view model exposes the same collection.
        /// </summary>
        protected ViewModelList<FindResultsDocumentViewModel, FindResultsItemDocument> items = new ViewModelList<FindResultsDocumentViewModel, FindResultsItemDocument>();
        public ObservableCollection<FindResultsDocumentViewModel> Items
        {
            get { return items.Items; }
        }

        override internal CommandBindingCollection SetupCommands()
        {
            CommandBindingCollection bindings = base.SetupCommands();
            bindings.Add(new CommandBinding(SearchCommand, ExecuteSearchReferences));
            bindings.Add(new CommandBinding(CommandList.CopyCommand, ExecuteCopy));
            return bindings;
        }

        private void ExecuteSearchReferences(object sender, ExecutedRoutedEventArgs e)
        {
        }

        private void ExecuteCopy(object sender, ExecutedRoutedEventArgs e)
        {
        }
    }

    class ReferenceManagerViewModel : ViewModelBase
    {
        public static RoutedUICommand SearchCommand
        { get { return ReferenceManagerContent.SearchCommand; } }

        readonly ReferenceManagerContent referenceManagerContent;

        public ObservableCollection<FindResultsDocumentViewModel> Items
        {
            // Null-conditional, so a view model built without content yields null Items instead of
            // throwing.
            get { return referenceManagerContent?.Items; }
        }

        public ReferenceManagerViewModel(ReferenceManagerContent referenceManagerContent)
        {
            this.referenceManagerContent = referenceManagerContent;
        }

        public override ContentBase Content
        { get { return referenceManagerContent; } }
    }
}
