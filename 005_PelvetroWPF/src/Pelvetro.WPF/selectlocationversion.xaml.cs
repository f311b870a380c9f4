using System.Windows;

namespace Pelvetro.WPF
{
    /// <summary>
    /// Interaction logic for selectlocationversion.xaml: picks the version a library location is shown at.
    /// The OK and Cancel commands are handled by its SelectLocationVersionContent.
    /// </summary>
    public partial class SelectLocationVersion : Window
    {
        public SelectLocationVersion()
        {
            InitializeComponent();
            // The view model connects when the DataContext is set, not in the constructor. A
            // DataContext that is not a ViewModelBase is ignored.
            DataContextChanged += (sender, e) => (e.NewValue as ViewModelBase)?.Connect(this);
        }
    }
}
