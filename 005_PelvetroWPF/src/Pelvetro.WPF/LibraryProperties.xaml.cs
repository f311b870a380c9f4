using System.Windows;

namespace Pelvetro.WPF
{
    /// <summary>
    /// Interaction logic for LibraryProperties.xaml: the properties of a library (or of a missing one).
    /// The OK command is handled by its LibraryPropertiesContent.
    /// </summary>
    public partial class LibraryProperties : Window
    {
        public LibraryProperties()
        {
            InitializeComponent();
            // Any new DataContext that is a ViewModelBase is connected to this window; other
            // values are ignored.
            DataContextChanged += (sender, e) => (e.NewValue as ViewModelBase)?.Connect(this);
        }
    }
}
