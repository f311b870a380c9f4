/*
 * Editor window that calls Connect with itself on each new data context that is a ViewModelBase.
 */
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
            // Null and other types are skipped.
            DataContextChanged += (sender, e) => (e.NewValue as ViewModelBase)?.Connect(this);
        }
    }
}
