using System.Windows;

namespace Pelvetro.WPF
{
    /// <summary>
    /// Interaction logic for OpenOnlineDocDlg.xaml: the documents of the online locations.
    /// Its commands are handled by its OpenOnlineDocContent, the tree's selection by the tree's view model.
    /// </summary>
    public partial class OpenOnlineDocDlg : Window
    {
        public OpenOnlineDocDlg()
        {
            InitializeComponent();
            DataContextChanged += OpenOnlineDocDlg_DataContextChanged;
        }

        private void OpenOnlineDocDlg_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The old tree is disconnected before its dialog; the new dialog is connected before
            // its tree.
            if (e.OldValue is OpenOnlineDocViewModel oldViewModel)
            {
                // A view model without a tree still connects or disconnects the dialog itself.
                oldViewModel.TreeViewModel?.Disconnect(locationsTreeView);
                oldViewModel.Disconnect(this);
            }
            if (e.NewValue is OpenOnlineDocViewModel newViewModel)
            {
                newViewModel.Connect(this);
                newViewModel.TreeViewModel?.Connect(locationsTreeView);
            }
        }
    }
}
