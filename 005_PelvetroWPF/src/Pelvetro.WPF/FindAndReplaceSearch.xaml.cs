/*
 * Code-behind for a user control whose constructor only loads its XAML markup, adding no
 * behaviour.
 */
using System.Windows;
using System.Windows.Controls;

namespace Pelvetro.WPF
{
    /// <summary>
    /// Interaction logic for FindAndReplaceSearch.xaml
    /// </summary>
    public partial class FindAndReplaceSearch : UserControl
    {
        public FindAndReplaceSearch()
        {
            InitializeComponent();
        }
    }
}
