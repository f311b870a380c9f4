/*
 * Code-behind for an options window that edits the OptionsViewModel held in DataContext. Two
 * routed commands each open a folder picker seeded with the current path and write the chosen
 * folder back to the view model. The OK button closes the window with a true result.
 */
using System.Windows;
using System.Windows.Input;
using Microsoft.WindowsAPICodePack.Dialogs;

namespace Pelvetro.WPF
{
    /// <summary>
    /// Interaction logic for OptionsDlg.xaml
    /// </summary>
    public partial class OptionsDlg : Window
    {
        #region Constructor

        public OptionsDlg()
        {
            InitializeComponent();
            // Commands raised from inside this window only reach these handlers through these
            // bindings.
            CommandBindings.Add(new CommandBinding(OptionsCommandList.SelectDocumentLocation, ExecuteSelectDocumentLocation));
            CommandBindings.Add(new CommandBinding(OptionsCommandList.SelectExportLocation, ExecuteSelectExportLocation));
        }

        #endregion Constructor

        #region Private Methods

        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window opened with ShowDialog and makes that call
            // return true.
            DialogResult = true;
        }

        private void ExecuteSelectDocumentLocation(object sender, ExecutedRoutedEventArgs e)
        {
            // A DataContext of another type makes this cast throw, and a null one fails on the
            // next line.
            var viewModel = (OptionsViewModel)DataContext;
            var dialog = UICommon.MakeDirectoryDialog("Select documents location", viewModel.DocumentPath);
            // Only an Ok result writes the folder back, so cancelling keeps the old path; passing
            // this makes the options window the picker's owner.
            if (dialog.ShowDialog(this) == CommonFileDialogResult.Ok)
                viewModel.DocumentPath = dialog.FileName;
        }

        private void ExecuteSelectExportLocation(object sender, ExecutedRoutedEventArgs e)
        {
            var viewModel = (OptionsViewModel)DataContext;
            var dialog = UICommon.MakeDirectoryDialog("Select export location", viewModel.ExportPath);
            if (dialog.ShowDialog(this) == CommonFileDialogResult.Ok)
                viewModel.ExportPath = dialog.FileName;
        }

        #endregion Private Methods
    }
}
