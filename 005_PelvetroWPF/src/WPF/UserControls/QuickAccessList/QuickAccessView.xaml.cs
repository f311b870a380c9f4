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
            InitializeComponent();
        }
    }
}
