using System.Windows;
using System.Windows.Controls;

namespace Pelvetro.WPF;
/// <summary>
/// Interaction logic for TypeInferencerColumnView.xaml
/// </summary>
public partial class TypeInferencerColumnView : UserControl
{
    public TypeInferencerColumnView()
    {
        // Loads the XAML markup; named elements stay null until it runs.
        InitializeComponent();
    }
}
