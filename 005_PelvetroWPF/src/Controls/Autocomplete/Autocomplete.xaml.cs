using System.Windows.Controls;
using System.Windows;

namespace Pelvetro.WPF
{
    /// <summary>
    /// Interaction logic for Autocomplete.xaml
    /// </summary>
    public partial class Autocomplete : UserControl
    {
        public Autocomplete()
        {
            InitializeComponent();
            DataContextChanged += (sender, e) => (e.NewValue as ViewModelBase)?.Connect(this);
        }


    }
}
