using System.Windows.Controls;

namespace Pelvetro.WPF;

public partial class SymClipboardItemView : UserControl
{
    public SymClipboardItemView()
    {
        InitializeComponent();
    }
}
