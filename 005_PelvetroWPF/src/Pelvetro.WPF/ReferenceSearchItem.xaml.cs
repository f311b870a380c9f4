/*
 * Loads this control's XAML and hands the control to its view model.
 */
using System.Windows.Controls;

namespace Pelvetro.WPF;

public partial class ReferenceSearchItem : UserControl
{
    public ReferenceSearchItem()
    {
        InitializeComponent();
        // Each new DataContext that is a ViewModelBase gets Connect(this); null or other values
        // are skipped.
        DataContextChanged += (sender, e) => (e.NewValue as ViewModelBase)?.Connect(this);
    }
}
