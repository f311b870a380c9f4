using System.Windows;

namespace Pelvetro.WPF
{
    /// <summary>
    /// Interaction logic for ExportModule.xaml: the export dialog of a document module.
    /// The OK and Browse commands are handled by its ExportModuleContent.
    /// </summary>
    public partial class ExportModule : Window
    {
        public ExportModule()
        {
            InitializeComponent();
            // Any ViewModelBase data context is connected to this window; other values are
            // ignored.
            DataContextChanged += (sender, e) => (e.NewValue as ViewModelBase)?.Connect(this);
        }
    }
}
