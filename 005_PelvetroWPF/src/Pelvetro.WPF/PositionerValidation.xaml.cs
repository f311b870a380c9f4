using System.Windows;

namespace Pelvetro.WPF
{
    /// <summary>
    /// Interaction logic for PositionerValidation.xaml
    /// </summary>
    public partial class PositionerValidation : Window
    {
        /// <summary>
        /// InitializeComponent loads the XAML and must run before any named element is used.
        /// </summary>
        public PositionerValidation()
        {
            InitializeComponent();
        }
    }
}
