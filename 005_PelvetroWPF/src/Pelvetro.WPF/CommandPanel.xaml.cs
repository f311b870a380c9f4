using System.Windows.Controls;

namespace Pelvetro.WPF;
/// <summary>
/// Interaction logic for CommandPanel.xaml
/// </summary>
public partial class CommandPanel : UserControl
{    
    public CommandPanel()
    {        
        // Builds the panel from CommandPanel.xaml; without it the control renders empty.
        InitializeComponent();        
    }
}
