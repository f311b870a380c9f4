using System.Windows.Controls;

namespace Pelvetro.WPF
{
    /// <summary>
    /// Interaction logic for ObjectModuleRenderingGroupView.xaml
    /// </summary>
    public partial class ObjectModuleRenderingGroupView : UserControl
    {
        public ObjectModuleRenderingGroupView()
        {
            InitializeComponent();
            DataContextChanged += (sender, e) => (e.NewValue as ViewModelBase)?.Connect(this);
        }
    }
}
