/*
 * Passes this view to Connect on each new ViewModelBase data context.
 */
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;

namespace Pelvetro.WPF;

/// <summary>
///     Interaction logic for ObjectModuleRenderingItemView.xaml
/// </summary>
public partial class ObjectModuleRenderingItemView : UserControl
{
    #region instantiation

    public ObjectModuleRenderingItemView()
    {
        InitializeComponent();
        // A null or non-ViewModelBase context makes the as-cast yield null, so Connect is skipped.
        DataContextChanged += (sender, e) => (e.NewValue as ViewModelBase)?.Connect(this);
    }
    #endregion
}
