using System.Windows;

namespace Pelvetro.WPF
{
    /// <summary>
    /// Interaction logic for OptionsDlg.xaml
    /// </summary>
    public partial class OptionsDlg : Window
    {
        #region Constructor

        public OptionsDlg()
        {
            InitializeComponent();
        }

        #endregion Constructor

        #region Private Methods

        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        #endregion Private Methods
    }
}
