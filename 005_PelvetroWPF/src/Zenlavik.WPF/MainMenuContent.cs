/*
 * Binds the application's main-menu and developer-menu routed commands to handlers and turns each
 * one into work on the shared content editor. That work is a queued file task, an action command
 * passed to ProcessCommand, or a form-manager dialog. The CanExecute handlers decide availability
 * from several sources: the editor's open document, UICommon.FocusedContent,
 * SaveController.SaveInProgress, the clipboard items, or a unit-test view model passed as the
 * command parameter. The file-open paths share UICommon.FileLoadInProgress as a re-entry guard:
 * they set it before the close check and leave it true once a task is queued. The instance
 * registers itself with the editor as a command processor, so completed commands come back through
 * ExternalCommandComplete, which raises property changes for the recent-files list and the
 * execution-details menu text.
 */
using Exceptionless;
using Zenlavik.DataController;
using Zenlavik.Engine;
using Microsoft.Win32;
using Microsoft.WindowsAPICodePack.Dialogs;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace Zenlavik.WPF
{
    /// <summary>
    /// Menu content whose constructor registers every command binding; apart from the menu-text
    /// fields, its state lives in the editor and in static UICommon and configuration objects.
    /// </summary>
    public class MainMenuContent : ContentBase
    {
        /// <summary>
        /// The editor that receives every action command from this class; DataProvider returns the
        /// same object, so controller.X and DataProvider.X read the same state.
        /// </summary>
        private readonly IContentEditor controller;

        #region ctor

        /// <summary>
        /// Passes null to the base and registers with the controller before binding commands, so
        /// completions of commands issued by the handlers can reach ExternalCommandComplete.
        /// </summary>
        public MainMenuContent(IContentEditor controller)
            : base(null)
        {
            this.controller = controller;
            controller.AddCommandProcessor(this);

            BindMainMenuCommands();
            BindDevMenuCommands();
        }

        #endregion ctor

        #region Properties

        /// <summary>
        /// Each get runs GetRecentFiles again and builds new MenuItem objects, so raising a
        /// property change for this name is enough to rebuild the recent-files menu from the
        /// current configuration.
        /// </summary>
        public IEnumerable<MenuItem> RecentFilesItems
        {
            get
            {
                return GetRecentFiles();
            }
        }

        /// <summary>
        /// Exposes the editor as the data provider; the execution-details, cache and clipboard
        /// handlers read and write state through this property.
        /// </summary>
        public override IDataProvider DataProvider
        {
            get
            {
                return controller;
            }
        }

        /// <summary>
        /// A plain field with no change notification of its own, so every write to it is followed
        /// by ViewModel.OnPropertyChanged with this name.
        /// </summary>
        public string ExecutionDetailsMenuItemText = "Execution details ON";

        /// <summary>
        /// Toggled by ExecuteDisableCache, which derives the text from the cache state after
        /// flipping it: when caching is on, the item offers to disable it.
        /// </summary>
        public string DisableCacheMenuItemText = "Disable cache";

        /// <summary>
        /// ExecutePerfomanceLog reads this flag; a new log is attached only when it is true at the
        /// moment the command runs.
        /// </summary>
        public bool PerformanceLogChecked { get; set; } = false;

        #endregion Properties

        /// <summary>
        /// Runs after the base handling for each completed command. Only a successful new, open,
        /// save or save-as makes the recent-files menu re-read the configuration; failed or other
        /// commands leave it as it is.
        /// </summary>
        public override void ExternalCommandComplete(IActionCommand command)
        {
            base.ExternalCommandComplete(command);

            switch (command.Command)
            {
                case ActionCommandType.FileNew:
                case ActionCommandType.FileOpen:
                case ActionCommandType.FileSave:
                case ActionCommandType.FileSaveAs:
                    if (command.Status == ActionCommandStatus.Success)
                    {
                        ViewModel.OnPropertyChanged("RecentFilesItems");
                    }
                    break;

                case ActionCommandType.NotifyExecDetailsOnOff:
                    // The text is recomputed from the provider's current status rather than from
                    // the command, so it matches whichever handler last changed the status.
                    ExecutionDetailsMenuItemText = DataProvider.CalculationDetailsStatus == ExecDetailStatus.DetailsOn ? "Execution details ON" : "Execution details OFF";
                    ViewModel.OnPropertyChanged("ExecutionDetailsMenuItemText");
                    break;
            }
        }

        /// <summary>
        /// Forwards straight to the controller, so handlers that call ProcessCommand and those that
        /// call controller.ProcessCommand reach the same place.
        /// </summary>
        public override void ProcessCommand(IActionCommand command)
        {
            controller.ProcessCommand(command);
        }

        #region Command bindings

        /// <summary>
        /// Bindings given a CanExecute handler are enabled only when that handler sets
        /// e.CanExecute. For a binding without one, WPF treats the command as executable whenever
        /// the binding has an Executed handler.
        /// </summary>
        private void BindMainMenuCommands()
        {
            RegisterCommand(CommandList.ShowDocumentExplorer, ExecuteShowDocumentExplorer);
            RegisterCommand(CommandList.ShowUnitTestRunner, ExecuteShowUnitTestRunner);
            RegisterCommand(CommandList.ShowObjectBrowser, ExecuteShowObjectBrowser);
            RegisterCommand(CommandList.ShowExecutionDetails, ExecuteShowExecutionDetails);
            RegisterCommand(CommandList.ShowSymClipboard, ExecuteShowPelvetroClipboard);
            RegisterCommand(CommandList.ShowErrorList, ExecuteShowErrorList);
            RegisterCommand(CommandList.ShowCommandList, ExecuteShowCommandList);
            RegisterCommand(CommandList.ShowReferenceSearch, ExecuteShowReferenceSearch);
            RegisterCommand(CommandList.ShowQuickAccessList, ExecuteShowQuickAccessList);
            RegisterCommand(CommandList.ShowAboutBox, ExecuteShowAboutBox);
            RegisterCommand(CommandList.ShowUsersGuide, ExecuteShowUsersGuide);
            RegisterCommand(CommandList.SendFeedback, ExecuteSendFeedback);
            RegisterCommand(CommandList.CloseDocument, ExecuteCloseDocument, CanExecuteCloseDocument);
            RegisterCommand(CommandList.New, ExecuteNew);
            RegisterCommand(CommandList.Open, ExecuteOpen);
            RegisterCommand(CommandList.OpenPublicDocument, ExecuteOpenOnline);
            RegisterCommand(CommandList.OpenLocalDocument, ExecuteOpenLocal);
            RegisterCommand(CommandList.StartWindow, ExecuteStartWindow);
            RegisterCommand(CommandList.InsertImageCommand, ExecuteInsertImage, CanExecuteInsertImage);
            RegisterCommand(CommandList.SaveImageAsCommand, ExecuteSaveImageAs, CanExecuteSaveImageAs);
            RegisterCommand(CommandList.Save, ExecuteSave, CanExecuteSave);
            RegisterCommand(CommandList.SaveDocument, ExecuteSaveDocument, CanExecuteSaveDocument);
            RegisterCommand(CommandList.SaveAs, ExecuteSaveAs, CanExecuteSaveAs);
            RegisterCommand(CommandList.Print, ExecutePrint, CanExecutePrint);
            RegisterCommand(CommandList.ExitCommand, ExecuteExit);
            RegisterCommand(CommandList.SaveAll, ExecuteSaveAll, CanExecuteSaveAll);
            RegisterCommand(CommandList.FindExpression, ExecuteShowFind, CanExecuteShowFind);
            RegisterCommand(CommandList.ReplaceExpression, ExecuteShowReplace, CanExecuteShowReplace);
            RegisterCommand(CommandList.DeprecatedUpdate, ExecuteUpdateDeprecated);
            RegisterCommand(CommandList.UndoCommand, ExecuteMainMenuUndo, CanExecuteMainMenuUndo);
            RegisterCommand(CommandList.RedoCommand, ExecuteMainMenuRedo, CanExecuteMainMenuRedo);
            RegisterCommand(CommandList.OpenRecentFile, ExecuteOpenRecentFile);
            RegisterCommand(CommandList.OpenExampleFile, ExecuteOpenExampleFile);
            RegisterCommand(CommandList.DefaultScreenLayout, ExecuteDefaultScreenLayout);
            RegisterCommand(CommandList.CloseAllDocuments, ExecuteCloseAllDocuments);
            RegisterCommand(CommandList.RefreshAllDocuments, ExecuteRefreshAllDocuments);
            RegisterCommand(CommandList.BuildCode, ExecuteBuildCode, CanExecuteBuildCode);
            RegisterCommand(CommandList.BuildCodeAll, ExecuteBuildCodeAll, CanExecuteBuildCodeAll);
            RegisterCommand(CommandList.BuildCodeCancel, ExecuteBuildCodeCancel);
            RegisterCommand(CommandList.SymLocationsCommand, ExecuteLibraryLocationsCommand);
            RegisterCommand(CommandList.OptionsCommand, ExecuteOptionsCommand);
            RegisterCommand(CommandList.DocumentOptionsCommand, ExecuteDocumentOptionsCommand, CanExecuteDocumentOptionsCommand);
            RegisterCommand(CommandList.RunAllDocUnitTestsCommand, ExecuteRunAllDocUnitTests, CanExecuteRunAllDocUnitTests);
            RegisterCommand(CommandList.RunDebugDocUnitTestsCommand, ExecuteRunDebugDocUnitTests, CanExecuteRunDebugDocUnitTests);
            RegisterCommand(CommandList.RunSelectedDocUnitTestsCommand, ExecuteRunSelectedDocUnitTests, CanExecuteRunSelectedDocUnitTests);
            RegisterCommand(CommandList.CancelDocUnitTestsCommand, ExecuteCancelUnitTests, CanExecuteCancelUnitTests);
            RegisterCommand(CommandList.ClearDetailsCommand, ExecuteClearDetails, CanExecuteClearDetails);
            RegisterCommand(CommandList.ExecutionDetailsOnOffCommand, ExecuteDetailsOnOff, CanExecuteDetailsOnOff);
            // The lock command shares the on/off CanExecute handler, so it is always enabled as
            // well.
            RegisterCommand(CommandList.ExecutionDetailsLockCommand, ExecuteDetailsLocked, CanExecuteDetailsOnOff);
            RegisterCommand(CommandList.DeleteClipboardCommand, ExecuteDeleteClipboard, CanExecuteDeleteClipboard);
            RegisterCommand(CommandList.ClearClipboardCommand, ExecuteClearClipboard, CanExecuteClearClipboard);
            RegisterCommand(CommandList.SortClipboardCommand, ExecuteSortClipboard, CanExecuteSortClipboard);
        }

        /// <summary>
        /// Developer-menu commands all have no CanExecute handler, so each stays enabled.
        /// </summary>
        private void BindDevMenuCommands()
        {
            RegisterCommand(CommandList.ShowCommandTesting, ExecuteShowCommandTesting);
            RegisterCommand(CommandList.ClearCache, ExecuteClearCache);
            RegisterCommand(CommandList.DisableCache, ExecuteDisableCache);
            RegisterCommand(CommandList.ForceGC, ExecuteForceGC);
            RegisterCommand(CommandList.ViewTypeInferencer, ExecuteViewTypeInferencer);
            RegisterCommand(CommandList.DisplayCounters, ExecuteDisplayCounters);
            RegisterCommand(CommandList.ClearTimers, ExecuteClearTimers);
            RegisterCommand(CommandList.TypeInferenceLog, ExecuteTypeInferenceLog);
            RegisterCommand(CommandList.PerformanceLog, ExecutePerfomanceLog);
            RegisterCommand(CommandList.TestUnhandledException, ExecuteTestUnhandledException);
            RegisterCommand(CommandList.TestHandledException, ExecuteTestHandledException);
            RegisterCommand(CommandList.SetWindowSize, ExecuteSetWindowSize);
            RegisterCommand(CommandList.SaveScreenConfig, ExecuteSaveScreenConfig);
        }

        /// <summary>
        /// Registers the binding as a class binding on Window, so the handler answers the routed
        /// command in every Window instance, including the modal dialogs opened from this class,
        /// not just the main window.
        /// </summary>
        private static void RegisterCommand(ICommand command, ExecutedRoutedEventHandler executed, CanExecuteRoutedEventHandler canExecute = null)
        {
            var binding = new CommandBinding(command, executed, canExecute);
            System.Windows.Input.CommandManager.RegisterClassCommandBinding(typeof(Window), binding);
        }

        #endregion Command bindings

        #region Main Menu Items

        /// <summary>
        /// Lazily yields one item per recent-list entry and yields nothing when the configuration
        /// isn't loaded. The counter restarts with each enumeration, so the third entry always
        /// carries CommandParameter 2, the position that ExecuteOpenRecentFile passes back to
        /// RecentList.Get.
        /// </summary>
        private IEnumerable<MenuItem> GetRecentFiles()
        {
            if (UICommon.Configuration != null)
            {
                var index = 0;
                foreach (var item in UICommon.Configuration.RecentList.Items)
                {
                    yield return new MenuItem()
                    {
                        Header = item.DisplayName,
                        CommandParameter = index++,
                        Command = CommandList.OpenRecentFile,
                        ToolTip = item.ToolTip
                    };
                }
            }
        }

        /// <summary>
        /// The flag blocks a second open while one is running. A blocked call still marks the
        /// command handled, so it doesn't route any further.
        /// </summary>
        private void ExecuteOpenRecentFile(object sender, ExecutedRoutedEventArgs e)
        {
            if (!UICommon.FileLoadInProgress)
            {
                UICommon.FileLoadInProgress = true; // This will be cleared in the Task

                // The parameter is the boxed index set in GetRecentFiles; unboxing it with a cast
                // requires an int.
                var index = (int)e.Parameter;
                var recentFile = UICommon.Configuration.RecentList.Get(index);

                var validation = controller.CommandValidator.ValidateCloseFile(controller);
                // If the user declines to close the current file, the flag drops back to false so
                // a later open can proceed; on success it stays true for the queued task.
                UICommon.FileLoadInProgress = validation.Valid; // cleared when the user cancels
                if (validation.Valid)
                {
                    var fileClose = new FileClose();

                    // The current file is closed synchronously before the open is queued, so the
                    // new task never runs alongside the old document.
                    controller.ProcessCommand(fileClose);

                    var fileOpenTask = new FileOpenTask(recentFile.FileInfo, controller, null);
                    fileOpenTask.QueueTask(0);
                }
            }
            e.Handled = true;
        }

        /// <summary>
        /// Opens a file from the configured example list by index, fetching it from an online
        /// location whose latest available version is requested.
        /// </summary>
        private void ExecuteOpenExampleFile(object sender, ExecutedRoutedEventArgs e)
        {
            if (!UICommon.FileLoadInProgress)
            {
                UICommon.FileLoadInProgress = true; // This will be cleared in the Task

                var index = (int)e.Parameter;
                // Only indexes inside the example list are acted on; for example, with 3 examples
                // only 0, 1 and 2 get past this check.
                if (index >= 0 && index < UICommon.Configuration.ExampleFiles.Count)
                {
                    var file = UICommon.Configuration.ExampleFiles[index];

                    var validation = controller.CommandValidator.ValidateCloseFile(controller);
                    UICommon.FileLoadInProgress = validation.Valid; // cleared when the user cancels
                    if (validation.Valid)
                    {
                        var fileClose = new FileClose();
                        ProcessCommand(fileClose);

                        // URI comparison is not case sensitive.  Force to lower
                        var keyUri = HTTPComm.GetUri(file.URL).AbsoluteUri.ToLower();

                        // Locations are keyed by the lower-cased absolute URI, so the same URL in
                        // a different case finds the same entry.
                        var loc = UICommon.Configuration.PelvetroLocations.GetLocation(keyUri);
                        if (loc == null)
                        {
                            // The first use of an example URL creates, initializes and stores a
                            // public location, so later opens from the same URL reuse it through
                            // the lookup above.
                            loc = SymLocation.CreatePublicLocation("Vendor Documents", file.URL);
                            loc.Initialize();
                            UICommon.Configuration.PelvetroLocations.Add(loc);
                        }
                        else if (loc.Status == LocationStatus.Uninitialized)
                            loc.Refresh(); // validates and initializes it, as the start window does

                        var version = loc.OnlineVersions.OrderByDescending((ver) => ver).FirstOrDefault(); // none when the location can't be reached: the task reports it
                        // With an integral version, D4 zero-pads to at least four digits: 7
                        // becomes "0007" and 12345 stays "12345".
                        var versionString = version.ToString("D4");
                        var ot = new FileOpenOnlineTask(file.FileName, loc, versionString, controller, null);
                        ot.QueueTask(0);
                    }
                }
            }
            e.Handled = true;
        }

        #endregion Main Menu Items

        #region IHasMainMenu

        /// <summary>
        /// Document explorer, clipboard, unit-test runner and object browser are shown through a
        /// ShowWindowCommand sent to the controller. The other show handlers call
        /// FormManager.ShowForm directly with a form name.
        /// </summary>
        private void ExecuteShowDocumentExplorer(object sender, ExecutedRoutedEventArgs e)
        {
            var command = new ShowWindowCommand(DataProvider.FormManager, FormType.DocumentExplorer);
            ProcessCommand(command);
        }

        private void ExecuteShowErrorList(object sender, ExecutedRoutedEventArgs e)
        {
            controller.FormManager.ShowForm("ErrorList");
        }

        private void ExecuteShowCommandList(object sender, ExecutedRoutedEventArgs e)
        {
            controller.FormManager.ShowForm("CommandList");
        }

        private void ExecuteShowReferenceSearch(object sender, ExecutedRoutedEventArgs e)
        {
            controller.FormManager.ShowForm("ReferenceSearch");
        }

        private void ExecuteShowAboutBox(object sender, ExecutedRoutedEventArgs e)
        {
            controller.FormManager.ShowAboutBox();
        }

        /// <summary>
        /// Opens the help pages in the system's default handler for web addresses.
        /// </summary>
        private void ExecuteShowUsersGuide(object sender, ExecutedRoutedEventArgs e)
        {
            DisplayURL(@"http://vendor.example//Webhelp/");
        }

        private void ExecuteSendFeedback(object sender, ExecutedRoutedEventArgs e)
        {
            controller.FormManager.ShowSendFeedback();
        }

        static void DisplayURL(string url)
        {
            // UseShellExecute must be true for Process.Start to hand a URL to the shell's
            // registered handler instead of trying to run it as an executable file.
            Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
        }

        private void ExecuteShowCommandTesting(object sender, ExecutedRoutedEventArgs e)
        {
            controller.FormManager.ShowForm("CommandTesting");
        }

        private void ExecuteShowQuickAccessList(object sender, ExecutedRoutedEventArgs e)
        {
            controller.FormManager.ShowForm("QuickAccessList");
        }

        private void ExecuteShowExecutionDetails(object sender, ExecutedRoutedEventArgs e)
        {
            controller.FormManager.ShowForm("Debug");
        }

        private void ExecuteShowPelvetroClipboard(object sender, ExecutedRoutedEventArgs e)
        {
            var command = new ShowWindowCommand(DataProvider.FormManager, FormType.Clipboard);
            ProcessCommand(command);
        }

        private void ExecuteShowUnitTestRunner(object sender, ExecutedRoutedEventArgs e)
        {
            var command = new ShowWindowCommand(DataProvider.FormManager, FormType.UnitTestRunner);
            ProcessCommand(command);
        }

        private void ExecuteShowObjectBrowser(object sender, ExecutedRoutedEventArgs e)
        {
            var command = new ShowWindowCommand(DataProvider.FormManager, FormType.ObjectBrowser);
            ProcessCommand(command);
        }

        #endregion IHasMainMenu

        #region IAppCommandSource

        /// <summary>
        /// Undo availability is delegated to the focused content. With nothing focused, the command
        /// is disabled and marked handled so no other binding enables it.
        /// </summary>
        private void CanExecuteMainMenuUndo(object sender, CanExecuteRoutedEventArgs e)
        {
            if (UICommon.FocusedContent != null)
            {
                UICommon.FocusedContent.CanExecuteUndo(sender, e);
            }
            else
            {
                e.CanExecute = false;
                e.Handled = true;
            }
        }

        private void ExecuteMainMenuUndo(object sender, ExecutedRoutedEventArgs e)
        {
            // With no focused content, executing undo does nothing.
            UICommon.FocusedContent?.ExecuteUndo(sender, e);
        }

        private void CanExecuteMainMenuRedo(object sender, CanExecuteRoutedEventArgs e)
        {
            if (UICommon.FocusedContent != null)
            {
                UICommon.FocusedContent.CanExecuteRedo(sender, e);
            }
            else
            {
                e.CanExecute = false;
                e.Handled = true;
            }
        }

        private void ExecuteMainMenuRedo(object sender, ExecutedRoutedEventArgs e)
        {
            UICommon.FocusedContent?.ExecuteRedo(sender, e);
        }

        /// <summary>
        /// With focused content, that content decides; otherwise Find is available whenever a
        /// document is open.
        /// </summary>
        private void CanExecuteShowFind(object sender, CanExecuteRoutedEventArgs e)
        {
            if (UICommon.FocusedContent != null)
            {
                UICommon.FocusedContent.CanExecuteFindExpression(sender, e);
            }
            else
            {
                e.CanExecute = (controller.Doc != null);
                e.Handled = true;
            }
        }

        private void CanExecuteShowReplace(object sender, CanExecuteRoutedEventArgs e)
        {
            if (UICommon.FocusedContent != null)
            {
                UICommon.FocusedContent.CanExecuteReplaceExpression(sender, e);
            }
            else
            {
                e.CanExecute = (controller.Doc != null);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Without focused content, Find goes to the controller as a FindCommand with a null
        /// argument; Replace works the same way with a ReplaceCommand.
        /// </summary>
        private void ExecuteShowFind(object sender, ExecutedRoutedEventArgs e)
        {
            if (UICommon.FocusedContent!= null)
            {
                UICommon.FocusedContent.ExecuteFindExpression(sender, e);
            }
            else
            {
                FindCommand command = new FindCommand(null);
                controller.ProcessCommand(command);
            }
        }

        private void ExecuteShowReplace(object sender, ExecutedRoutedEventArgs e)
        {
            if (UICommon.FocusedContent != null)
            {
                UICommon.FocusedContent.ExecuteReplaceExpression(sender, e);
            }
            else
            {
                ReplaceCommand command = new ReplaceCommand(null);
                controller.ProcessCommand(command);
            }
        }

        private void ExecuteUpdateDeprecated(object sender, ExecutedRoutedEventArgs e)
        {
            controller.FormManager.ShowForm("DeprecatedUpdate");
        }

        /// <summary>
        /// A save dialog is used to choose the name of the new document. Marking the command
        /// handled first makes every path count as handled, including a refused close or a
        /// cancelled dialog. Unlike the open paths, this one doesn't touch FileLoadInProgress.
        /// </summary>
        private void ExecuteNew(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;

            var validation = controller.CommandValidator.ValidateCloseFile(controller);
            if (validation.Valid)
            {
                var dialog = new SaveFileDialog();
                dialog.DefaultExt = ".equ";
                dialog.Title = "New document";
                dialog.Filter = "EQU files (*.equ)|*.equ|All files (*.*)|*.*";
                dialog.InitialDirectory = MathCommon.Configuration.InitialDocumentPath;
                // Try to have the default action be save to show the folder
                if (dialog.ShowDialog() == true)
                {
                    var fileClose = new FileClose();
                    // The current document is closed only after the user has picked a file name,
                    // so cancelling the dialog leaves the open document untouched.
                    controller.ProcessCommand(fileClose);

                    // The new-file task gets its own Canceler, while the open tasks in this class
                    // are given null.
                    var fileNewTask = new FileNewTask(new SymFileInfo(dialog.FileName, false, string.Empty, string.Empty), controller, new Canceler());
                    fileNewTask.QueueTask(0);
                }
            }
        }

        /// <summary>
        /// Starts the shared open-file helper in the configured document folder.
        /// </summary>
        private void ExecuteOpen(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;

            OpenFileDialog(MathCommon.Configuration.InitialDocumentPath);
        }

        /// <summary>
        /// Shared by Open and OpenLocal. It sets the guard, asks whether the current file may
        /// close, shows the dialog, and then closes the current file and queues an open task for
        /// the chosen path.
        /// </summary>
        private void OpenFileDialog(string initialPath)
        {
            if (!UICommon.FileLoadInProgress)
            {
                UICommon.FileLoadInProgress = true; // This will be cleared in the Task

                var validation = controller.CommandValidator.ValidateCloseFile(controller);
                UICommon.FileLoadInProgress = validation.Valid; // cleared when the user cancels
                if (validation.Valid)
                {
                    var dialog = new OpenFileDialog();
                    dialog.DefaultExt = ".equ";
                    dialog.Title = "Open document";
                    dialog.Filter = "EQU files (*.equ)|*.equ|All files (*.*)|*.*";
                    dialog.InitialDirectory = initialPath;
                    if (dialog.ShowDialog() == true)
                    {
                        var file = new SymFileInfo(dialog.FileName, false, string.Empty, string.Empty);
                        var close = new FileClose();
                        controller.ProcessCommand(close);

                        var open = new FileOpenTask(file, controller, null);
                        open.QueueTask(0);
                    }
                    else
                    {
                        // Cancelling the dialog clears the guard here, because no task is queued
                        // that would do it.
                        UICommon.FileLoadInProgress = false;
                    }
                }
            }
        }

        /// <summary>
        /// Opens the online-document dialog, preselecting a location when the parameter is a
        /// start-window location item; otherwise the key stays empty. This method neither closes
        /// the current file nor sets FileLoadInProgress, and it does nothing after the modal dialog
        /// returns.
        /// </summary>
        private void ExecuteOpenOnline(object sender, ExecutedRoutedEventArgs e)
        {
            var validation = controller.CommandValidator.ValidateCloseFile(controller);
            if (validation.Valid)
            {
                var keyUri = string.Empty;

                if (e.Parameter != null)
                {
                    var item = e.Parameter as StrtLocationItemContent;
                    if (item != null)
                    {
                        keyUri = item.Location.Key;
                    }
                }

                var content = new OpenOnlineDocContent(keyUri, DataProvider);
                var dialog = new OpenOnlineDocDlg()
                {
                    Owner = View as Window,
                    WindowStartupLocation = WindowStartupLocation.CenterScreen,
                    ShowInTaskbar = true,
                    DataContext = content.ViewModel
                };
                dialog.ShowDialog();
            }
            e.Handled = true;
        }

        /// <summary>
        /// Marks the command handled only when the parameter is a start-window location item; any
        /// other parameter leaves it unhandled so the routed command keeps looking for another
        /// binding.
        /// </summary>
        private void ExecuteOpenLocal(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Parameter != null)
            {
                var item = e.Parameter as StrtLocationItemContent;
                if (item != null)
                {
                    // The file dialog starts in the location's editable path instead of the
                    // configured document folder.
                    OpenFileDialog(item.Location.EditablePath);
                    e.Handled = true;
                }
            }
        }

        private void ExecuteStartWindow(object sender, ExecutedRoutedEventArgs e)
        {
            // Shows the start window modally at a fixed 1200 by 700 size, owned by this content's
            // view when that view is a Window.
            var content = new StartWindowContent(controller);
            var dialog = new StartWindow()
            {
                Owner = View as Window,
                DataContext = content.ViewModel,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                Height = 700,
                Width = 1200,
                ShowInTaskbar = true
            };
            dialog.ShowDialog();
        }

        /// <summary>
        /// e.CanExecute starts false and is set true in only two cases. The first is an active math
        /// expression with exactly one highlighted item whose sub-expression is an empty box. The
        /// second is the document module itself being active with exactly one highlighted item.
        /// </summary>
        private void CanExecuteInsertImage(object sender, CanExecuteRoutedEventArgs e)
        {
            if (UICommon.FocusedContent is DocumentModuleContent doc)
            {
                if (doc.ActiveContent is MathExpressionContent math && doc.GetHighlightedItems().Count() == 1)
                {
                    // only allow replacement of empty box
                    if (math.SubExpr != null && math.SubExpr.MathExpr.NameID == NamesCore.EmptyBox)
                    {
                        e.CanExecute = true;
                    }
                }
                else
                {
                    if (doc.ActiveContent is DocumentModuleContent && doc.GetHighlightedItems().Count() == 1)
                    {
                        e.CanExecute = true;
                    }
                }
            }
            e.Handled = true;
        }

        /// <summary>
        /// Does nothing unless the focused content is a document module. The image is chosen in a
        /// dialog and handed, with that module, to an InsertImageCommand on the controller.
        /// </summary>
        private void ExecuteInsertImage(object sender, ExecutedRoutedEventArgs e)
        {
            if (UICommon.FocusedContent is DocumentModuleContent doc)
            {
                // The dialog starts in the folder that holds the open document's file.
                var fi = new FileInfo(controller.Doc.FileInfo.FileName);
                var initialPath = fi.DirectoryName;
                
                OpenFileDialog dlg = new OpenFileDialog();
                dlg.Title = "Select image";
                dlg.DefaultExt = "*.jpg; *.jfif; *.png; *.gif; *.bmp";
                dlg.Filter = "Image files (*.jpg, *.jfif, *.png, *.gif, *.bmp)|*.jpg; *.jfif; *.png; *.gif; *.bmp|JPEG files (*.jpg)|*.jpg|JFIF files(*.jfif) |*.jfif|PNG files (*.png)|*.png|GIF files (*.gif)|*.gif|BMP files (*.bmp)|*.bmp|All files (*.*)|*.*";
                dlg.InitialDirectory = initialPath;
                if (dlg.ShowDialog() == true)
                {
                    var insertImage = new InsertImageCommand(dlg.FileName, doc);
                    this.controller.ProcessCommand(insertImage);
                }
            }
        }

        /// <summary>
        /// Enabled only when the focused content's active item is a math expression whose
        /// sub-expression is a graph or an image; every other case leaves it disabled.
        /// </summary>
        private void CanExecuteSaveImageAs(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = false;
            if (UICommon.FocusedContent != null)
            {
                var math = UICommon.FocusedContent.ActiveContent as MathExpressionContent;
                if (math != null && math.SubExpr != null)
                {
                    if (math.SubExpr.MathExpr.NameID == NamesGraph.Graph
                        || math.SubExpr.MathExpr.NameID == NamesText.Image)
                    {
                        e.CanExecute = true;
                    }
                }
            }
            e.Handled = true;
        }

        /// <summary>
        /// Renders the focused expression to a bitmap and writes it in the format picked from the
        /// chosen file's extension. The file is created only after a name is chosen and a bitmap
        /// source exists.
        /// </summary>
        private void ExecuteSaveImageAs(object sender, ExecutedRoutedEventArgs e)
        {
            var math = UICommon.FocusedContent.ActiveContent as MathExpressionContent;

            if (math != null && math.SubExpr != null)
            {
                var filename = GetFilePath();
                if (filename != null)
                {
                    var source = ClipboardExpressionList.GetBitmapSource(math.SubExpr.MathExpr, math.DataProvider);
                    if (source != null)
                    {
                        // FileMode.Create overwrites an existing file of the same name; the using
                        // block closes the stream after the encoder has written to it.
                        using (var outStream = new FileStream(filename, FileMode.Create))
                        {
                            BitmapEncoder enc = null;
                            var file = new FileInfo(filename);
                            // The extension is lower-cased, so "Chart.PNG" selects the PNG
                            // encoder. An extension missing from this list, such as ".jpeg", or no
                            // extension at all, falls to the default case and is written as PNG.
                            switch (file.Extension.ToLower())
                            {
                                case ".jpg":
                                    enc = new JpegBitmapEncoder();
                                    break;

                                case ".png":
                                    enc = new PngBitmapEncoder();
                                    break;

                                case ".bmp":
                                    enc = new BmpBitmapEncoder();
                                    break;

                                case ".gif":
                                    enc = new GifBitmapEncoder();
                                    break;

                                case ".tif":
                                    enc = new TiffBitmapEncoder();
                                    break;

                                default:
                                    enc = new PngBitmapEncoder();
                                    break;
                            }
                            if (enc != null)
                            {
                                enc.Frames.Add(BitmapFrame.Create(source));
                                enc.Save(outStream);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the chosen path, or null when the dialog is cancelled; the dialog opens in the
        /// folder of the current document's file.
        /// </summary>
        private string GetFilePath()
        {
            var fi = new FileInfo(controller.Doc.FileInfo.FileName);
            var initialPath = fi.DirectoryName;

            SaveFileDialog dlg = new SaveFileDialog();
            dlg.Title = "Save image";
            dlg.DefaultExt = "*.png";
            dlg.Filter = "JPEG file (*.jpg)|*.jpg|PNG file (*.png)|*.png|GIF files (*.gif)|*.gif|BMP file (*.bmp)|*.bmp|TIFF file (*.tif)|*.tif|All files (*.*)|*.*";
            dlg.InitialDirectory = initialPath;
            if (dlg.ShowDialog() == true)
            {
                return dlg.FileName;
            }
            return null;
        }

        /// <summary>
        /// Recursively unwraps an expression to find image text. An image rendering definition and
        /// a single-parameter Image both recurse into parameter 1. A Properties list recurses into
        /// its first ImageContent entry that has no parameters. A parameterless ImageContent
        /// returns its properties' text, and anything else returns null.
        /// </summary>
        private string GetImageText(MathOnlyObj expr)
        {
            if (NamesRenderingDefinition.IsImage(expr))
            {
                return GetImageText(expr.Parameter(1));
            }
            if (expr.NameID == NamesText.Image && expr.ParameterCount == 1)
            {
                return GetImageText(expr.Parameter(1));
            }
            if (expr.NameID == NamesProperties.Properties)
            {
                foreach (MathOnlyObj property in expr)
                {
                    if (property.NameID == NamesProperties.ImageContent && property.ParameterCount == 0)
                    {
                        return GetImageText(property);
                    }
                }
            }
            else if (expr.NameID == NamesProperties.ImageContent && expr.ParameterCount == 0)
            {
                return expr.Properties.GetText();
            }
            return null;
        }

        /// <summary>
        /// Disabled while a save is running. From the explorer context menu, availability follows
        /// the HasChanged flag of the clicked library or root member; any other member leaves it
        /// disabled. From the main menu it is enabled when the document or any linked library has
        /// changed.
        /// </summary>
        private void CanExecuteSave(object sender, CanExecuteRoutedEventArgs e)
        {
            if (!SaveController.SaveInProgress)
            {
                // if parameter is non-null, the context menu is active
                var item = e.Parameter as ExplorerTreeItemViewModel;
                if (item != null)
                {
                    var content = item.Content as ExplorerTreeItemContent;
                    var lib = content.Container.Member as LibraryMember;
                    if (lib != null)
                    {
                        e.CanExecute = lib.HasChanged;
                    }
                    var doc = content.Container.Member as RootMember;
                    if (doc != null)
                    {
                        e.CanExecute = doc.HasChanged;
                    }
                }
                else if (controller.Doc != null)
                {
                    // For example, an unchanged document with one changed library gives a count of
                    // 1, which enables Save.
                    var count = controller.Doc.ActiveLinkList.GetLibraries().Count(lib => (lib.Member as LibraryMember).HasChanged);
                    e.CanExecute = (count > 0 || controller.Doc.HasChanged);
                }
                else
                {
                    e.CanExecute = false;
                }
            }
            else
            {
                e.CanExecute = false;
            }
            e.Handled = true;
        }

        /// <summary>
        /// Sends a save notification first, then a FileSaveAll starting from the document's root
        /// link with true as its first argument. The context-menu parameter checked in
        /// CanExecuteSave isn't read here.
        /// </summary>
        private void ExecuteSave(object sender, ExecutedRoutedEventArgs e)
        {
            var notify = new NotifySaveCommand();
            controller.ProcessCommand(notify);

            MemberLink link = controller.Doc.ActiveLinkList.GetSingleNode(MemberType.Root);
            var fileSave = new FileSaveAll(true, link.Child);
            controller.ProcessCommand(fileSave);

            e.Handled = true;
        }

        /// <summary>
        /// Disabled during a save. Otherwise it needs both at least one changed linked library and
        /// a changed root. A changed document whose libraries are all unchanged gives a count of 0,
        /// which leaves the command disabled.
        /// </summary>
        private void CanExecuteSaveDocument(object sender, CanExecuteRoutedEventArgs e)
        {
            if (!SaveController.SaveInProgress)
            {
                // if parameter is non-null, the context menu is active
                var count = controller.Doc != null
                    ? controller.Doc.ActiveLinkList.GetLibraries().Count(lib => (lib.Member as LibraryMember).HasChanged)
                    : 0;

                var item = e.Parameter as ExplorerTreeItemViewModel;
                if (item != null)
                {
                    var content = item.Content as ExplorerTreeItemContent;
                    var rootMember = content.Container.Member as RootMember;
                    if (rootMember != null)
                    {
                        // A context-menu item that isn't a root member leaves CanExecute at its
                        // default of false.
                        e.CanExecute = (count > 0 && rootMember.HasChanged);
                    }
                }
                else
                    {
                    e.CanExecute = (controller.Doc != null && count > 0 && controller.Doc.HasChanged);
                }
            }
            else
            {
                e.CanExecute = false;
            }
            e.Handled = true;
        }

        /// <summary>
        /// Sends the same save notification as the other save commands, then saves only the root
        /// member, and only when the root link exists and holds a RootMember.
        /// </summary>
        private void ExecuteSaveDocument(object sender, ExecutedRoutedEventArgs e)
        {
            var notify = new NotifySaveCommand();
            controller.ProcessCommand(notify);

            var link = controller.Doc.ActiveLinkList.GetSingleNode(MemberType.Root);

            if (link != null && link.Child.Member is RootMember)
            {
                var fileSave = new FileSave(link.Child);
                ProcessCommand(fileSave);
            }
        }

        /// <summary>
        /// Save As is offered whenever a document is open, changed or not.
        /// </summary>
        private void CanExecuteSaveAs(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = (controller.Doc != null);
            e.Handled = true;
        }

        private void ExecuteSaveAs(object sender, ExecutedRoutedEventArgs e)
        {
            var notify = new NotifySaveCommand();
            controller.ProcessCommand(notify);

            var link = controller.Doc.ActiveLinkList.GetSingleNode(MemberType.Root);
            var saveAs = new FileSaveAs(link.Child);
            controller.ProcessCommand(saveAs);
            e.Handled = true;
        }

        /// <summary>
        /// A new SaveController is built on every CanExecute query. WPF re-queries commands on
        /// focus and input changes, so this runs often.
        /// </summary>
        private void CanExecuteSaveAll(object sender, CanExecuteRoutedEventArgs e)
        {
            if (controller.Doc != null)
            {
                var save = new SaveController(controller.Doc);
                e.CanExecute = save.HasChanged;
            }
            else
            {
                e.CanExecute = false;
            }
            e.Handled = true;
        }

        /// <summary>
        /// Same steps as ExecuteSave, except the FileSaveAll receives false as its first argument.
        /// </summary>
        private void ExecuteSaveAll(object sender, ExecutedRoutedEventArgs e)
        {
            var notify = new NotifySaveCommand();
            controller.ProcessCommand(notify);

            MemberLink link = controller.Doc.ActiveLinkList.GetSingleNode(MemberType.Root);

            var fileSave = new FileSaveAll(false, link.Child);
            controller.ProcessCommand(fileSave);
            e.Handled = true;
        }

        private void CanExecuteCloseDocument(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = (controller.Doc != null);
            e.Handled = true;
        }

        /// <summary>
        /// The close check runs only when the user actually invokes Close, so the user can decline
        /// before FileClose is sent.
        /// </summary>
        private void ExecuteCloseDocument(object sender, ExecutedRoutedEventArgs e)
        {
            // Moved this from the CanExecute - it was firing too often
            var validation = controller.CommandValidator.ValidateCloseFile(controller);
            if (validation.Valid)
            {
                FileClose fileClose = new FileClose();
                controller.ProcessCommand(fileClose);
            }
            e.Handled = true;
        }

        /// <summary>
        /// Print is offered only when a document module has focus.
        /// </summary>
        private void CanExecutePrint(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = (UICommon.FocusedContent is DocumentModuleContent);
            e.Handled = true;
        }

        /// <summary>
        /// Prints through WPF's print dialog with all pages selected and user page ranges allowed.
        /// The page size is the printer's printable area. The module is reached through the focused
        /// view's data context, and nothing is printed if any step along that path yields null. The
        /// job is named after the module's member.
        /// </summary>
        private void ExecutePrint(object sender, ExecutedRoutedEventArgs e)
        {
            if (UICommon.FocusedContent != null)
            {
                var printDialog = new PrintDialog();
                printDialog.PageRangeSelection = PageRangeSelection.AllPages;
                printDialog.UserPageRangeEnabled = true;

                if (printDialog.ShowDialog() == true)
                {
                    var doc = UICommon.FocusedContent.View.DataContext as EditableViewModelBase;
                    if (doc != null)
                    {
                        var module = doc.Content as ModuleContentBase;
                        if (module != null)
                        {
                            var printArea = new Size(printDialog.PrintableAreaWidth, printDialog.PrintableAreaHeight);

                            var paginatingDoc = module.Print(printArea);
                            if (paginatingDoc != null)
                            {
                                printDialog.PrintDocument(paginatingDoc, module.Container.Member.Name);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Exit goes through the form manager, which owns closing the application window.
        /// </summary>
        private void ExecuteExit(object sender, ExecutedRoutedEventArgs e)
        {
            controller.FormManager.Close();
        }

        #endregion IAppCommandSource

        #region Tools Menu

        private void ExecuteLibraryLocationsCommand(object sender, ExecutedRoutedEventArgs e)
        {
            controller.FormManager.ShowLibraryLocationsDialog();
        }

        private void ExecuteOptionsCommand(object sender, ExecutedRoutedEventArgs e)
        {
            controller.FormManager.ShowOptionsDialog();
        }

        private void CanExecuteDocumentOptionsCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = (controller.Doc != null);
            e.Handled = true;
        }

        private void ExecuteDocumentOptionsCommand(object sender, ExecutedRoutedEventArgs e)
        {
            controller.FormManager.ShowDocumentOptionsDialog();
        }

        #endregion Tools Menu

        #region Build / Rendering

        private void CanExecuteBuildCode(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = (controller.Doc != null);
            e.Handled = true;
        }

        /// <summary>
        /// The rendering cache is cleared and a clear-cache notification is sent before the build
        /// command, so the build of changed items starts without cached renderings.
        /// </summary>
        private void ExecuteBuildCode(object sender, ExecutedRoutedEventArgs e)
        {
            RenderingCache.Clear();

            var notifyClearCacheCommand = new NotifyClearCacheCommand();
            controller.ProcessCommand(notifyClearCacheCommand);

            var buildCodeCommand = new BuildCodeCommand(BuildType.Changed);
            controller.ProcessCommand(buildCodeCommand);
            e.Handled = true;
        }

        private void CanExecuteBuildCodeAll(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = (controller.Doc != null);
            e.Handled = true;
        }

        /// <summary>
        /// Same sequence as BuildCode, but requests a build of everything.
        /// </summary>
        private void ExecuteBuildCodeAll(object sender, ExecutedRoutedEventArgs e)
        {
            RenderingCache.Clear();

            var notifyClearCacheCommand = new NotifyClearCacheCommand();
            controller.ProcessCommand(notifyClearCacheCommand);

            var buildCodeCommand = new BuildCodeCommand(BuildType.All);
            controller.ProcessCommand(buildCodeCommand);
            e.Handled = true;
        }

        private void ExecuteBuildCodeCancel(object sender, ExecutedRoutedEventArgs e)
        {
            // Cancelling reuses BuildCodeCommand with BuildType.Cancel instead of a separate
            // command type.
            var cancelBuildCodeCommand = new BuildCodeCommand(BuildType.Cancel);
            controller.ProcessCommand(cancelBuildCodeCommand);
            e.Handled = true;
        }

        private void ExecuteDefaultScreenLayout(object sender, ExecutedRoutedEventArgs e)
        {
            var defaultScreenLayoutCommand = new DefaultScreenLayout();
            controller.ProcessCommand(defaultScreenLayoutCommand);
            e.Handled = true;
        }

        private void ExecuteCloseAllDocuments(object sender, ExecutedRoutedEventArgs e)
        {
            var closeAllWindowsCommand = new CloseAllWindows();
            controller.ProcessCommand(closeAllWindowsCommand);
            e.Handled = true;
        }

        private void ExecuteRefreshAllDocuments(object sender, ExecutedRoutedEventArgs e)
        {
            var refreshAllWindowsCommand = new RefreshAllWindows();
            controller.ProcessCommand(refreshAllWindowsCommand);
            e.Handled = true;
        }

        #endregion Build / Rendering

        #region Dev Menu

        /// <summary>
        /// Throws out of the command handler so the application's unhandled-exception path can be
        /// exercised from the menu.
        /// </summary>
        private void ExecuteTestUnhandledException(object sender, ExecutedRoutedEventArgs e)
        {
            throw new System.Exception("Generated from test menu item to throw unhandled exception");
        }

        /// <summary>
        /// Throws and catches at once so that exception submission through the data provider can be
        /// tested without crashing.
        /// </summary>
        private void ExecuteTestHandledException(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                throw new System.Exception("Generated from test menu item to throw handled exception");
            }
            catch (System.Exception ex)
            {
                DataProvider.SubmitException(ex);
            }
        }

        private void ExecuteClearCache(object sender, ExecutedRoutedEventArgs e)
        {
            controller.ClearCache();
        }

        /// <summary>
        /// Flips the controller's cache flag and then reads it back through DataProvider, which is
        /// the same object. After caching is switched on, the item reads "Disable cache".
        /// </summary>
        private void ExecuteDisableCache(object sender, ExecutedRoutedEventArgs e)
        {
            controller.CacheEnabled = !controller.CacheEnabled;
            DisableCacheMenuItemText = DataProvider.CacheEnabled ? "Disable cache" : "Enable cache";
            ViewModel.OnPropertyChanged("DisableCacheMenuItemText");
        }

        private void ExecuteForceGC(object sender, ExecutedRoutedEventArgs e)
        {
            System.GC.Collect();
        }

        private void ExecuteViewTypeInferencer(object sender, ExecutedRoutedEventArgs e)
        {
            controller.FormManager.ShowForm("TypeInferenceView");
        }

        private void ExecuteDisplayCounters(object sender, ExecutedRoutedEventArgs e)
        {
            Counters.ToConsole();
        }

        private void ExecuteClearTimers(object sender, ExecutedRoutedEventArgs e)
        {
            SymTimer.ClearAll();
        }

        private void ExecuteTypeInferenceLog(object sender, ExecutedRoutedEventArgs e)
        {
            // Turns type-inference logging on; no menu command here turns it off again.
            TypeInferencer.GenerateLog = true;
        }

        /// <summary>
        /// A new SymLog is attached only when the flag is true; when it is false the existing log
        /// is left in place. The property change is raised in both cases so the menu check mark
        /// refreshes.
        /// </summary>
        private void ExecutePerfomanceLog(object sender, ExecutedRoutedEventArgs e)
        {
            if (PerformanceLogChecked)
            {
                controller.Logging = new SymLog();
            }
            ViewModel.OnPropertyChanged("PerformanceLogChecked");
        }

        #endregion Dev Menu

        #region Unit Tests

        /// <summary>
        /// A non-null Cancel on the unit-test content marks a run in progress, so both run commands
        /// disable until it is cleared. A parameter that isn't a unit-test view model leaves the
        /// query unhandled.
        /// </summary>
        private void CanExecuteRunAllDocUnitTests(object sender, CanExecuteRoutedEventArgs e)
        {
            var vm = e.Parameter as UnitTestViewModel;
            if (vm != null)
            {
                var content = vm.Content as UnitTestContent;
                e.CanExecute = (content.Cancel == null);
                e.Handled = true;
            }
        }

        private void ExecuteRunAllDocUnitTests(object sender, ExecutedRoutedEventArgs e)
        {
            var vm = e.Parameter as UnitTestViewModel;
            if (vm != null)
            {
                var content = vm.Content as UnitTestContent;
                // Setting Cancel before starting marks the run as active.
                // InvalidateRequerySuggested then makes WPF re-query at once, so the run commands
                // disable and Cancel enables without waiting for the next input.
                content.Cancel = new Canceler();
                var task = new UnitTestModuleTask(content, false, SynchronizationContext.Current);
                task.Start();
                System.Windows.Input.CommandManager.InvalidateRequerySuggested();
            }
            e.Handled = true;
        }

        private void CanExecuteRunDebugDocUnitTests(object sender, CanExecuteRoutedEventArgs e)
        {
            var vm = e.Parameter as UnitTestViewModel;
            if (vm != null)
            {
                var content = vm.Content as UnitTestContent;
                e.CanExecute = (content.Cancel == null);
                e.Handled = true;
            }
        }

        private void ExecuteRunDebugDocUnitTests(object sender, ExecutedRoutedEventArgs e)
        {
            var vm = e.Parameter as UnitTestViewModel;
            if (vm != null)
            {
                var content = vm.Content as UnitTestContent;
                content.Cancel = new Canceler();
                var task = new UnitTestModuleTask(content, false, SynchronizationContext.Current);
                // Unlike Run All, which calls Start, this path calls Process directly with the
                // current synchronization context.
                task.Process(SynchronizationContext.Current);
                System.Windows.Input.CommandManager.InvalidateRequerySuggested();
            }
            e.Handled = true;
        }

        private void CanExecuteRunSelectedDocUnitTests(object sender, CanExecuteRoutedEventArgs e)
        {
            var vm = e.Parameter as UnitTestViewModel;
            if (vm != null)
            {
                var content = vm.Content as UnitTestContent;
                // Running selected tests also needs at least one highlighted test; with none
                // highlighted the command stays disabled even when idle.
                e.CanExecute = content.HighlightedItems.Count() > 0 && content.Cancel == null;
                e.Handled = true;
            }
        }

        private void ExecuteRunSelectedDocUnitTests(object sender, ExecutedRoutedEventArgs e)
        {
            var vm = e.Parameter as UnitTestViewModel;
            if (vm != null)
            {
                var content = vm.Content as UnitTestContent;
                content.Cancel = new Canceler();
                // Differs from Run All only in passing true as the second argument.
                var task = new UnitTestModuleTask(content, true, SynchronizationContext.Current);
                task.Start();
                System.Windows.Input.CommandManager.InvalidateRequerySuggested();
            }
            e.Handled = true;
        }

        /// <summary>
        /// Cancel is enabled only while a Canceler is attached to the unit-test content.
        /// </summary>
        private void CanExecuteCancelUnitTests(object sender, CanExecuteRoutedEventArgs e)
        {
            var vm = e.Parameter as UnitTestViewModel;
            if (vm != null)
            {
                var content = vm.Content as UnitTestContent;
                e.CanExecute = content.Cancel != null;
            }
            e.Handled = true;
        }

        private void ExecuteCancelUnitTests(object sender, ExecutedRoutedEventArgs e)
        {
            var vm = e.Parameter as UnitTestViewModel;
            if (vm != null)
            {
                var content = vm.Content as UnitTestContent;
                // Signals the running task through its Canceler, then detaches it so the run
                // commands enable on the next re-query.
                content.Cancel?.Cancel();
                content.Cancel = null;
            }
        }

        #endregion Unit Tests

        #region Execution details menu
        private void CanExecuteClearDetails(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }
        private void ExecuteClearDetails(object sender, ExecutedRoutedEventArgs e)
        {
            var command = new NotifyCommand(ActionCommandType.NotifyExecDetailsClear);
            DataProvider.ProcessCommand(command);
        }
        private void CanExecuteDetailsOnOff(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }
        /// <summary>
        /// Flips details between on and off, and switching off also releases the lock. The
        /// notification sent afterwards has the type that ExternalCommandComplete handles to
        /// refresh the menu text.
        /// </summary>
        private void ExecuteDetailsOnOff(object sender, ExecutedRoutedEventArgs e)
        {
            DataProvider.CalculationDetailsStatus = 
                DataProvider.CalculationDetailsStatus == ExecDetailStatus.DetailsOn ? 
                ExecDetailStatus.DetailsOff : ExecDetailStatus.DetailsOn;
            if (DataProvider.CalculationDetailsStatus == ExecDetailStatus.DetailsOff)
            {
                DataProvider.CalculationDetailLocked = false;
            }
            var command = new NotifyCommand(ActionCommandType.NotifyExecDetailsOnOff);
            DataProvider.ProcessCommand(command);
        }
        /// <summary>
        /// Locking forces details on, and unlocking forces them off. For example, locking while
        /// details are off turns them on.
        /// </summary>
        private void ExecuteDetailsLocked(object sender, ExecutedRoutedEventArgs e)
        {
            DataProvider.CalculationDetailLocked = !DataProvider.CalculationDetailLocked;
            if (DataProvider.CalculationDetailLocked)
            {
                DataProvider.CalculationDetailsStatus = ExecDetailStatus.DetailsOn;
            }
            else
            {
                DataProvider.CalculationDetailsStatus = ExecDetailStatus.DetailsOff;
            }
            var command = new NotifyCommand(ActionCommandType.NotifyExecDetailsOnOff);
            DataProvider.ProcessCommand(command);
        }
        #endregion

        #region Clipboard
        /// <summary>
        /// Delete needs at least one selected clipboard item.
        /// </summary>
        private void CanExecuteDeleteClipboard(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = SymExpressionClipboard.Items.Count(i => i.Selected) > 0;
            e.Handled = true;
        }
        private void ExecuteDeleteClipboard(object sender, ExecutedRoutedEventArgs e)
        {
            var command = new DeleteClipboardCommand();
            DataProvider.ProcessCommand(command);
        }
        /// <summary>
        /// Clear needs at least one clipboard item, selected or not.
        /// </summary>
        private void CanExecuteClearClipboard(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = SymExpressionClipboard.Items.Count() > 0;
            e.Handled = true;
        }
        private void ExecuteClearClipboard(object sender, ExecutedRoutedEventArgs e)
        {
            var command = new ClearClipboardCommand();
            DataProvider.ProcessCommand(command);
        }
        private void CanExecuteSortClipboard(object sender, CanExecuteRoutedEventArgs e)
        {
            // Sort needs at least two items with at least one selected. Three items with none
            // selected leave it disabled, and one selected item alone also fails the first test.
            e.CanExecute = SymExpressionClipboard.Items.Count() > 1 && SymExpressionClipboard.Items.Count(i => i.Selected) > 0;
            e.Handled = true;
        }
        private void ExecuteSortClipboard(object sender, ExecutedRoutedEventArgs e)
        {
            var command = new SortClipboardCommand();
            DataProvider.ProcessCommand(command);
        }
        #endregion

        #region Math Properties Menu

        /// <summary>
        /// Walks from the focused content up through its parents to the outermost content. If that
        /// content is a module, the properties command is passed to it; otherwise nothing happens.
        /// </summary>
        private void ExecuteMathPropertiesShow(object sender, ExecutedRoutedEventArgs e)
        {
            if (UICommon.FocusedContent != null)
            {
                var content = UICommon.FocusedContent;
                while (content.ParentContent != null)
                {
                    content = content.ParentContent;
                }
                var document = content as ModuleContentBase;
                document?.ExecuteMathPropertiesShow(sender, e);
            }
        }
        #endregion

        /// <summary>
        /// Sets the main window to a fixed 1024 by 576 size.
        /// </summary>
        private void ExecuteSetWindowSize(object sender, ExecutedRoutedEventArgs e)
        {
            Application.Current.MainWindow.Height = 576;
            Application.Current.MainWindow.Width = 1024;
            e.Handled = true;
        }
        /// <summary>
        /// Stores the form manager's current layout string in UICommon.ScreenConfig.
        /// </summary>
        private void ExecuteSaveScreenConfig(object sender, ExecutedRoutedEventArgs e)
        {
            UICommon.ScreenConfig = DataProvider.FormManager.GetScreenLayoutString();
        }
    }
}
