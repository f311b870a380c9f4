/*
 * Backs the Export dialog of a document module. The constructor loads the exporter names from the
 * document settings, selects the module's current exporter and file, and creates the view model.
 * OK is enabled only while a file is set and the selection indexes the list, and it closes the
 * window with a true dialog result. Browse picks the file through a save dialog. The view model
 * reads and writes these same properties, so edits in the dialog land directly in this content.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Microsoft.Win32;
using Zenlavik.Engine;
using Zenlavik.VisualDisplay;

namespace Zenlavik.WPF
{
    /// <summary>
    /// The Export dialog of a document module: which exporter writes the module and to which file.
    /// The caller copies ExportFile and the selected exporter into the module's ExportModuleInfo when the dialog is accepted.
    /// </summary>
    public class ExportModuleContent : ContentBase
    {
        public List<string> ExportList { get; }
        public int ExportSelectedIndex { get; set; }
        public FileInfo ExportFile { get; set; }

        /// <summary>
        /// Static, so every dialog instance and its bindings share one command identity.
        /// </summary>
        public static RoutedUICommand BrowseCommand { get; } = new RoutedUICommand("Browse...", "ExportBrowseCommand", typeof(ExportModuleContent));

        public ExportModuleContent(ContentBase parentContent, ExportModuleInfo info) : base(parentContent)
        {
            ExportList = DocumentSettings.GetExporters(DataProvider).ToList();
            // IndexOf gives -1 for an exporter not in the list, and Max turns that into 0. So a
            // stored exporter missing from the list, or no exporter at all, selects the first
            // entry.
            ExportSelectedIndex = info.Exporter != null ? System.Math.Max(0, ExportList.IndexOf(info.Exporter)) : 0;
            ExportFile = info.ExportFile;
            ViewModel = new ExportModuleViewModel(this);
        }

        internal override CommandBindingCollection SetupCommands()
        {
            var commandBindings = base.SetupCommands();
            commandBindings.Add(new CommandBinding(CommandList.OkCommand, ExecuteOk, CanExecuteOk));
            commandBindings.Add(new CommandBinding(BrowseCommand, ExecuteBrowse));
            return commandBindings;
        }

        private void CanExecuteOk(object sender, CanExecuteRoutedEventArgs e)
        {
            // With an empty exporter list, index 0 fails the upper bound, so OK stays disabled.
            e.CanExecute = ExportFile != null && ExportSelectedIndex >= 0 && ExportSelectedIndex < ExportList.Count;
            e.Handled = true;
        }

        private void ExecuteOk(object sender, ExecutedRoutedEventArgs e)
        {
            // If the view is not a Window, OK does nothing.
            if (View is Window view)
            {
                view.DialogResult = true;
            }
        }

        private void ExecuteBrowse(object sender, ExecutedRoutedEventArgs e)
        {
            // OverwritePrompt is off, so picking an existing file asks no question.
            SaveFileDialog dialog = new SaveFileDialog
            {
                Title = "Export file",
                Filter = "All files (*.*)|*.*",
                OverwritePrompt = false
            };
            // The dialog starts in the folder and with the name of the current file when one is
            // set.
            if (ExportFile != null)
            {
                dialog.InitialDirectory = ExportFile.DirectoryName;
                dialog.FileName = ExportFile.Name;
            }

            if (dialog.ShowDialog() == true)
            {
                ExportFile = new FileInfo(dialog.FileName);
                // The view binds the path through ExportFileName, so that name is raised rather
                // than ExportFile.
                ViewModel.OnPropertyChanged("ExportFileName");
            }
        }
    }

    public class ExportModuleViewModel : ViewModelBase
    {
        private readonly ExportModuleContent content;

        public override ContentBase Content { get { return content; } }

        public List<string> ExportList { get { return content.ExportList; } }

        public int ExportSelectedIndex
        {
            get { return content.ExportSelectedIndex; }
            set { content.ExportSelectedIndex = value; }
        }

        public string ExportFileName
        {
            // An unset file shows as an empty string.
            get { return content.ExportFile?.FullName ?? string.Empty; }
            // Blank or whitespace text clears the file, which disables OK. Any other text becomes
            // a FileInfo, whose constructor throws on an invalid path.
            set { content.ExportFile = string.IsNullOrWhiteSpace(value) ? null : new FileInfo(value); }
        }

        public RoutedUICommand BrowseCommand { get { return ExportModuleContent.BrowseCommand; } }

        public ExportModuleViewModel(ExportModuleContent content)
        {
            this.content = content;
        }
    }
}
