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
            // the item takes its clicks and the end of an edit of its name or description
            DataContextChanged += (sender, e) =>
            {
                if (e.NewValue is ViewModelBase item)
                {
                    item.Connect(this);
                    item.Connect(nameEditBox);
                    item.Connect(descriptionEditBox);
                }
            };
        }
    }
}
