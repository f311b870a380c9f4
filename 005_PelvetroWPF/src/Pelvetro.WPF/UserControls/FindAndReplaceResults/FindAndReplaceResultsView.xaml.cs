using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Pelvetro.WPF
{
    /// <summary>
    /// Interaction logic for FindAndReplaceResultsView.xaml
    /// </summary>
    public partial class FindAndReplaceResultsView : UserControl
    {
        public FindAndReplaceResultsView()
        {
            InitializeComponent();
        }
    }
}
