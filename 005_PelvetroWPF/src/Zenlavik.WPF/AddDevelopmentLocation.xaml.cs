/*
 * Code-behind for a window that hands itself to whatever ViewModelBase becomes its DataContext and
 * turns each TextBox that gains focus into its own focus scope.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Zenlavik.WPF
{
  /// <summary>
  /// Interaction logic for AddDevelopmentLocation.xaml
  /// </summary>
  public partial class AddDevelopmentLocation : Window
  {
    public AddDevelopmentLocation()
    {
      InitializeComponent();
      // Connect runs whenever the DataContext changes to a ViewModelBase; for any other value the
      // as-cast yields null and nothing is called.
      DataContextChanged += (sender, e) => (e.NewValue as ViewModelBase)?.Connect(this);
    }

    private void TextBox_GotFocus(object sender, RoutedEventArgs e)
    {
      var tb = sender as TextBox;
      if (tb != null)
        FocusManager.SetIsFocusScope(tb, true);
    }
  }
}
