using System.Windows.Controls;

namespace Pelvetro.WPF;
/// <summary>
/// Interaction logic for BuildProgressView.xaml
/// </summary>
public partial class BuildProgressView : UserControl
{
    public BuildProgressView()
    {
        // Loads BuildProgressView.xaml; named elements stay null until this call runs.
        InitializeComponent();
    }
}
