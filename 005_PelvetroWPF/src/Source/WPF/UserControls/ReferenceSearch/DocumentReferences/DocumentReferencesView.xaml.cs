using System.Windows.Controls;
using Pelvetro.Engine;
using Pelvetro.WPF.YDataController.Documents;
using Pelvetro.WPF.YDataControllerBridge.ReferenceSearchDocuments;

namespace Pelvetro.WPF
{
    /// <summary>
    /// Interaction logic for DocumentReferencesView.xaml
    /// </summary>
    public partial class DocumentReferencesView : UserControl
    {
        public DocumentReferencesView()
        {
            InitializeComponent();
        }
    }
}
