using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Pelvetro.WPF
{
    /// <summary>
    /// Interaction logic for ExplorerTreeView.xaml: the tree of the Document Explorer
    /// </summary>
    public partial class ExplorerTreeView : UserControl
    {
        public ExplorerTreeView()
        {
            InitializeComponent();
            // Connecting follows the data context, so replacing it moves the tree and the progress
            // view from the old view model to the new one.
            DataContextChanged += ExplorerTreeView_DataContextChanged;
        }

        // the view model follows the selection of the tree; the build progress shows above the tree
        private void ExplorerTreeView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The old view model is disconnected before the new one connects, so the tree is never
            // driven by both at once.
            if (e.OldValue is DocumentExplorerViewModel oldViewModel)
            {
                oldViewModel.Disconnect(explorerTreeView);
                oldViewModel.BuildProgress?.Disconnect(buildProgressView);
            }
            if (e.NewValue is DocumentExplorerViewModel newViewModel)
            {
                newViewModel.Connect(explorerTreeView);
                newViewModel.BuildProgress?.Connect(buildProgressView);
            }
        }

        // a right click selects the item, on which the commands of its context menu then act
        private void TreeViewItem_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            ((TreeViewItem)sender).IsSelected = true;
        }

        // a double click views the item's module (each item above it gets the double click too: only the selected one acts)
        private void TreeViewItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (sender is TreeViewItem { IsSelected: true, DataContext: ExplorerTreeItemViewModel item })
                CommandList.ViewContainer.Execute(item, explorerTreeView);
        }

        // a name edited in place is handed to the item
        private void EditBox_EndEditing(object sender, RoutedEventArgs e)
        {
            if (((FrameworkElement)sender).DataContext is ExplorerTreeItemViewModel item)
                item.EndEditing(sender, e);
            // Marked handled even when the data context is not an item, so the end of editing goes
            // no further up.
            e.Handled = true;
        }
    }
}
