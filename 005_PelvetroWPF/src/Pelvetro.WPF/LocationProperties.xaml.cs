using System.Windows;

namespace Pelvetro.WPF
{
    /// <summary>
    /// Interaction logic for LocationProperties.xaml: the properties of a library location.
    /// The OK command is handled by its LocationPropertiesContent.
    /// </summary>
    public partial class LocationProperties : Window
    {
        public LocationProperties()
        {
            InitializeComponent();
            // Any new DataContext that is a ViewModelBase is connected to this window; other
            // values are ignored.
            DataContextChanged += (sender, e) => (e.NewValue as ViewModelBase)?.Connect(this);
        }
    }
}
