/*
 * WPF user control code-behind; its constructor just loads the XAML-declared layout.
 */
namespace Pelvetro.WPF {
    /// <summary>
    /// ErrorListView
    /// </summary>
    public partial class ErrorListView : System.Windows.Controls.UserControl {
        public ErrorListView() {
            InitializeComponent();
        }
    }
}
