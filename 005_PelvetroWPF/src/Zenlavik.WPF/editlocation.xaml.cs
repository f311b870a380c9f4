/*
 * Code-behind for the edit-location window. It connects any ViewModelBase DataContext to the
 * window, and turns each focused text box into its own focus scope.
 */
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
            // The handler runs on every DataContext change; a value that is not a ViewModelBase is
            // ignored.
            DataContextChanged += (sender, e) => (e.NewValue as ViewModelBase)?.Connect(this);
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
