using System.Windows;
using System.Windows.Controls;

namespace Pelvetro.WPF
{
    /// <summary>
    /// Interaction logic for LoadingPopupMain.xaml
    /// </summary>
    public partial class LoadingPopupMain : UserControl
    {
        public LoadingPopupMain()
        {
            // The popup has no content until InitializeComponent loads it from the XAML.
            InitializeComponent();

        }
    }
}
