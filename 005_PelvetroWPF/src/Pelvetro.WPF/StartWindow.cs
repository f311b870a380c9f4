/*
 * Backs the start window: the constructor fills four view-model lists from the configuration's
 * recent list, example files and locations, adds an optional resume item, and then creates the
 * StartWindowViewModel that exposes them to the view. The resume, new and open commands close or
 * open a document through the content editor, queue a file task, and set the window's DialogResult
 * to true. ExternalCommandComplete rebuilds the recent list after file commands and both location
 * lists after location commands, then raises property-changed by name on the view model. Each
 * Build method clears its list before refilling it, so repeated calls replace items rather than
 * append them.
 */
#region Using Directives

using System;
using System.IO;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Input;
using System.Collections.ObjectModel;
using Pelvetro.Engine;
using Pelvetro.DataController;


#endregion

namespace Pelvetro.WPF
{
    public class StartWindowContent : ContentBase
    {
        #region Private Data Members

        /// <summary>
        /// Recent and example entries share one item type; each item's Index is the list's Count at
        /// the moment it was added.
        /// </summary>
        private readonly ViewModelList<StrtRecentFileItemViewModel, StrtRecentFileItemContent> recentItems;
        private readonly ViewModelList<StrtRecentFileItemViewModel, StrtRecentFileItemContent> exampleItems;
        private readonly ViewModelList<StrtLocationItemViewModel, StrtLocationItemContent> onlineLocations;
        private readonly ViewModelList<StrtLocationItemViewModel, StrtLocationItemContent> localLocations;
        /// <summary>
        /// Held as IContentEditor so commands can be processed and tasks queued directly, but
        /// exposed through DataProvider only as IDataProvider.
        /// </summary>
        private readonly IContentEditor dataProvider;

        #endregion

        public override IDataProvider DataProvider => dataProvider;

        public StrtRecentFileItemViewModel ResumeItem { get; set; }
        public ObservableCollection<StrtRecentFileItemViewModel> RecentItems => recentItems.Items;
        public ObservableCollection<StrtRecentFileItemViewModel> ExampleItems => exampleItems.Items;
        public ObservableCollection<StrtLocationItemViewModel> OnlineLocations => onlineLocations.Items;
        public ObservableCollection<StrtLocationItemViewModel> LocalLocations => localLocations.Items;

        #region Constructors

        public StartWindowContent(IContentEditor dataProvider) : base(null)//null because this is the main content of a window
        {
            this.dataProvider = dataProvider;

            // setup the resume option
            RecentFile current = UICommon.Configuration.RecentList.CurrentFile;
            // A missing current file or one with an empty display name leaves ResumeItem null,
            // which makes the view model's CurrentItemVisibility collapse the resume entry.
            if ((current != null) && (current.DisplayName.Length > 0))
            {
                // The resume item is given index 0 and is never added to any of the lists below.
                StrtRecentFileItemContent item = new(current.DisplayName, current.ToolTip, 0, this);
                ResumeItem = item.ViewModel as StrtRecentFileItemViewModel;
            }

            // The lists must exist before the Build calls below, because each of those calls Clear
            // and Add on them.
            recentItems = new();
            exampleItems = new();
            onlineLocations = new();
            localLocations = new();

            // check for app and recent files
            BuildRecentFiles();

            // load the example files
            BuildExampleFiles();

            // load the online locations
            BuildOnlineLocations();

            // load local locations
            BuildLocalLocations();

            // set the view model
            ViewModel = new StartWindowViewModel(this);
        }

        #endregion

        #region Setup Methods

        internal override CommandBindingCollection SetupCommands()
        {
            CommandBindingCollection cmdBindings = base.SetupCommands();

            // Adds only the resume command on top of the base bindings; new and open are called
            // directly as internal methods.
            CommandBinding binding = new(CommandList.ResumeLastFileCommand, ExecuteResumeLastFileCommand);
            cmdBindings.Add(binding);

            return cmdBindings;
        }

        #endregion

        #region Command Methods

        public void ExecuteResumeLastFileCommand(object sender, ExecutedRoutedEventArgs e)
        {
            // get the resume file
            RecentFile file = UICommon.Configuration.RecentList.CurrentFile;

            // An empty file name fails the first test and falls through to the error message, as
            // does a path that no longer exists on disk.
            if (file.FileName != string.Empty && File.Exists(file.FileName))
            {
                // FormManager is passed through an as-cast to UIManager.
                new FileOpenAtStartTask(file.FileInfo, dataProvider, dataProvider.FormManager as UIManager).QueueTask();

                // DialogResult is set only when the view is a Window; setting it to true on a
                // window shown with ShowDialog closes that window.
                if (View is Window window)
                    window.DialogResult = true;
            }
            else
            {
                UICommon.ShowErrorMessage($"The file {file.FileName} wasn't found");
            }
        }

        internal void ExecuteNewFileCommand()
        {
            SaveFileDialog dialog = new()
            {
                DefaultExt = ".equ",
                Title = "New document",
                Filter = "EQU files (*.equ)|*.equ|All files (*.*)|*.*",
                InitialDirectory = MathCommon.Configuration.InitialDocumentPath
            };

            // ShowDialog returns a nullable bool, so cancelling the dialog (false or null) leaves
            // the current document untouched.
            if (dialog.ShowDialog() == true)
            {
                // close the current file, ignoring any return codes from it
                FileClose close = new();
                // The close is issued before the new-file task is queued, so the task starts after
                // the current document has been closed.
                dataProvider.ProcessCommand(close);

                // Unlike the open path, the new-file task gets its own fresh Canceler.
                new FileNewTask(new SymFileInfo(dialog.FileName, false, string.Empty, ""), dataProvider, new Canceler()).QueueTask();

                if (View is Window window)
                    window.DialogResult = true;
            }
        }

