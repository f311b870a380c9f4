using System.Windows;

namespace Pelvetro.WPF
{
    /// <summary>
    /// Interaction logic for ScalingEditor.xaml: confirms the scaling edited in the rendering editor; OK marks the rendering changed.
    /// </summary>
    public partial class ScalingEditor : Window
    {
        public ScalingEditor()
        {
            InitializeComponent();
        }

        private void OkClick(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the window, and ShowDialog then returns true. Closing it
            // any other way returns false.
            DialogResult = true;
        }
    }
}
