using System.Windows;

namespace Pelvetro.WPF
{
    /// <summary>
    /// Interaction logic for EditReferencesDlg.xaml: the libraries of the locations, the referenced ones checked.
    /// Its commands are handled by its EditReferencesContent, the tree's selection by the tree's view model.
    /// </summary>
    public partial class EditReferencesDlg : Window
    {
        public EditReferencesDlg()
        {
            InitializeComponent();
            // Connecting waits for the DataContext, which is set after construction.
            DataContextChanged += EditReferencesDlg_DataContextChanged;
        }

        private void EditReferencesDlg_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The old view model is unhooked (tree first) before the new one is hooked up (tree
            // last), so this window never keeps handlers from both.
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
    }
}
