using System.Windows;

namespace Pelvetro.WPF
{
    /// <summary>
    /// Interaction logic for PublishLocationDlg.xaml: choose the files of a published location version.
    /// The OK (Publish) command is handled by its PublishLocationContent.
    /// </summary>
    public partial class PublishLocationDlg : Window
    {
        public PublishLocationDlg()
        {
            InitializeComponent();
            // Each new data context that is a ViewModelBase is connected to this window; null or
            // any other value is ignored.
            DataContextChanged += (sender, e) => (e.NewValue as ViewModelBase)?.Connect(this);
        }
    }
}
