using System.Windows;
using System.Windows.Controls;

namespace Pelvetro.WPF
{
    /// <summary>
    /// Interaction logic for ExprPropertiesView.xaml
    /// </summary>
    public partial class ExprPropertiesView
    {
        public ExprPropertiesView()
        {
            // Builds only the XAML content; no view model is connected here.
            InitializeComponent(); 
        }
    }
}
