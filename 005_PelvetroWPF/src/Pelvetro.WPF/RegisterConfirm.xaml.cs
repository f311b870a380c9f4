/*
 * Confirmation window whose code only loads its XAML layout.
 */
using System.Windows;

namespace Pelvetro.WPF
{
    /// <summary>
    /// Interaction logic for RegisterConfirm.xaml
    /// </summary>
    public partial class RegisterConfirm : Window
    {
        #region Public Constructors

        public RegisterConfirm()
        {
            InitializeComponent();
        }

        #endregion Public Constructors
    }
}
