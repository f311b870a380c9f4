using System.Windows.Controls;

namespace Pelvetro.WPF
{
    /// <summary>
    /// Interaction logic for ObjectModuleItemView.xaml
    /// </summary>
    public partial class ObjectModuleItemView : UserControl
    {
        public ObjectModuleItemView()
        {
            InitializeComponent();
        }
    }
}
