using System.Windows;
using System.Windows.Controls;

namespace Pelvetro.WPF
{
    /// <summary>
    /// Interaction logic for QuickAccessView.xaml
    /// </summary>
    public partial class QuickAccessView : UserControl
    {
        public QuickAccessView()
        {
            // This must run first so that quickAccessTreeView exists before the handler below uses
            // it.
            InitializeComponent();
            // the view itself is connected where it is built; its tree gives the view model the selected item
            DataContextChanged += (sender, e) => (e.NewValue as ViewModelBase)?.Connect(quickAccessTreeView);
        }
    }
}
