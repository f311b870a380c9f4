/*
 * Code-behind for the registration window; a text box that gets focus is made its own focus scope,
 * so it tracks its own logical focus apart from the window.
 */
namespace Zenlavik.WPF
{
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Automation.Peers;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;

    /// <summary>
    /// Interaction logic for RegistrationDlg.xaml
    /// </summary>
    public partial class RegistrationDlg : Window
    {
        public RegistrationDlg()
        {
            this.InitializeComponent();
        }

        private void TxtBox_GotFocus(object sender, RoutedEventArgs e)
        {
            TextBox txtBox = sender as TextBox;
            if (txtBox != null)
                FocusManager.SetIsFocusScope(txtBox, true);
        }
    }
}
