using System.Windows;
using System.Windows.Controls;

namespace Pelvetro.WPF
{
    public partial class RenderingEditorTreeView : UserControl
    {
        public RenderingEditorTreeView()
        {
            InitializeComponent();
        }
    }
}
