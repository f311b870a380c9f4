/*
 * A WPF user control that passes itself to each ViewModelBase set as its data context.
 */
using System.Windows.Controls;

namespace Pelvetro.WPF
{
    /// <summary>
    /// Interaction logic for AutocompleteItemView.xaml
    /// </summary>
    public partial class AutocompleteItemView : UserControl
    {
        public AutocompleteItemView()
        {
            InitializeComponent();
            // A null data context, or one that is not a ViewModelBase, is ignored.
            DataContextChanged += (sender, e) => (e.NewValue as ViewModelBase)?.Connect(this);
        }
    }
}
