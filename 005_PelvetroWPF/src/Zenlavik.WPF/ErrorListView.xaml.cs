using System.Windows.Controls;

namespace Zenlavik.WPF
{
    /// <summary>
    /// Interaction logic for ErrorListView.xaml
    /// </summary>
    public partial class ErrorListView : UserControl
    {
        /// <summary>
        /// Loads the XAML only; behaviour lives in ErrorListViewModel.
        /// </summary>
        public ErrorListView()
        {
            InitializeComponent();
        }
    }
}
