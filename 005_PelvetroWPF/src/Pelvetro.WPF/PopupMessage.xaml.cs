/*
 * Message window that shows two text lines, each held as a dependency property so XAML can bind,
 * style or animate it.
 */
using System.Windows;

namespace Pelvetro.WPF
{
    /// <summary>
    /// Interaction logic for PopupMessage.xaml
    /// </summary>
    public partial class PopupMessage : Window
    {
        #region Public Constructors

        public PopupMessage()
        {
            InitializeComponent();
        }

        #endregion Public Constructors

        #region Public Properties

        public string FirstLine
        {
            get => (string)GetValue(FirstLineProperty);
            set => SetValue(FirstLineProperty, value);
        }

        public string SecondLine
        {
            get => (string)GetValue(SecondLineProperty);
            set => SetValue(SecondLineProperty, value);
        }

        #endregion Public Properties

        #region Public Fields

        /// <summary>
        /// Both lines are registered without metadata, so they default to null, and each GetValue
        /// result is cast back to string by its wrapper property.
        /// </summary>
        public static readonly DependencyProperty FirstLineProperty = DependencyProperty.Register(nameof(FirstLine), typeof(string), typeof(PopupMessage));
        public static readonly DependencyProperty SecondLineProperty = DependencyProperty.Register(nameof(SecondLine), typeof(string), typeof(PopupMessage));

        #endregion Public Fields
    }
}
