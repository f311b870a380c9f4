using System.Windows;
using System.Windows.Controls;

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
            DataContextChanged += ExplorerTreeView_DataContextChanged;
        }

        // the view model follows the selection of the tree; the build progress shows above the tree
        private void ExplorerTreeView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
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

        // a name edited in place is handed to the item
        private void EditBox_EndEditing(object sender, RoutedEventArgs e)
        {
            if (((FrameworkElement)sender).DataContext is ExplorerTreeItemViewModel item)
                item.EndEditing(sender, e);
            e.Handled = true;
        }
    }
}
