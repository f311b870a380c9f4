/*
 * Code-behind for a popup window with a FileName dependency property that defaults to null, so
 * XAML can bind to it and bound elements update when it is set.
 */
using System.Windows;

namespace Zenlavik.WPF {
  /// <summary>
  /// Interaction logic for LoadingPopup.xaml
  /// </summary>
  public partial class LoadingPopup : Window {
    public static readonly DependencyProperty FileNameProperty = DependencyProperty.Register(
                                              "FileName", typeof(string), typeof(LoadingPopup), new PropertyMetadata(null));

    public string FileName {
      get { return (string)GetValue(FileNameProperty); }
      set { SetValue(FileNameProperty, value); }
    }

    public LoadingPopup() {
      InitializeComponent();
    }
  }
}
