using System.Windows.Controls;

namespace Pelvetro.WPF
{
    /// <summary>
    /// Interaction logic for ObjectDefinitionItemView.xaml: one object in the object browser results.
    /// </summary>
    public partial class ObjectDefinitionItemView : UserControl
    {
        /// <summary>
        /// Builds the controls declared in ObjectDefinitionItemView.xaml.
        /// </summary>
        public ObjectDefinitionItemView()
        {
            InitializeComponent();
        }
    }
}
