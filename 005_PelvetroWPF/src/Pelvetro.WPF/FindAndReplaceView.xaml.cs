/*
 * Code-behind that loads its XAML, then passes the markup's main grid to the inherited primaryGrid
 * member.
 */
using System.Windows;
using System.Windows.Controls;

namespace Pelvetro.WPF
{
    /// <summary>
    /// Interaction logic for FindAndReplaceView.xaml
    /// </summary>
    public partial class FindAndReplaceView : UserControlProperties
    {
        public FindAndReplaceView()
        {
            InitializeComponent();
            // This must follow InitializeComponent, which sets mainGrid from the markup.
            primaryGrid = mainGrid;
        }
    }
}
