/*
 * Registration window whose only logic turns a focused text box into a focus scope.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Pelvetro.WPF
{
    /// <summary>
    /// Interaction logic for RegistrationDlg.xaml
    /// </summary>
    public partial class RegistrationDlg : Window
    {
        #region Public Constructors

        public RegistrationDlg()
        {
            InitializeComponent();
        }

        #endregion Public Constructors

        #region Private Methods

        private void TxtBox_GotFocus(object sender, RoutedEventArgs e)
        {
            // Only TextBox senders are changed, and the flag stays set after the box loses focus.
            if (sender is TextBox tb)
                FocusManager.SetIsFocusScope(tb, true);
        }

        #endregion Private Methods
    }
}
