/*
 * Only loads this control's XAML; it registers no DataContext hook.
 */
using System.Windows.Controls;

namespace Pelvetro.WPF;

public partial class SymClipboardView : UserControl
{
    public SymClipboardView()
    {
        InitializeComponent();
    }
}
