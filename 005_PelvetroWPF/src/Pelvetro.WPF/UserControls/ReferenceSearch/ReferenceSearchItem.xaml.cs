using System.Windows.Controls;

namespace Pelvetro.WPF;

public partial class ReferenceSearchItem : UserControl
{
    public ReferenceSearchItem()
    {
        InitializeComponent();
    }
}
