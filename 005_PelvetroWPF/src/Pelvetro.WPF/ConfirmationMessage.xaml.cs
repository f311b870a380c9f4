using System.Windows;

namespace Pelvetro.WPF
{
    /// <summary>
    /// Interaction logic for ConfirmationMessage.xaml: a message to confirm, which can be told not to show again.
    /// The OK and Cancel commands are handled by its ConfirmationMessageContent.
    /// </summary>
    public partial class ConfirmationMessage : Window
    {
        public ConfirmationMessage()
        {
            InitializeComponent();
            // Connects any view model later set as DataContext to this window. A DataContext that
            // is not a ViewModelBase is ignored.
            DataContextChanged += (sender, e) => (e.NewValue as ViewModelBase)?.Connect(this);
        }
    }
}
