/*
 * Pairs a dialog window with a content object that holds the entered location name and directory
 * and handles the select-path, OK and Cancel commands. The content builds its view model in its
 * constructor, and the window connects to that view model when it becomes the DataContext. The
 * content's handlers then reach the window through View. Select-path opens a folder picker and
 * pushes the chosen directory to the view. OK closes the window with a true DialogResult only when
 * the directory exists, and Cancel closes it with false.
 */
using Zenlavik.VisualDisplay;
using Microsoft.WindowsAPICodePack.Dialogs;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Zenlavik.WPF
{
  /// <summary>
  /// Interaction logic for AddLocalLocation.xaml
  /// </summary>
  public partial class AddLocalLocation : Window
  {
    public AddLocalLocation()
    {
      InitializeComponent();
      DataContextChanged += (sender, e) => (e.NewValue as ViewModelBase)?.Connect(this);
    }

    private void TextBox_GotFocus(object sender, RoutedEventArgs e)
    {
      if (sender is TextBox tb)
        FocusManager.SetIsFocusScope(tb, true);
    }
  }

  public class AddLocalLocationContent : ContentBase
  {
    public string LocationName;
    public string Directory;
    public bool Valid;

    /// <summary>
    /// Set while the folder picker is open so that CanExecuteSelectPath disables the command and a
    /// second picker cannot be opened over the first.
    /// </summary>
    bool selectShowing = false;

    public AddLocalLocationContent(ContentBase parentContent) : base(parentContent)
    {
      ViewModel = new AddLocalLocationViewModel(this);
    }

    internal override CommandBindingCollection SetupCommands()
    {
      CommandBindingCollection bindings = base.SetupCommands();

      bindings.Add(new CommandBinding(LocationsCommands.SelectPathCommand,
                                      ExecuteSelectPath,
                                      CanExecuteSelectPath));

      bindings.Add(new CommandBinding(CommandList.OkCommand, ExecuteOk));
      bindings.Add(new CommandBinding(CommandList.CancelCommand, ExecuteCancel));

      return bindings;
    }

    private void CanExecuteSelectPath(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = !selectShowing;
      e.Handled = true;
    }

    private void ExecuteSelectPath(object sender, ExecutedRoutedEventArgs e)
    {
      var dlg = UICommon.MakeDirectoryDialog("Select location path", Directory);

      selectShowing = true;
      try
      {
        Window win = (Window)View;

        var result = dlg.ShowDialog(win);
        if (result == CommonFileDialogResult.Ok)
        {
          Directory = dlg.FileName;
          // The name matches the view model's Directory property, which reads this field, so bound
          // controls fetch the new path.
          ViewModel.OnPropertyChanged("Directory");
        }
      }
      finally
      {
        // Reset in finally so that an exception from the picker does not leave the select-path
        // command disabled.
        selectShowing = false;
      }
    }

    private void ExecuteCancel(object sender, ExecutedRoutedEventArgs e)
    {
      Window lWindow = View as Window;
      if (lWindow != null)
        lWindow.DialogResult = false;
    }

    private void ExecuteOk(object sender, ExecutedRoutedEventArgs e)
    {
      Window lWindow = View as Window;
      if (lWindow != null && ValidateInput())
        lWindow.DialogResult = true;
    }

    /// <summary>
    /// A blank directory and a directory that does not exist each show a message box and return
    /// false; only an existing directory returns true.
    /// </summary>
    protected bool ValidateInput()
    {
      if (!string.IsNullOrEmpty(Directory))
      {
        DirectoryInfo dirInfo = new DirectoryInfo(Directory);
        if (dirInfo.Exists)
          return true;
        MessageBox.Show(string.Format("The directory \"{0}\" is not valid", Directory), "Input error");
        return false;
      }

      MessageBox.Show("The directory for the local location must not be blank", "Input error");
      return false;
    }

  }
}
