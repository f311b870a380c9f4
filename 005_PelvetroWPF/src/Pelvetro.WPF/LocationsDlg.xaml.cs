using System.Windows;

namespace Pelvetro.WPF
{
    /// <summary>
    /// Interaction logic for LocationsDlg.xaml: the library locations and their libraries.
    /// The buttons' commands are handled by its LocationsContent, the tree's selection by the tree's view model.
    /// </summary>
    public partial class LocationsDlg : Window
    {
        public LocationsDlg()
        {
            InitializeComponent();
            DataContextChanged += LocationsDlg_DataContextChanged;
        }

        /// <summary>
        /// The old view model lets go of the tree and the window before the new one takes them, so
        /// events never reach both. Each lets go in the reverse order of how it connects.
        /// </summary>
        private void LocationsDlg_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue is LocationsViewModel oldViewModel)
            {
                oldViewModel.TreeViewModel?.Disconnect(locationsTreeView);
                oldViewModel.Disconnect(this);
            }
            if (e.NewValue is LocationsViewModel newViewModel)
            {
                newViewModel.Connect(this);
                newViewModel.TreeViewModel?.Connect(locationsTreeView);
            }
        }

        // a name edited in place is handed to the node (Rename)
        private void EditBox_EndEditing(object sender, RoutedEventArgs e)
        {
            if (((FrameworkElement)sender).DataContext is LocationTreeItemViewModel item)
                ((LocationTreeItemContent)item.Content).EndEditing(sender, e);
            // Marked handled even when the sender is not a tree item, so the event goes no
            // further.
            e.Handled = true;
        }
    }
}
