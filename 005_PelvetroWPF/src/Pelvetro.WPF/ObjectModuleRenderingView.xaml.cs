using System.Windows;
using System.Windows.Controls;

namespace Pelvetro.WPF;

/// <summary>
///     Interaction logic for ObjectModuleRenderingView.xaml
/// </summary>
public partial class ObjectModuleRenderingView : UserControl
{
    public ObjectModuleRenderingView()
    {
        // Connects no view model itself.
        InitializeComponent();
    }
}
