/*
 * Backs a dialog that collects a local development directory. The select-path command opens a
 * folder picker seeded with the current directory, stores the chosen folder and raises a change
 * notification for "DevelopmentDirectory" on the view model. OK sets the window's DialogResult to
 * true only when the path is non-blank and exists on disk, and Cancel sets it to false. The
 * selectShowing flag keeps the picker command disabled while a picker is open, so a second picker
 * cannot be stacked on the first.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Input;
using Microsoft.WindowsAPICodePack.Dialogs;

namespace Zenlavik.WPF
{
  public class AddDevelopmentLocationContent : ContentBase
  {
    public string LocationName;
    public string LocationURL;
    public string DevelopmentDirectory;
    public bool Valid;

    /// <summary>
    /// True only while the folder picker is open; CanExecuteSelectPath reads it to disable the
    /// command.
    /// </summary>
    bool selectShowing = false;

    public AddDevelopmentLocationContent(ContentBase parentContent) : base(parentContent)
    {
      ViewModel = new AddDevelopmentLocationViewModel(this);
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
      var dlg = UICommon.MakeDirectoryDialog("Select location path", DevelopmentDirectory);

      // Set before the try so the finally always clears it, even if ShowDialog throws; otherwise
      // the command would stay disabled.
      selectShowing = true;
      try
      {
        // A direct cast, so View must be a Window here or this throws.
        Window win = (Window)View;

        var result = dlg.ShowDialog(win);
        if (result == CommonFileDialogResult.Ok)
        {
          DevelopmentDirectory = dlg.FileName;
          // The string must match the bound property name or the view will not refresh.
          ViewModel.OnPropertyChanged("DevelopmentDirectory");
        }
      }
      finally
      {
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
      // Short-circuit order means validation, and its message boxes, run only when the view is a
      // window.
      if (lWindow != null && ValidateInput())
        lWindow.DialogResult = true;
    }

    protected bool ValidateInput()
    {
      // A null or empty path skips the disk check and falls through to the blank-path message.
      if (!String.IsNullOrEmpty(DevelopmentDirectory))
      {
        DirectoryInfo dirInfo = new DirectoryInfo(DevelopmentDirectory);
        if (dirInfo.Exists)
          return true;
        MessageBox.Show(String.Format("The directory \"{0}\" is not valid", DevelopmentDirectory), "Input error");
        return false;
      }

      MessageBox.Show("The directory for the local location must not be blank", "Input error");
      return false;
    }

  }
}
