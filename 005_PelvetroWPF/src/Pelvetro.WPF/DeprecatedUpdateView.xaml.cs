/*
 * Code-behind for a WPF control that loads its XAML layout and hands the grid named mainGrid to
 * the inherited primaryGrid member.
 */
using Pelvetro.Engine;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace Pelvetro.WPF
{
    /// <summary>
    /// Interaction logic for DeprecatedUpdateView.xaml
    /// </summary>
    public partial class DeprecatedUpdateView : UserControlProperties
    {


        public DeprecatedUpdateView()
        {
            InitializeComponent();
            // Must run after InitializeComponent, which sets the mainGrid field; run earlier, it
            // would store null.
            this.primaryGrid = mainGrid;
        }

    }
}
