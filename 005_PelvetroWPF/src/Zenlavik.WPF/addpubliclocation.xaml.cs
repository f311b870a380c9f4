/*
 * Code-behind for the add-public-location window. It passes the window to any ViewModelBase set as
 * its DataContext, and makes each text box that gains focus its own focus scope.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Zenlavik.WPF
{
    public partial class AddPublicLocation : Window
    {
        public AddPublicLocation()
        {
            InitializeComponent();
            DataContextChanged += (sender, e) => (e.NewValue as ViewModelBase)?.Connect(this);
        }

        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            if (sender is TextBox tb)
            {
                // A text box that is its own focus scope tracks logical focus inside itself.
                FocusManager.SetIsFocusScope(tb, true);
            }
        }
    }
}
