using System.Windows;
using System.Windows.Controls;

namespace Pelvetro.WPF;
/// <summary>
/// Interaction logic for TypeInferencerView.xaml
/// </summary>
public partial class TypeInferencerView : UserControl
{
    public TypeInferencerView()
    {
        // Loads the XAML and creates named fields such as typeInferenceItemsControl, which the
        // view model reads.
        InitializeComponent();
    }
}
