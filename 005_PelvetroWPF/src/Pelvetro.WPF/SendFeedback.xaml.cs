using System.Windows;

namespace Pelvetro.WPF
{
    /// <summary>
    /// Interaction logic for SendFeedback.xaml: asks for the user's comments (and e-mail address), which
    /// UIManager.ShowSendFeedback hands to the error-reporting client when Send was chosen.
    /// </summary>
    public partial class SendFeedback : Window
    {
        /// <summary>
        /// True only after Send was clicked. Closing the window any other way leaves it false.
        /// </summary>
        public bool Send { get; private set; }

        /// <summary>
        /// The address is trimmed of surrounding whitespace, while comments are passed on as typed.
        /// </summary>
        public string UserEmail => emailTextBox.Text.Trim();

        public string UserComments => commentsTextBox.Text;

        public SendFeedback()
        {
            InitializeComponent();
        }

        private void SendClick(object sender, RoutedEventArgs e)
        {
            Send = true;
            DialogResult = true;
        }
    }
}
