using System.Windows;
using System.Windows.Controls;

namespace Zenlavik.WPF
{
    /// <summary>
    /// Interaction logic for PopupMessage.xaml
    /// </summary>
    public partial class PopupMessage : Window
    {
        public string FirstLine
        {
            get => (string)GetValue(FirstLineProperty);
            set => SetValue(FirstLineProperty, value);
        }

        public static readonly DependencyProperty FirstLineProperty =
            DependencyProperty.Register("FirstLine", typeof(string), typeof(PopupMessage), new PropertyMetadata(null));

        public string SecondLine
        {
            get => (string)GetValue(SecondLineProperty);
            set => SetValue(SecondLineProperty, value);
        }

        public static readonly DependencyProperty SecondLineProperty =
            DependencyProperty.Register("SecondLine", typeof(string), typeof(PopupMessage), new PropertyMetadata(null));

        public PopupMessage()
        {
            InitializeComponent();
        }
    }
}
