using System.Windows.Controls;

namespace Pelvetro.WPF
{
    /// <summary>
    /// Interaction logic for UnitTestRunner.xaml: the unit test modules of the document and their results
    /// </summary>
    public partial class UnitTestRunner : UserControl
    {
        public UnitTestRunner()
        {
            // Loads the control's XAML, which must happen before any named element is used.
            InitializeComponent();
        }
    }
}
