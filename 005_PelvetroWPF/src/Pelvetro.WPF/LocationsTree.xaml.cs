/*
 * WPF user control whose constructor only loads its XAML-defined layout through
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace Pelvetro.WPF
{
    public partial class LocationsTree : UserControl
    {
        public LocationsTree()
        {
            InitializeComponent();
        }
    }
}
