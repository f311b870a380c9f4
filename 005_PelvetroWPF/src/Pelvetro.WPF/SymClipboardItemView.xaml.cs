/*
 * Loads this item view's XAML and passes the view to its view model.
 */
using System.Windows.Controls;

namespace Pelvetro.WPF;

public partial class SymClipboardItemView : UserControl
{
    public SymClipboardItemView()
    {
        InitializeComponent();
        // Runs on every DataContext change; the as-cast skips values that are not a ViewModelBase,
        // including null.
        DataContextChanged += (sender, e) => (e.NewValue as ViewModelBase)?.Connect(this);
    }
}
