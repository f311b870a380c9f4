using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Zenlavik.WPF
{
    public partial class EditLocation : Window
    {
        public EditLocation()
        {
            InitializeComponent();
        }

        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            if (sender is TextBox tb)
            {
                FocusManager.SetIsFocusScope(tb, true);
            }
        }
    }
}
