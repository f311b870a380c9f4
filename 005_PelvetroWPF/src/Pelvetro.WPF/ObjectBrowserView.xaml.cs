using System.Windows.Controls;

namespace Pelvetro.WPF
{
    /// <summary>
    /// Interaction logic for ObjectBrowserView.xaml: the selection tree, the name search and the objects found.
    /// </summary>
    public partial class ObjectBrowserView : UserControl
    {
        /// <summary>
        /// Builds the controls declared in ObjectBrowserView.xaml.
        /// </summary>
        public ObjectBrowserView()
        {
            InitializeComponent();
        }
    }
}
