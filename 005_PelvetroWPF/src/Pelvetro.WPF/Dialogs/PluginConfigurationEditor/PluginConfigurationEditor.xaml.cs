using System.Windows;

namespace Pelvetro.WPF
{
    /// <summary>
    /// Interaction logic for PluginConfigurationEditor.xaml
    /// </summary>
    public partial class PluginConfigurationEditor : Window
    {
        public PluginConfigurationEditor()
        {
            InitializeComponent();
        }
    }
}
