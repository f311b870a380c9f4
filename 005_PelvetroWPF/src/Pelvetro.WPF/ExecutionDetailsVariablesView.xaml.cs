/*
 * WPF user control whose constructor only builds its XAML-defined content through
 * InitializeComponent.
 */
namespace Pelvetro.WPF {
    /// <summary>
    /// ExecutionDetailsVariablesView
    /// </summary>
    public partial class ExecutionDetailsVariablesView : System.Windows.Controls.UserControl {
        public ExecutionDetailsVariablesView() {
            InitializeComponent();
        }
    }
}
