using System.Windows.Controls;

namespace Pelvetro.WPF
{
    /// <summary>
    /// This view is present to expose a namespace containing a collection of modules.
    /// </summary>
    public partial class ObjectModuleNamespaceView : UserControl
    {
        public ObjectModuleNamespaceView()
        {
            InitializeComponent();
            DataContextChanged += (sender, e) => (e.NewValue as ViewModelBase)?.Connect(this);
        }
    }
}
