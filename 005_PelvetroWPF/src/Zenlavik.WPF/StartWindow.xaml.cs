/*
 * Runs the start dialog that appears before a document is open, offering a resume entry, recent
 * files, example files, and online and local document locations. StartWindowContent reads the
 * shared UICommon configuration to fill one list per section, then creates StartWindowViewModel,
 * which serves those lists and the layout values to the XAML. Mouse handlers in the window
 * code-behind find the clicked item through its DataContext and either call a command method on
 * the content or execute a global command. Every action that opens a file sets DialogResult to
 * true, which closes the dialog. When a file or public-document operation completes,
 * ExternalCommandComplete rebuilds the affected lists.
 */
using Zenlavik.DataController;
using Zenlavik.Engine;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Navigation;

namespace Zenlavik.WPF
{
    /// <summary>
    /// Interaction logic for StartWindow.xaml
    /// </summary>
    public partial class StartWindow : Window
    {
        /// <summary>
        /// Whenever a view model is assigned as DataContext it is connected to this window;
        /// StartWindowViewModel accepts a connection only from a StartWindow.
        /// </summary>
        public StartWindow()
        {
            InitializeComponent();
            DataContextChanged += (sender, e) => (e.NewValue as ViewModelBase)?.Connect(this);
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // With UseShellExecute set, the OS opens the link in the default handler, such as a
            // browser, rather than treating the URI as an executable.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
            e.Handled = true;
        }
        /// <summary>
        /// The click lands on a child element that inherits the window's DataContext, so the view
        /// model is found through OriginalSource; sender and args are passed as null.
        /// </summary>
        private void ResumeMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            StartWindowViewModel viewModel = (e.OriginalSource as FrameworkElement)?.DataContext as StartWindowViewModel;
            if (viewModel?.Content is StartWindowContent content)
                content.ExecuteResumeLastFileCommand(null, null);
        }
        private void NewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            StartWindowViewModel viewModel = (e.OriginalSource as FrameworkElement)?.DataContext as StartWindowViewModel;
            if (viewModel?.Content is StartWindowContent content)
                content.ExecuteNewFileCommand(null, null);
        }
        private void OpenMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            StartWindowViewModel viewModel = (e.OriginalSource as FrameworkElement)?.DataContext as StartWindowViewModel;
            if (viewModel?.Content is StartWindowContent content)
                content.ExecuteOpenFileCommand(null, null);
        }
        /// <summary>
        /// Ignored while a load is running; DialogResult is set first so the dialog closes, then
        /// the command opens the entry at the index it was built with in BuildRecentFiles.
        /// </summary>
        private void RecentFileMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            StrtRecentFileItemViewModel viewModel = (e.OriginalSource as FrameworkElement)?.DataContext as StrtRecentFileItemViewModel;
            if (viewModel?.Content is StrtRecentFileItemContent content && !UICommon.FileLoadInProgress)
            {
                DialogResult = true;
                CommandList.OpenRecentFile.Execute(content.Index, null);
            }
        }
        /// <summary>
        /// Like the recent-file handler, but the index points into the configured example files.
        /// </summary>
        private void ExampleFileMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            StrtRecentFileItemViewModel viewModel = (e.OriginalSource as FrameworkElement)?.DataContext as StrtRecentFileItemViewModel;
            if (viewModel?.Content is StrtRecentFileItemContent content && !UICommon.FileLoadInProgress)
            {
                DialogResult = true;
                CommandList.OpenExampleFile.Execute(content.Index, null);
            }
        }
        /// <summary>
        /// Passes the whole location item, not an index, as the command parameter.
        /// </summary>
        private void OnlineLocationMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            StrtLocationItemViewModel viewModel = (e.OriginalSource as FrameworkElement)?.DataContext as StrtLocationItemViewModel;
            if (viewModel?.Content is StrtLocationItemContent content && !UICommon.FileLoadInProgress)
            {
                DialogResult = true;
                CommandList.OpenPublicDocument.Execute(content, null);
            }
        }
        /// <summary>
        /// Same as the online handler, but routed to the local-document command.
        /// </summary>
        private void LocalLocationMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            StrtLocationItemViewModel viewModel = (e.OriginalSource as FrameworkElement)?.DataContext as StrtLocationItemViewModel;
            if (viewModel?.Content is StrtLocationItemContent content && !UICommon.FileLoadInProgress)
            {
                DialogResult = true;
                CommandList.OpenLocalDocument.Execute(content, null);
            }
        }

    }

    /// <summary>
    /// Builds the start dialog's lists from configuration and carries out its file commands against
    /// the editor passed in.
    /// </summary>
    public class StartWindowContent : ContentBase
    {
        private readonly IContentEditor dataProvider;

        /// <summary>
        /// Each list pairs item contents with their view models; RecentItems and the other
        /// properties expose the view-model side for binding.
        /// </summary>
        private readonly ViewModelList<StrtRecentFileItemViewModel, StrtRecentFileItemContent> recentItems;
        private readonly ViewModelList<StrtRecentFileItemViewModel, StrtRecentFileItemContent> exampleItems;
        private readonly ViewModelList<StrtLocationItemViewModel, StrtLocationItemContent> onlineLocations;
        private readonly ViewModelList<StrtLocationItemViewModel, StrtLocationItemContent> localLocations;

        public override IDataProvider DataProvider => dataProvider;
        public StrtRecentFileItemViewModel ResumeItem { get; set; } = null;
        public ObservableCollection<StrtRecentFileItemViewModel> RecentItems => recentItems.Items;
        public ObservableCollection<StrtRecentFileItemViewModel> ExampleItems => exampleItems.Items;
        public ObservableCollection<StrtLocationItemViewModel> OnlineLocations => onlineLocations.Items;
        public ObservableCollection<StrtLocationItemViewModel> LocalLocations => localLocations.Items;
        /// <summary>
        /// Shown only when a saved screen configuration exists.
        /// </summary>
        public bool ShowResumeButton => UICommon.ScreenConfig.Length > 0;

        public bool ShowGettingStarted
        {
            get => UICommon.ShowGettingStarted;
            set => UICommon.ShowGettingStarted = value;
        }

        /// <summary>
        /// The lists must exist before the Build calls fill them, and the view model is created
        /// last so it wraps the finished content.
        /// </summary>
        public StartWindowContent(IContentEditor dataProvider) : base(null)
        {
            this.dataProvider = dataProvider;
            RecentFile currentFile = UICommon.Configuration.RecentList.CurrentFile;
            if (currentFile != null && currentFile.DisplayName.Length > 0)
            {
                // The resume entry takes index 0, matching the current file, and only its view
                // model is kept.
                ResumeItem = new StrtRecentFileItemContent(
                    currentFile.DisplayName, currentFile.ToolTip, 0, this).ViewModel as StrtRecentFileItemViewModel;
            }
            recentItems = new ViewModelList<StrtRecentFileItemViewModel, StrtRecentFileItemContent>();
            exampleItems = new ViewModelList<StrtRecentFileItemViewModel, StrtRecentFileItemContent>();
            onlineLocations = new ViewModelList<StrtLocationItemViewModel, StrtLocationItemContent>();
            localLocations = new ViewModelList<StrtLocationItemViewModel, StrtLocationItemContent>();
            BuildRecentFiles();
            BuildExampleFiles();
            BuildOnlineLocations();
            BuildLocalLocations();
            ViewModel = new StartWindowViewModel(this);
        }
        /// <summary>
        /// Adds the resume command to the base bindings so the routed command reaches
        /// ExecuteResumeLastFileCommand.
        /// </summary>
        internal override CommandBindingCollection SetupCommands()
        {
            CommandBindingCollection commandBindings = base.SetupCommands();

            commandBindings.Add(new CommandBinding(CommandList.ResumeLastFileCommand, ExecuteResumeLastFileCommand));
            return commandBindings;
        }
        public void ExecuteResumeLastFileCommand(object sender, ExecutedRoutedEventArgs e)
        {
            // Stops if closing the current document is refused, for example when the user cancels.
            if (!dataProvider.CommandValidator.ValidateCloseFile(dataProvider).Valid)
                return;
            RecentFile currentFile = UICommon.Configuration.RecentList.CurrentFile;
            // Only an existing file is reopened; otherwise an error names the missing path and the
            // dialog stays open.
            if (currentFile.FileName != string.Empty && System.IO.File.Exists(currentFile.FileName))
            {
                FileOpenAtStartTask openCurrent = new FileOpenAtStartTask(
                    currentFile.FileInfo, dataProvider, dataProvider.FormManager as UIManager, new Canceler());

                // The open runs as a prioritized background task, and the dialog closes without
                // waiting for it.
                openCurrent.QueueTask(ThreadedTaskProcessorQueue.Prioritized);

                if (View is Window window)
                    window.DialogResult = true;
            }
            else
            {
                UICommon.ShowErrorMessage(String.Format("The file {0} wasn't found", currentFile.FileName));
            }
        }
        /// <summary>
        /// Picks a path with a save dialog, closes any open document, then queues a task that
        /// creates the new file; cancelling the dialog changes nothing.
        /// </summary>
        internal void ExecuteNewFileCommand(object sender, ExecutedRoutedEventArgs e)
        {
            if (!dataProvider.CommandValidator.ValidateCloseFile(dataProvider).Valid)
                return;
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog
            {
                DefaultExt = ".equ", // Default file extension
                Title = "New document",
                Filter = "EQU files (*.equ)|*.equ|All files (*.*)|*.*", // Filter files by extension
                InitialDirectory = MathCommon.Configuration.InitialDocumentPath
            };

            // Show save file dialog box
            bool? result = dlg.ShowDialog();

            // Process save file dialog box results
            if (result == true)
            {
                // Close all other files
                FileClose closeCommand = new FileClose();
                // The close is processed before the new-file task is queued, so the task starts
                // with no document open.
                dataProvider.ProcessCommand(closeCommand);

                // Open the selected file
                SymFileInfo fInfo = new SymFileInfo(dlg.FileName, false, string.Empty, string.Empty);

                FileNewTask ft = new FileNewTask(fInfo, dataProvider, new Canceler());
                ft.QueueTask(ThreadedTaskProcessorQueue.Prioritized);
                if (View is Window window)
                    window.DialogResult = true;
            }
        }
        /// <summary>
        /// Mirrors ExecuteNewFileCommand with an open dialog and FileOpenTask.
        /// </summary>
        internal void ExecuteOpenFileCommand(object sender, ExecutedRoutedEventArgs e)
        {
            if (!dataProvider.CommandValidator.ValidateCloseFile(dataProvider).Valid)
                return;
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog
            {
                DefaultExt = ".equ", // Default file extension
                Title = "Open document",
                Filter = "EQU files (*.equ)|*.equ|All files (*.*)|*.*", // Filter files by extension
                InitialDirectory = MathCommon.Configuration.InitialDocumentPath
            };

            // Show open file dialog box
            bool? result = dlg.ShowDialog();

            // Process open file dialog box results
            if (result == true)
            {
                // Close all other files
                SymFileInfo fInfo = new SymFileInfo(dlg.FileName, false, string.Empty, string.Empty);
                FileClose closeCommand = new FileClose();
                dataProvider.ProcessCommand(closeCommand);

                // Open the selected file
                FileOpenTask ft = new FileOpenTask(fInfo, dataProvider, new Canceler());
                ft.QueueTask(ThreadedTaskProcessorQueue.Prioritized);
                if (View is Window window)
                    window.DialogResult = true;
            }
        }
        /// <summary>
        /// Runs when the editor reports that a command finished; other command types are ignored.
        /// </summary>
        public override void ExternalCommandComplete(IActionCommand command)
        {
            switch (command.Command)
            {
                case ActionCommandType.FileRevertComplete:
                case ActionCommandType.FileSaveComplete:
                case ActionCommandType.FileSaveAsComplete:
                case ActionCommandType.FileNewComplete:
                case ActionCommandType.FileOpenComplete:
                    // Any completed file operation may change the recent list, so it is rebuilt
                    // and the binding is told.
                    BuildRecentFiles();
                    ViewModel.OnPropertyChanged("RecentItems");
                    break;
                case ActionCommandType.PublicDocumentCheckComplete:
                case ActionCommandType.PublicDocumentCheckProgress:
                case ActionCommandType.PublicDocumentLoadList:
                case ActionCommandType.PublicDocumentLoadProgress:
                case ActionCommandType.PublicDocumentLoadComplete:
                    // Location status can change while public documents are checked or loaded, so
                    // both location lists are rebuilt.
                    BuildOnlineLocations();
                    BuildLocalLocations();
                    ViewModel.OnPropertyChanged("RecentLocations");
                    break;
            }
        }

        /// <summary>
        /// Stops receiving command notifications before the base cleanup.
        /// </summary>
        internal override void Disconnect()
        {
            dataProvider.RemoveCommandProcessor(this);
            base.Disconnect();
        }

        internal override IInputElement MouseElement() => View;


        /// <summary>
        /// Indices follow list position: the first entry gets 0, the next 1, and so on, and the
        /// recent-file command later uses that number to pick the file.
        /// </summary>
        private void BuildRecentFiles()
        {
            recentItems.Clear();
            foreach (RecentFile recentFile in UICommon.Configuration.RecentList.Items)
            {
                StrtRecentFileItemContent docContent = new StrtRecentFileItemContent(recentFile.DisplayName, recentFile.ToolTip, recentItems.Count, this);
                recentItems.Add(docContent);
            }
        }
        /// <summary>
        /// Online examples show their URL as the tooltip; the others show the file name.
        /// </summary>
        private void BuildExampleFiles()
        {
            exampleItems.Clear();
            foreach (SymFileInfo exampleFileInfo in UICommon.Configuration.ExampleFiles)
            {
                string tip = exampleFileInfo.FileName;
                if (exampleFileInfo.OnlineDoc)
                    tip = exampleFileInfo.URL;
                StrtRecentFileItemContent docContent = new StrtRecentFileItemContent(exampleFileInfo.Title, tip, exampleItems.Count, this);
                exampleItems.Add(docContent);
            }
        }
        /// <summary>
        /// Validates each location that is still uninitialized, then lists valid public and
        /// development locations that have documents, a URI and at least one online version;
        /// skipped locations take no index, so indices stay contiguous.
        /// </summary>
        private void BuildOnlineLocations()
        {
            onlineLocations.Clear();
            foreach (SymLocation symLocation in UICommon.Configuration.PelvetroLocations.Items)
            {
                if(symLocation.Status == LocationStatus.Uninitialized)
                    symLocation.Validate();

                if (symLocation.Status == LocationStatus.Valid)
                {
                    if (symLocation.LocationType == LocationType.Public || symLocation.LocationType == LocationType.Development)
                    {
                        symLocation.Initialize();
                        if (symLocation.HasDocuments && symLocation.LocationUri != null && symLocation.OnlineVersions.Any())
                        {
                            StrtLocationItemContent docContent = new StrtLocationItemContent(symLocation, onlineLocations.Count, true, this);
                            onlineLocations.Add(docContent);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Takes every valid location that is not public, so a development location that has
        /// documents can appear here and in the online list.
        /// </summary>
        private void BuildLocalLocations()
        {
            localLocations.Clear();
            foreach (SymLocation symLocation in UICommon.Configuration.PelvetroLocations.Items)
            {
                if(symLocation.Status == LocationStatus.Uninitialized)
                    symLocation.Validate();

                if (symLocation.Status == LocationStatus.Valid && symLocation.LocationType != LocationType.Public)
                {
                    symLocation.Initialize();
                    if (symLocation.HasDocuments)
                    {
                        // The false argument sets this item apart from the online items, which
                        // pass true.
                        StrtLocationItemContent docContent = new StrtLocationItemContent(symLocation, localLocations.Count, false, this);
                        localLocations.Add(docContent);
                    }
                }
            }
        }
   }
    /// <summary>
    /// Exposes the content's lists and derived layout values for the dialog's bindings.
    /// </summary>
    public class StartWindowViewModel : KeyViewModelBase
    {
        private readonly StartWindowContent content;
        public override FrameworkElement KeyboardFocusedControl => null;
        /// <summary>
        /// Hiding the getting-started column sets its width to zero pixels; showing it gives it one
        /// star of the grid's width.
        /// </summary>
        public GridLength FirstColumnWidth
        {
            get
            {
                if (!content.ShowGettingStarted)
                    return new GridLength(0.0, GridUnitType.Pixel);
                return new GridLength(1.0, GridUnitType.Star);
            }
        }
        public Visibility FirstColumnVisibility
        {
            get
            {
                if (!content.ShowGettingStarted)
                    return Visibility.Collapsed;
                return Visibility.Visible;
            }
        }
        public Visibility CurrentItemVisibility
        {
            get
            {
                if (content.ResumeItem == null)
                    return Visibility.Collapsed;
                return Visibility.Visible;
            }
        }
        /// <summary>
        /// The setter writes the value back to the shared setting and raises change notifications
        /// for both dependent column properties, since they read that setting.
        /// </summary>
        public bool ShowGettingStarted
        {
            get => content.ShowGettingStarted;
            set
            {
                content.ShowGettingStarted = value;
                OnPropertyChanged("FirstColumnWidth");
                OnPropertyChanged("FirstColumnVisibility");
            }
        }
        public StrtRecentFileItemViewModel ResumeItem => content.ResumeItem;
        public ObservableCollection<StrtRecentFileItemViewModel> RecentItems => content.RecentItems;
        public ObservableCollection<StrtRecentFileItemViewModel> ExampleItems => content.ExampleItems;
        public ObservableCollection<StrtLocationItemViewModel> OnlineLocations => content.OnlineLocations;
        public ObservableCollection<StrtLocationItemViewModel> LocalLocations => content.LocalLocations;

        public override ContentBase Content => content;

        public StartWindowViewModel(StartWindowContent content)
        {
            this.content = content;
        }

        /// <summary>
        /// Connections from any other element are ignored.
        /// </summary>
        public override void Connect(FrameworkElement frameworkElement)
        {
            if (frameworkElement is StartWindow)
                base.Connect(frameworkElement);
        }
        public override void Disconnect(FrameworkElement frameworkElement)
        {
            if (frameworkElement is StartWindow)
                base.Disconnect(frameworkElement);
        }

    }
}
