using System.Windows;

namespace Pelvetro.WPF
{
    /// <summary>
    /// Interaction logic for DocumentOptions.xaml: the notations, exporter and importer of the document.
    /// The OK and Cancel commands are handled by its DocumentOptionsContent.
    /// </summary>
    public partial class DocumentOptions : Window
    {
        public DocumentOptions()
        {
            InitializeComponent();
            // Connects each new DataContext that is a ViewModelBase. A null or other DataContext
            // is ignored.
            DataContextChanged += (sender, e) => (e.NewValue as ViewModelBase)?.Connect(this);
        }
    }
}
