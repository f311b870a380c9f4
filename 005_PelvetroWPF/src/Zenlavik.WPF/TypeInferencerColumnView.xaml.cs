/*
 * Code-behind that only loads the XAML-defined column view.
 */
using System.Windows.Controls;

namespace Zenlavik.WPF
{
    public partial class TypeInferencerColumnView : UserControl
    {
        public TypeInferencerColumnView()
        {
            InitializeComponent();
        }
    }
}