        internal void ExecuteOpenFileCommand()
        {
            OpenFileDialog dialog = new()
            {
                DefaultExt = ".equ",
                Title = "Open document",
                Filter = "EQU files (*.equ)|*.equ|All files (*.*)|*.*",
                InitialDirectory = MathCommon.Configuration.InitialDocumentPath
            };

            if (dialog.ShowDialog() == true)
            {
                // queue the file open task, it will close the file start the file
                SymFileInfo info = new(dialog.FileName, false, string.Empty, "");

                // close the current file, ignoring any return codes from it
                FileClose close = new();
                dataProvider.ProcessCommand(close);

                // The open path mirrors the new-file path, except that it builds the file info
                // before the close and queues a FileOpenTask with no canceler.
                new FileOpenTask(info, dataProvider).QueueTask();

                if (View is Window window)
                    window.DialogResult = true;
            }
        }

        #endregion

        #region Execute Command Complete Methods

        public override void ExternalCommandComplete(IActionCommand command)
        {
            // Command types that are not listed here are ignored.
            switch (command.Command)
            {
                case ActionCommandType.FileClosed:
                case ActionCommandType.FileSaved:
                case ActionCommandType.FileOpened:
                case ActionCommandType.FileCreated:
                case ActionCommandType.FileSavedAsWithWarnings:
                    BuildRecentFiles();
                    // The string must match StartWindowViewModel's RecentItems property name, or
                    // the bound list will not refresh.
                    ViewModel.OnPropertyChanged("RecentItems");
                    break;

                case ActionCommandType.LocationCreated:
                case ActionCommandType.LocationUpdated:
                case ActionCommandType.LocationDeleted:
                case ActionCommandType.LocationRefreshed:
                case ActionCommandType.LocationsRefreshed:
                    // Both lists are rebuilt because one location can qualify for either list, or
                    // for both: a Development location is eligible online and, being non-HTTP,
                    // locally too.
                    BuildOnlineLocations();
                    BuildLocalLocations();
                    ViewModel.OnPropertyChanged("OnlineLocations");
                    ViewModel.OnPropertyChanged("LocalLocations");
                    break;
            }
        }

        #endregion

        #region Initialization Methods

        /// <summary>
        /// Disconnect from the data provider
        /// </summary>
        internal override void Disconnect()
        {
            // Unregisters this content from the data provider so it no longer receives command
            // completions, then lets the base finish disconnecting.
            dataProvider.RemoveCommandProcessor(this);

            base.Disconnect();
        }

        internal override IInputElement MouseElement() => View;

        /// <summary>
        /// Construct the recent and resume menu items
        /// </summary>
        private void BuildRecentFiles()
        {
            recentItems.Clear();

            foreach (RecentFile recent in UICommon.Configuration.RecentList.Items)
            {
                // Indices follow insertion order; for example, the third recent file gets
                // recentItems.Count = 2.
                StrtRecentFileItemContent item = new(recent.DisplayName, recent.ToolTip, recentItems.Count, this);
                recentItems.Add(item);
            }
        }

        /// <summary>
        /// Construct the example files menu items
        /// </summary>
        private void BuildExampleFiles()
        {
            exampleItems.Clear();

            foreach (SymFileInfo file in UICommon.Configuration.ExampleFiles)
            {
                string toolTip = file.FileName;

                // Online example documents show their URL as the tooltip, and all other example
                // files show their file name.
                if (file.OnlineDoc)
                    toolTip = file.URL;

                StrtRecentFileItemContent item = new(file.Title, toolTip, exampleItems.Count, this);

                exampleItems.Add(item);
            }
        }

        /// <summary>
        /// Construct the online locations menu items
        /// </summary>
        private void BuildOnlineLocations()
        {
            onlineLocations.Clear();

            foreach (SymLocation location in UICommon.Configuration.SymLocations.Items)
            {
                #region Determine Valid Locations

                // Locations are validated only while their status is NotSet; once validation sets
                // a status, the later local pass does not validate them again.
                if (location.Status == LocationStatus.NotSet)
                    location.Validate();

                if (location.Status == LocationStatus.Valid)
                {
                    // Only HTTP and Development locations are initialized here; other valid types
                    // are left for BuildLocalLocations.
                    if (location.LocationType == LocationType.HTTP || location.LocationType == LocationType.Development)
                    {
                        location.Initialize();

                        // The non-null LocationUri check matters because an online item's tooltip
                        // reads LocationUri.AbsoluteUri; DevelopmentVersion must exceed 1, so a
                        // location reporting 1 is excluded.
                        if (location.HasDocuments && location.LocationUri != null && location.DevelopmentVersion > 1)
                        {
                            StrtLocationItemContent item = new StrtLocationItemContent(location, onlineLocations.Count, true, this);
                            onlineLocations.Add(item);
                        }
                    }
                }

                #endregion
            }
        }

        /// <summary>
        /// Lists every valid non-HTTP location that has documents; unlike the online list, it
        /// imposes no URI or DevelopmentVersion condition.
        /// </summary>
        private void BuildLocalLocations()
        {
            localLocations.Clear();

            foreach (SymLocation location in UICommon.Configuration.SymLocations.Items)
            {
                #region Determine Valid Locations

                if (location.Status == LocationStatus.NotSet)
                    location.Validate();

                if (location.Status == LocationStatus.Valid && location.LocationType != LocationType.HTTP)
                {
                    location.Initialize();

                    if (location.HasDocuments)
                    {
                        // isOnline false makes the item's tooltip come from Location.ToolTip
                        // instead of the URI.
                        StrtLocationItemContent item = new(location, localLocations.Count, false, this);
                        localLocations.Add(item);
                    }
                }

                #endregion
            }
        }
        #endregion
    }
}
