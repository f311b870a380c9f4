using System.Windows;

namespace Pelvetro.WPF
{
    /// <summary>
    /// Interaction logic for EditLink.xaml: asks for the address of a hyperlink.
    /// </summary>
    public partial class EditLink : Window
    {
        public EditLink()
        {
            InitializeComponent();
        }

        private void OkClick(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the dialog and makes ShowDialog return true.
            DialogResult = true;
        }
    }
}
