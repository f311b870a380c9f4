/*
 * Opens, creates, closes and saves documents through an IContentEditor. The open tasks do their
 * loading in Run and then finish in UpdateUICompleted, which reports collected errors, sets the
 * title or closes the file, builds code, sends a NotifyFileOpen command and applies any pending
 * screen layout; subclasses then show the first document module or validate windows. OpenFile
 * records failures in ErrorList instead of throwing, and UpdateUICompleted reads that list to
 * choose between the success and failure paths. The save commands wrap SaveController calls, map
 * each SaveStatus onto an ActionCommandStatus, and on success record the changed containers and a
 * ClearHasChanged flag for GetChangedOwners to report.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using Zenlavik.Engine;
using Zenlavik.DataController;

namespace Zenlavik.WPF
{
    /// <summary>
    /// Run opens the file named by fileInfo and marks the task Completed. UpdateUICompleted then
    /// acts on whatever OpenFile left in ErrorList.
    /// </summary>
    public class FileOpenTaskBase : SymTaskBase
    {
        /// <summary>
        /// OpenFile fills this list and UpdateUICompleted reads it. Any entry at all sends
        /// UpdateUICompleted down the failure path, which closes the file and drops it from the
        /// recent list.
        /// </summary>
        protected readonly List<string> ErrorList = new List<string>();

        /// <summary>
        /// These properties read the current fileInfo on every call, so once FileOpenOnlineTask
        /// replaces that object they report the downloaded file.
        /// </summary>
        public bool OnlineDoc { get { return fileInfo.OnlineDoc; } }

        public string FileName
        {
            get { return fileInfo.FileName; }
        }

        public string URL { get { return fileInfo.URL; }
        }
        /// <summary>
        /// Not readonly because FileOpenOnlineTask swaps in a new SymFileInfo after the download.
        /// </summary>
        protected SymFileInfo fileInfo;

        public IContentEditor Controller { get; set; }
        public FileOpenTaskBase(SymFileInfo fileInfo, IContentEditor controller, Canceler cancel)
            : base(cancel)
        {
            this.fileInfo = fileInfo;
            Controller = controller;
        }

        public override SymTaskType TaskType { get { return SymTaskType.FileOpen; } }

        /// <summary>
        /// Status becomes Completed even when OpenFile recorded errors. Failure is signalled only
        /// through ErrorList.
        /// </summary>
        public override void Run(System.Threading.SynchronizationContext uiContext)
        {
            OpenFile();
            Status = SymTaskStatus.Completed;
        }

        /// <summary>
        /// No exception leaves this method: a missing file or any thrown exception becomes an
        /// ErrorList entry. A failure partway through leaves whatever the editor had already
        /// loaded, and UpdateUICompleted then closes it because the list is not empty.
        /// </summary>
        protected void OpenFile()
        {
            try
            {
                FileInfo info = new FileInfo(FileName);
                // A missing file produces a readable message with the full path rather than an
                // exception from Controller.OpenFile.
                if (info.Exists)
                {
                    Controller.OpenFile(FileName);
                    MathCommon.Configuration.SetCurrentFile(fileInfo);
                    // The document gets its own SymFileInfo built from fileInfo. The root member
                    // is then pointed at that same object, so the root and the document share one
                    // instance.
                    Controller.Doc.FileInfo = new SymFileInfo(fileInfo);
                    // The root member is the child of the single Root node in the active link
                    // list. If the cast fails, the exception ends up in ErrorList through the
                    // catch.
                    RootMember root = (RootMember)Controller.Doc.ActiveLinkList.GetSingleNode(MemberType.Root).Child.Member;
                    root.FileInfo = Controller.Doc.FileInfo;
                    // Libraries are loaded with an empty link list and then reordered; FileNewTask
                    // and FileNew use the same pair of calls.
                    Controller.LoadLibraries(new List<MemberLink>());
                    Controller.UpdateLibraryOrdering();
                }
                else
                {
                    ErrorList.Add(string.Format("The file {0} doesn't exist", info.FullName));
                }
            }
            catch (Exception e)
            {
                ErrorList.Add(e.Message);
            }
        }
        /// <summary>
        /// All timers are cleared and the whole step is timed as "FileOpen", with sub-timers
        /// "ErrorList", "Notify" and "ScreenConfig" around the later stages.
        /// </summary>
        protected override void UpdateUICompleted(object state)
        {
            SymTimer.ClearAll();
            NamedTimer timer = SymTimer.Start("FileOpen");
            // On failure the file is closed and removed from the recent list, so it is not offered
            // again. On success the title is set from the document's FileInfo and every part is
            // built.
            if (ErrorList.Count > 0)
            {
                Controller.CloseFile();
                UICommon.Configuration.RecentList.Remove(FileName);
            }
            else
            {
                Controller.FormManager.SetTitle(Controller.Doc.FileInfo, false);
                Controller.BuildCode(BuildType.All);
            }
            NamedTimer subTimer = SymTimer.Start("ErrorList");

            if (ErrorList.Count > 0)
            {
                // The dialog shows only the file name, not its path. For example, errors "A" and
                // "B" for C:\x\doc.sym give "Error loading file \"doc.sym\":" followed by A and B,
                // each separated by blank lines.
                FileInfo info = new FileInfo(FileName);
                string error = string.Format("Error loading file \"{0}\":\n\n", info.Name);
                foreach (string e in ErrorList)
                {
                    error += e + "\n\n";
                }
                UICommon.MessageBox(error, "Error loading file", Controller, null);
                // After a failed load the current file is reset to a SymFileInfo with an empty
                // name, online false and empty URL and version.
                MathCommon.Configuration.SetCurrentFile(new SymFileInfo(string.Empty, false, string.Empty, ""));
            }
            subTimer.Stop();
            subTimer = SymTimer.Start("Notify");
            // NotifyFileOpen is sent on both the success and the failure path.
            Controller.ProcessCommand(new NotifyFileOpen());
            subTimer.Stop();
            subTimer = SymTimer.Start("ScreenConfig");
            // ScreenConfig is used once: it is applied and then cleared, so later opens do not
            // apply it again.
            if (UICommon.ScreenConfig.Length > 0)
            {

                Controller.FormManager.LoadScreenLayoutFromSetting(UICommon.ScreenConfig);
                UICommon.ScreenConfig = string.Empty;
            }
            // FileLoadInProgress is cleared only here; FileOpenOnlineTask clears it separately on
            // its early-return path.
            UICommon.FileLoadInProgress = false;

            subTimer.Stop();
            timer.Stop();

            UICommon.CloseStartingBuildMessage();
        }
        /// <summary>
        /// Load errors are shown by UpdateUICompleted from ErrorList, and this override adds no
        /// handling of its own.
        /// </summary>
        public override void UpdateUIError(object state)
        {
        }
    }

    /// <summary>
    /// Uses the base Run. After the base UI step it shows the container of the first document
    /// module, provided a document is loaded.
    /// </summary>
    public class FileOpenTask : FileOpenTaskBase
    {
        public FileOpenTask(SymFileInfo fileInfo, IContentEditor controller, Canceler cancel)
            : base(fileInfo, controller, cancel)
        {
        }

        protected override void UpdateUICompleted(object state)
        {
            base.UpdateUICompleted(state);
            if (Controller.Doc != null)
            {
                MemberLink link = Controller.Doc.ActiveLinkList.GetFirstDocumentModule();
                Controller.FormManager.ViewContainer(link.Child, true);
            }
        }
    }

    /// <summary>
    /// Run creates a new file instead of opening one and adds each default reference before loading
    /// libraries. ErrorList stays empty, so the base UpdateUICompleted always takes the success
    /// path, and exceptions from Run are not caught here.
    /// </summary>
    public class FileNewTask : FileOpenTaskBase
    {
        public FileNewTask(SymFileInfo fileInfo, IContentEditor controller, Canceler cancel)
            : base(fileInfo, controller, cancel)
        {
        }

        public override void Run(System.Threading.SynchronizationContext uiContext)
        {
            // Unlike OpenFile, there is no existence check here and Doc.FileInfo is not set.
            Controller.NewFile(this.fileInfo.FileName);

            MathCommon.Configuration.SetCurrentFile(fileInfo);
            MemberContainer rootContainer = Controller.Doc.ActiveLinkList.GetReferencesRoot();
            // Every key in DefaultReferences is added under the references root; an empty list
            // adds none.
            foreach (var libraryKey in UICommon.Configuration.DefaultReferences)
            {
                Controller.AddReference(rootContainer, libraryKey);
            }

            Controller.LoadLibraries(new List<MemberLink>());
            Controller.UpdateLibraryOrdering();

            Status = SymTaskStatus.Completed;
        }

        protected override void UpdateUICompleted(object state)
        {
            base.UpdateUICompleted(state);
            if (Controller.Doc != null)
            {
                MemberLink firstLink = Controller.Doc.ActiveLinkList.GetFirstDocumentModule();
                Controller.FormManager.ViewContainer(firstLink.Child, true);
            }
        }

    }


    /// <summary>
    /// Downloads a document from a SymLocation and then opens the local copy with the base
    /// OpenFile.
    /// </summary>
    public class FileOpenOnlineTask : FileOpenTaskBase
    {
        private readonly SymLocation currentLocation;
        private readonly string   relativeFileName;
        private readonly string version;


        /// <summary>
        /// The base starts with a SymFileInfo that has an empty file name, online set to true, the
        /// location's absolute URI as URL, and the given version.
        /// </summary>
        public FileOpenOnlineTask(string relativeFileName, SymLocation currentLocation,string version, IContentEditor controller, Canceler cancel)
            :base(new SymFileInfo("", true, currentLocation.LocationUri.AbsoluteUri, version), controller, cancel)
        {
            this.currentLocation = currentLocation;
            this.relativeFileName = relativeFileName;
            this.version = version;
        }

        public override void Run(System.Threading.SynchronizationContext uiContext)
        {
            // Validation runs only while the location is Uninitialized; a location that already
            // has another status is not checked again.
            if (currentLocation.Status == LocationStatus.Uninitialized)
            {
                currentLocation.Validate();
            }

            // If the location is not Valid, nothing is opened and ErrorList stays empty.
            // UpdateUICompleted checks the location status before anything else.
            if (currentLocation.Status == LocationStatus.Valid)
            {
                 // DownloadAndExtract sits outside OpenFile's try, so an exception it throws
                 // leaves Run without setting Status.
                 FileInfo downLoadFile = currentLocation.DownloadAndExtract(version, relativeFileName);
                 // The new SymFileInfo keeps the URL and version but uses the downloaded file's
                 // full path, so FileName now points at the local copy that OpenFile opens.
                 fileInfo = new SymFileInfo(downLoadFile.FullName, true, URL, fileInfo.Version);
                OpenFile();
            }
            Status = SymTaskStatus.Completed;
        }


        /// <summary>
        /// For an invalid location it shows a message naming relativeFileName, clears
        /// FileLoadInProgress and returns. It skips the base step, so no NotifyFileOpen is sent and
        /// no file is closed.
        /// </summary>
        protected override void UpdateUICompleted(object state)
        {
            if (currentLocation.Status != LocationStatus.Valid)
            {
                UICommon.MessageBox(string.Format("The location {0} did not validate", relativeFileName), "Location error", Controller, null);
                UICommon.FileLoadInProgress = false;
                return;
            }

            base.UpdateUICompleted(state);
            if (Controller.Doc != null)
            {
                MemberLink link = Controller.Doc.ActiveLinkList.GetFirstDocumentModule();
                Controller.FormManager.ViewContainer(link.Child, true);
            }
        }

    }

    /// <summary>
    /// Uses the base Run and UI step, then calls ValidateWindows on a UIManager passed in
    /// separately from the controller's FormManager.
    /// </summary>
    public class FileOpenAtStartTask : FileOpenTaskBase
    {
        private readonly UIManager formManager;
        public FileOpenAtStartTask(SymFileInfo fileInfo, IContentEditor controller, UIManager formManager, Canceler cancel)
            :base(fileInfo, controller, cancel)
        {
            this.formManager = formManager;
        }

        protected override void UpdateUICompleted(object state)
        {
            base.UpdateUICompleted(state);
            formManager.ValidateWindows();
        }

    }

    /// <summary>
    /// The command that UpdateUICompleted sends through ProcessCommand on both the success and the
    /// failure path.
    /// </summary>
    public class NotifyFileOpen : NotifyCommand
    {
        public NotifyFileOpen()
            : base(ActionCommandType.FileOpen)
        {
        }
    }


    /// <summary>
    /// Closes the open documents, then the file, then clears the title. Controller must be set
    /// before Execute.
    /// </summary>
    public class FileClose : ActionCommandBase, IActionCommandController
    {
        public IContentEditor Controller { get; set; }
        public FileClose()
            :base(ActionCommandType.FileClose)
        { }

        public override void Execute()
        {
            Controller.FormManager.CloseDocuments(false);
            Controller.CloseFile();
            Controller.FormManager.SetTitle(null,false);
            this.Status = ActionCommandStatus.Success;
        }
    }

    /// <summary>
    /// Does the same work as FileNewTask directly inside a command. It also closes open documents
    /// and sets the title first, and it builds with InitialBuild rather than All.
    /// </summary>
    public class FileNew : ActionCommandBase, IActionCommandController
    {
        private readonly SymFileInfo fileInfo;


        public FileNew(string fileName) : base(ActionCommandType.FileNew)
        {
            // A new file is local: online is false and URL and version are empty.
            fileInfo = new SymFileInfo(fileName, false, string.Empty, "");
        }
        public IContentEditor Controller { get; set; }

        public override void Execute()
        {
            Controller.FormManager.CloseDocuments(false);
            Controller.FormManager.SetTitle(fileInfo, true);
            UICommon.WaitForDisplay();

            Controller.NewFile(fileInfo.FileName);
            MathCommon.Configuration.SetCurrentFile(fileInfo);
            MemberContainer rootContainer = Controller.Doc.ActiveLinkList.GetReferencesRoot();
            foreach (var libraryKey in UICommon.Configuration.DefaultReferences)
            {
                Controller.AddReference(rootContainer, libraryKey);
            }
            Controller.LoadLibraries(new List<MemberLink>());
            Controller.UpdateLibraryOrdering();
            Controller.BuildCode(BuildType.InitialBuild);
            if (Controller.Doc != null)
            {
                MemberLink firstLink = Controller.Doc.ActiveLinkList.GetFirstDocumentModule();
                Controller.FormManager.ViewContainer(firstLink.Child, true);
            }
            this.Status = ActionCommandStatus.Success;
        }
    }


    /// <summary>
    /// Shared state for the document save commands. On success a subclass fills changedContainers
    /// and sets isDocChanged, and GetChangedOwners turns these into OwnerChanged pairs.
    /// </summary>
    public abstract class FileSaveBase : ActionCommandBase, IActionCommandDocChanged, IActionCommandController, IActionCommandContainer
    {
        protected List<MemberContainer> changedContainers;
        /// <summary>
        /// Keeps its default value until a successful save sets ClearHasChanged.
        /// </summary>
        protected HasChangedType isDocChanged;
        public override HasChangedType IsDocumentChanged
        {
            get { return isDocChanged; }
        }

        public MemberContainer Owner { get; set; }
        public MemberContainer Container { get; protected set; }
        public IContentEditor Controller { get; set; }
        public FileSaveBase(ActionCommandType cmdType, MemberContainer container) : base(cmdType)
        {
            this.Container = container;
        }


        /// <summary>
        /// Returns an empty sequence when no successful save has filled changedContainers.
        /// Otherwise it lazily pairs each recorded container with IsDocumentChanged.
        /// </summary>
        public virtual IEnumerable<OwnerChanged> GetChangedOwners()
        {
            if (this.changedContainers == null)
            {
                IEnumerable<OwnerChanged> ownerC = new List<OwnerChanged>();
                return ownerC;
            }
            return changedContainers.Select(c => new OwnerChanged(c, IsDocumentChanged));
        }
    }

    public class FileSave : FileSaveBase
    {
        public FileSave(MemberContainer container) : base(ActionCommandType.FileSave, container)
        {
        }

        public override void Execute()
        {
            SaveController cont = Controller.SaveController;
            var saved = cont.SaveDoc();

            if (saved == SaveStatus.Success)
            {
                // ToList copies cont.Changed at this point, so later changes in the controller do
                // not alter the owners reported.
                this.changedContainers = cont.Changed.ToList();
                this.isDocChanged = HasChangedType.ClearHasChanged;
                this.Status = ActionCommandStatus.Success;
            }
            else
            {
                // Every result other than Success, including a cancelled save, becomes Error here,
                // unlike FileSaveAs.
                this.Status = ActionCommandStatus.Error;
            }
        }
    }

    /// <summary>
    /// When libraries have unsaved changes, it asks Yes/No/Cancel before a reference change:
    /// Success saves, while No or Cancel give Cancelled.
    /// </summary>
    public class FileSaveOnReferenceChange : FileSaveBase
    {
        public FileSaveOnReferenceChange(MemberContainer container) : base(ActionCommandType.ReferenceChange, container)
        {
        }

        public override void Execute()
        {
            SaveController cont = Controller.SaveController;
            // With no library changes it reports Success without saving and leaves
            // changedContainers null, so GetChangedOwners yields nothing.
            if(cont.LibrariesChanged)
            {
                string prompt = "There are unsaved changes to libraries in this document. These changes might be lost when you change the references.";
                var res = cont.SaveWithPrompt(MessageBoxButton.YesNoCancel, prompt);
                switch(res)
                {
                    case SaveStatus.Success:
                        this.changedContainers = cont.Changed.ToList();
                        this.isDocChanged = HasChangedType.ClearHasChanged;
                        this.Status = ActionCommandStatus.Success;
                        break;

                    case SaveStatus.Cancelled:
                    case SaveStatus.No:
                        this.Status = ActionCommandStatus.Cancelled;
                        break;

                    case SaveStatus.Error:
                    default:
                        this.Status = ActionCommandStatus.Error;
                        break;
                }
            }
            else
            { 
                this.Status = ActionCommandStatus.Success;
            }
        }
    }

    public class FileSaveAll : FileSaveBase
    {
        /// <summary>
        /// Chooses ValidatedSaveAll when true and SaveAll when false.
        /// </summary>
        public bool Prompt;
        public FileSaveAll(bool prompt, MemberContainer container) : base(ActionCommandType.FileSaveAll, container)
        {
            this.Prompt = prompt;
        }

        public override void Execute()
        {
            SaveController cont = Controller.SaveController;
            var saved = Prompt ? cont.ValidatedSaveAll() : cont.SaveAll();
            
            switch (saved)
            {
                case SaveStatus.Success:
                    {
                        this.changedContainers = cont.Changed.ToList();
                        this.isDocChanged = HasChangedType.ClearHasChanged;
                        // When the command's container is the root, the root is pointed at the
                        // document's FileInfo, matching the link that OpenFile sets up, before the
                        // title is refreshed.
                        RootMember root = Container.Member as RootMember;
                        if (root != null)
                        {
                            root.FileInfo = Controller.Doc.FileInfo;
                        }
                        Controller.FormManager.SetTitle(Controller.Doc.FileInfo, false);
                        this.Status = ActionCommandStatus.Success;
                    }; break;
                case SaveStatus.No:
                case SaveStatus.Cancelled:
                    this.Status = ActionCommandStatus.Cancelled;
                    break;

                case SaveStatus.Error:
                    this.Status = ActionCommandStatus.Error;
                    break;
            }

        }

    }

    /// <summary>
    /// Saves under a new name. On success it relinks the root to the document's FileInfo and
    /// updates the title; No and Cancelled map to Cancelled.
    /// </summary>
    public class FileSaveAs : FileSaveBase
    {
        public FileSaveAs(MemberContainer container) : base(ActionCommandType.FileSaveAs, container)
        {
        }

        public override void Execute()
        {
            SaveController cont = Controller.SaveController;
            var saved = cont.SaveAs();

            if (saved == SaveStatus.Success)
            {
                RootMember root = Container.Member as RootMember;
                if (root != null)
                {
                    root.FileInfo = Controller.Doc.FileInfo;
                }
                this.changedContainers = cont.Changed.ToList();
                this.isDocChanged = HasChangedType.ClearHasChanged;
                Controller.FormManager.SetTitle(Controller.Doc.FileInfo, false);
                this.Status = ActionCommandStatus.Success;
            }
            else if (saved == SaveStatus.No || saved == SaveStatus.Cancelled)
            {
                this.Status = ActionCommandStatus.Cancelled;
            }
            else if (saved == SaveStatus.Error)
            {
                this.Status = ActionCommandStatus.Error;
            }
        }
    }

    /// <summary>
    /// Saves one library container within the active link list. SaveLibrary returns only a bool, so
    /// failure can only be reported as Error.
    /// </summary>
    public class FileSaveLibrary : ActionCommandBase, IActionCommandController, IActionCommandContainer, IActionCommandDocChanged
    {
        private  HasChangedType isDocChanged;

        public override HasChangedType IsDocumentChanged
        {
            get { return isDocChanged; }
        }

        public MemberContainer Owner { get; set; }
        public MemberContainer Container { get; protected set; }
        public IContentEditor Controller { get; set; }
        public FileSaveLibrary(MemberContainer libraryContainer) : base(ActionCommandType.FileSaveLibrary)
        {
            this.Container = libraryContainer;
        }

        public override void Execute()
        {
            bool saved = Controller.SaveController.SaveLibrary(Controller.Doc.ActiveLinkList, Container);

            if (saved == true)
            {
                isDocChanged = HasChangedType.ClearHasChanged;
                this.Status = ActionCommandStatus.Success;
            }
            else
            {
                this.Status = ActionCommandStatus.Error;
            }
        }

        /// <summary>
        /// Always yields exactly one pair for Owner, even after a failed save, when the flag still
        /// holds its default.
        /// </summary>
        public virtual IEnumerable<OwnerChanged> GetChangedOwners()
        {
            yield return new OwnerChanged(Owner, IsDocumentChanged);
        }
    }

    /// <summary>
    /// Carries the same ActionCommandType as FileSaveLibrary. It reports no document change, and
    /// GetChangedOwners yields nothing.
    /// </summary>
    public class FileSaveLibraryAs : ActionCommandBase, IActionCommandController, IActionCommandContainer, IActionCommandDocChanged
    {
        public MemberContainer Owner { get; set; }
        public MemberContainer Container { get; protected set; }
        public override HasChangedType IsDocumentChanged
        {
            get { return HasChangedType.None; }
        }
        public IContentEditor Controller { get; set; }

        public FileSaveLibraryAs(MemberContainer libraryContainer) : base(ActionCommandType.FileSaveLibrary)
        {
            this.Container = libraryContainer;
        }
        public override void Execute()
        {
            var saved = Controller.SaveController.SaveLibraryAs(Controller.Doc.ActiveLinkList, Container);

            // Any status other than Success or Error, such as No or Cancelled, becomes Cancelled.
            if (saved == SaveStatus.Success)
            {
                this.Status = ActionCommandStatus.Success;
            }
            else if (saved == SaveStatus.Error)
            {
                this.Status = ActionCommandStatus.Error;
            }
            else
            {
                this.Status = ActionCommandStatus.Cancelled;
            }
        }

        public virtual IEnumerable<OwnerChanged> GetChangedOwners()
        {
            yield break;
        }
    }
}
