/*
 * Connects the data provider's command stream to the AvalonDock layout of the main window. The
 * constructor registers this object as form manager and command processor, and builds a table of
 * tool panels keyed by content ID. ShowForm creates or re-shows those anchorables, and
 * ViewContainer opens module containers as documents whose content IDs have the form "type|load
 * string". ExternalCommandComplete reacts to finished commands by updating the title flags and by
 * closing, renaming or reopening views. Layouts are saved and loaded through XmlLayoutSerializer,
 * whose callbacks reattach panel controls and rebuild module documents by turning the content ID
 * back into a container GUID; handlers attached when a pane is built are detached again in its
 * Closed handler.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Xml.Linq;
using Exceptionless;
using Pelvetro.DataController;
using Pelvetro.Engine;
using Xceed.Wpf.AvalonDock;
using Xceed.Wpf.AvalonDock.Controls;
using Xceed.Wpf.AvalonDock.Layout;
using Xceed.Wpf.AvalonDock.Layout.Serialization;

namespace Pelvetro.WPF
{
    /// <summary>
    /// Besides managing forms, the constructor writes this instance into static slots (MathCommon,
    /// SymExpressionClipboard, dataProvider.FormManager), so a second instance would replace those
    /// hookups for the whole process.
    /// </summary>
    public class UIManager: IFormManager, IMathCommandSource
    {
        /// <summary>
        /// Registers tag-name mappings with XMLHelper in two groups, told apart by the last
        /// argument, 1 or 2. Each pair maps a tag name found in a file to the type name used now,
        /// so files written with the older names still load.
        /// </summary>
        static UIManager()
        {
            // map tag names to type names for old files
            XMLHelper.AddTagNameLookup("Properties", "MathPropertyList", 1);
            XMLHelper.AddTagNameLookup("Math", "MathOnlyObj", 1);
            XMLHelper.AddTagNameLookup("Group", "MathGroupObj", 1);
            XMLHelper.AddTagNameLookup("MathFunction", "ObjectFunction", 1);
            XMLHelper.AddTagNameLookup("MathProperties", "ObjectProperties", 1);
            XMLHelper.AddTagNameLookup("DocumentSection", DocumentModuleId, 1);

            XMLHelper.AddTagNameLookup("Properties", "MathPropertyList", 2);
            XMLHelper.AddTagNameLookup("Sym", "MathOnlyObj", 2);
            XMLHelper.AddTagNameLookup("Group", "MathGroupObj", 2);
            XMLHelper.AddTagNameLookup("SymFunction", "ObjectFunction", 2);
            XMLHelper.AddTagNameLookup("SymProperties", "ObjectProperties", 2);
            XMLHelper.AddTagNameLookup("SymExpression", "SymExpression", 2);
            XMLHelper.AddTagNameLookup("TypeDefinition", "MathTypeDefinition", 2);
            XMLHelper.AddTagNameLookup("SymFolder", "MathFolder", 2);
            XMLHelper.AddTagNameLookup("MathCharGesture", "PelvetroCharGesture", 2);
            XMLHelper.AddTagNameLookup("MathKeyGesture", "PelvetroKeyGesture", 2);
            // The last two level-2 entries go through AddTagNameConversion rather than
            // AddTagNameLookup. Both map onto DocumentModuleId, the same ID that module documents
            // use as their content-ID prefix.
            XMLHelper.AddTagNameConversion( "DocumentMember", DocumentModuleId, 2);
            XMLHelper.AddTagNameConversion( $"BlackboardModule", DocumentModuleId, 2);
        }

        /// <summary>
        /// This is static, so every UIManager and every caller shares one value.
        /// </summary>
        public static ViewModelBase LastClicked { get; set; }
        
        /// <summary>
        /// These IDs are used as AvalonDock ContentId values. Tool panels use the bare ID, and
        /// module documents use DocumentModuleId, ObjectModuleId or UnitTestId as the first
        /// '|'-separated segment of theirs.
        /// </summary>
        public const string CommandTestId = "CommandTesting";
        public const string DocumentExplorerId = "DocumentExplorer";
        public const string DocumentModuleId = "DocumentModule";
        public const string ExecutionDetailsId = "Debug";
        public const string ErrorListId = "ErrorList";
        public const string CommandListId = "CommandList";
        public const string ReferenceSearchId = "ReferenceSearch";
        public const string QuickAccessListId = "QuickAccessList";
        public const string FindAndReplaceId = "FindAndReplace";
        public const string ObjectBrowserId = "ObjectBrowser";
        public const string ObjectModuleId = "ObjectModule";
        public const string TypeInferencerViewId = "TypeInferenceView";
        public const string UnitTestRunnerId = "UnitTestRunner";
        /// <summary>
        /// UnitTestId is the prefix of unit-test module documents, while UnitTestRunnerId names the
        /// runner tool panel; the two must stay distinct.
        /// </summary>
        public const string UnitTestId = "UnitTests";
        public const string SymClipboardId = "SymClipboard";
        public const string DeprecatedUpdateId = "DeprecatedUpdate";
        
        private readonly DockingManager dockPanelMain;
        private readonly Window mainForm;
        private readonly IDataProvider dataProvider;
        /// <summary>
        /// These three flags are the whole input to UpdateTitle, apart from the file name.
        /// </summary>
        private bool fileChanged;
        private bool buildInProgress;
        private bool buildChanged;
        /// <summary>
        /// An empty string means no file, and the title then shows only "Sym".
        /// </summary>
        private string currentFileName = string.Empty;
        /// <summary>
        /// This default floating size, 600 by 420, is used by SetPosition when a panel has no saved
        /// placement.
        /// </summary>
        private const int floatHeight = 420;
        private const int floatWidth = 600;
        /// <summary>
        /// The table is keyed by the panel's content ID. Each FormInfo keeps one UserControl for
        /// the life of the manager, plus Form, which is null while the panel is closed and is
        /// rebuilt on the next ShowForm.
        /// </summary>
        private readonly Dictionary<string, FormInfo> formInfoList;
        /// <summary>
        /// These four panels are also kept as fields so that search, find-expression and
        /// error-count calls can reach them directly.
        /// </summary>
        private readonly FindAndReplaceContent findReplaceContent;
        private readonly ObjectBrowserContent objBrowserContent;
        private readonly ErrorListContent errorManager;
        private readonly ReferenceSearchContent referenceSearchContent;
        
        /// <summary>
        /// Always returns false.
        /// </summary>
        public bool IsShutdown => false;

        public UIManager(DockingManager dockPanelMain, IDataProvider dataProvider, Window mainForm)
        {
            this.dataProvider = dataProvider;
            this.mainForm = mainForm;
            this.dockPanelMain = dockPanelMain;

            // UICommon must be initialised first, because the next line reads
            // UICommon.MessageDialog.
            UICommon.Initialize(mainForm, dataProvider);
            MathCommon.MessageDialog = UICommon.MessageDialog;
            MathCommon.ErrorManager = new ErrorManager(dataProvider);
            SymExpressionClipboard.DataProvider = dataProvider;
            dataProvider.FormManager = this;
            // Clears UICommon.FocusedContent whenever a document starts to close, so the closing
            // view is not left as the focused content.
            this.dockPanelMain.DocumentClosing += DockPanelMain_DocumentClosing;

            // Adds this object to the provider as a command processor, through its
            // IMathCommandSource side.
            this.dataProvider.AddCommandProcessor(this);

            this.findReplaceContent = new FindAndReplaceContent(dataProvider);
            this.objBrowserContent = new ObjectBrowserContent(dataProvider);
            this.errorManager = new ErrorListContent(dataProvider);
            this.referenceSearchContent = new ReferenceSearchContent(dataProvider);
            // Every panel control is created once here and reused each time the panel is shown
            // again, so a panel keeps its control instance across close and reopen.
            this.formInfoList = new Dictionary<string, FormInfo>
            {
                { ObjectBrowserId, new FormInfo("Object Browser", ObjectBrowserId, this.objBrowserContent, AnchorableShowStrategy.Bottom, MemberType.Root) },
                { FindAndReplaceId, new FormInfo("Find and Replace", FindAndReplaceId, this.findReplaceContent, AnchorableShowStrategy.Bottom, MemberType.Root) },
                { ErrorListId, new FormInfo("Error List", ErrorListId, this.errorManager, AnchorableShowStrategy.Bottom, MemberType.Root) },
                { CommandListId, new FormInfo("Command List", CommandListId, new CommandPanelContent(dataProvider), AnchorableShowStrategy.Bottom, MemberType.Root) },
                { ReferenceSearchId, new FormInfo("Reference Search", ReferenceSearchId, this.referenceSearchContent, AnchorableShowStrategy.Bottom, MemberType.Root) },
                { CommandTestId, new FormInfo("Command Testing", CommandTestId, new CommandTestingContent(dataProvider), AnchorableShowStrategy.Bottom, MemberType.Root) },
                { QuickAccessListId, new FormInfo("Quick Access List", QuickAccessListId, new QuickAccessContent(dataProvider), AnchorableShowStrategy.Bottom, MemberType.Root) },
                { DocumentExplorerId, new FormInfo("Document Explorer", DocumentExplorerId, new DocumentExplorerContent(dataProvider), AnchorableShowStrategy.Bottom, MemberType.Root) },
                { UnitTestRunnerId, new FormInfo("Unit Test Runner", UnitTestRunnerId, new UnitTestRunnerContent(dataProvider), AnchorableShowStrategy.Bottom, MemberType.Root) },
                { TypeInferencerViewId, new FormInfo("Type Inferencer View", TypeInferencerViewId, new TypeInferencerContent(dataProvider), AnchorableShowStrategy.Bottom, MemberType.Root) },
                { SymClipboardId, new FormInfo("Clipboard", SymClipboardId, new SymClipboardContent(dataProvider), AnchorableShowStrategy.Bottom, MemberType.Root) },
                { ExecutionDetailsId, new FormInfo("Execution Details", ExecutionDetailsId, new ExecutionDetailsContent(dataProvider), AnchorableShowStrategy.Bottom, MemberType.Root) },
                { DeprecatedUpdateId, new FormInfo("Depracated Update", DeprecatedUpdateId, new DeprecatedUpdateContent(dataProvider), AnchorableShowStrategy.Bottom, MemberType.Root) }
            };
        }

        private void DockPanelMain_DocumentClosing(object sender, DocumentClosingEventArgs e)
        {
            UICommon.FocusedContent = null;
        }

        /// <summary>
        /// No action is taken here. The title and view updates for finished commands happen in
        /// ExternalCommandComplete.
        /// </summary>
        public void CommandComplete(IActionCommand command)
        {
        }
        
        public void ExternalCommandComplete(IActionCommand command)
        {
            // This is checked before the status test, so the build-changed mark is set even when
            // the command did not succeed.
            if (command.IsBuildChanged)
            {
                this.buildChanged = true;
                this.UpdateTitle();
            }

            // Only successful commands reach the switch below.
            if (command.Status == ActionCommandStatus.Success)
                switch (command.Command)
                {
                    case ActionCommandType.UpdateDocumentSettings:
                    case ActionCommandType.UpdateContainer:
                        // Both command kinds are cast to IActionCommandContainer. The title is
                        // refreshed because document settings can alter it, and then the open view
                        // is retitled.
                        var editContainerCmd = (IActionCommandContainer)command;
                        this.UpdateTitle();
                        this.UpdateContainerName(editContainerCmd.Container);
                        break;
                    case ActionCommandType.UpdateModuleObjectName:
                        var renameContainerCmd = (IActionCommandContainer)command;
                        this.UpdateContainerName(renameContainerCmd.Container);
                        break;
                    // A save clears both the unsaved-file and the build-changed marks, which
                    // removes the "*" and any "<B>" from the title.
                    case ActionCommandType.FileSave:
                        this.fileChanged = false;
                        this.buildChanged = false;
                        this.UpdateTitle();
                        break;
                    // A renamed new member gets its view opened; an existing one only has the
                    // title of its open view refreshed.
                    case ActionCommandType.UpdateMemberName:
                        var renameMemberCmd = (ActionCommandRenameMember)command;
                        if (renameMemberCmd.NewMember) this.ViewContainer(renameMemberCmd.Container);
                        else UpdateContainerName(renameMemberCmd.Container);

                        break;
                    // SetHasChanged raises the flag outright. ClearHasChanged recomputes it from
                    // the document and every loaded library, so the "*" remains while any library
                    // still has changes.
                    case ActionCommandType.HasChanged:
                        var changeCmd = (ActionCommandHasChanged)command;
                        if (changeCmd.ChangedSetting == HasChangedType.SetHasChanged)
                            this.fileChanged = true;
                        else if (changeCmd.ChangedSetting == HasChangedType.ClearHasChanged)
                        {
                            this.fileChanged = false;
                            var doc = changeCmd.Controller.Doc;
                            if (doc.HasChanged)
                                this.fileChanged = true;
                            else if (doc.ActiveLinkList.GetLibraries()
                                .Any(l => ((LibraryMember)l.Member).HasChanged))
                                this.fileChanged = true;
                        }

                        this.UpdateTitle();
                        break;
                    // The view of the deleted link's child container is closed. FindView returns
                    // null when no view is open.
                    case ActionCommandType.DeleteLink:
                        var deleteCmd = (ActionCommandDelete)command;
                        var view = this.FindView(deleteCmd.Link.Child);
                        if (view != null)
                            view.Close();
                        break;
                    case ActionCommandType.FileOpen:
                    case ActionCommandType.NotifySave:
                        this.UpdateTitle();
                        break;
                    // Generated object modules whose status has become Empty have their open view
                    // closed. Modules with any other status are left alone.
                    case ActionCommandType.UpdateDynamicObjectModules:
                        var generatedCmd = (UpdateGeneratedObjectModules)command;
                        foreach (var module in generatedCmd.Modules)
                            if (module.Status == PelvetroObjectModuleStatus.Empty)
                            {
                                var form = this.FindView(module.Link.Child);
                                form?.Close();
                            }

                        break;
                    case ActionCommandType.DeleteDocumentModule:
                    case ActionCommandType.DeleteFolder:
                        var deleteContainerCmd = (ActionCommandDelete)command;
                        view = this.FindView(deleteContainerCmd.Link.Child);
                        view?.Close();
                        break;
                    case ActionCommandType.WindowCloseAll:
                        this.CloseDocuments(false);
                        break;
                    // The open module views are remembered and closed, the panel Forms are
                    // cleared, the chosen layout file is applied, off-screen floating windows are
                    // pulled back, and the remembered modules are reopened.
                    case ActionCommandType.WindowSelectScreenLayout:
                        if (command is WindowSelectScreenLayout selScreenLayoutCmd)
                        {
                            // The list is captured before the layout is replaced, because the load
                            // swaps out every content in the dock.
                            var moduleList = OpenModuleList1();
                            foreach (var viewModel in moduleList)
                                if (viewModel.Content.Container is MemberContainer { MemberType: MemberType.UnitTest or MemberType.ObjectModule or MemberType.DocumentModule })
                                {
                                    // Each module's content is disconnected and closed before the
                                    // layout change. Only module containers qualify; tool panels
                                    // are skipped.
                                    viewModel.Content.Disconnect();
                                    viewModel.Content.Close();
                                }

                            // After deserialization the old LayoutAnchorable references no longer
                            // belong to the layout. Clearing them lets the serializer callback or
                            // ShowForm assign fresh ones.
                            this.NullForms();
                            // The file is parsed as XML and passed on as text. An unreadable file
                            // throws here, before the current layout is touched further.
                            var doc = XDocument.Load(selScreenLayoutCmd.ScreenLayoutFileName);
                            this.LoadScreenLayoutFromSetting(doc.ToString());
                            this.ValidateWindows();

                            // Reopening through ViewContainer builds each document again with a
                            // fresh control and updateRendering set to true.
                            foreach (var viewModel in moduleList)
                                if (viewModel.Content.Container is MemberContainer { MemberType: MemberType.UnitTest or MemberType.ObjectModule or MemberType.DocumentModule } memberContainer)
                                {
                                    this.ViewContainer(memberContainer, true);
                                }
                        }

                        break;
                    // This follows the same sequence as the layout selection, but loads the
                    // default configuration file and does not reopen the modules.
                    case ActionCommandType.WindowDefaultScreen:
                        this.CloseDocuments(false);
                        this.NullForms();
                        this.LoadScreenLayoutFromFile(NameManager.DefaultScreenConfigFile);
                        this.ValidateWindows();
                        break;
                    case ActionCommandType.NotifyBuildProgress:
                        if (command is not NotifyBuildProgressCommand notifyCmd)
                            break;
                        switch (notifyCmd.BuildStatus)
                        {
                            // On completion the build mark takes the notified Changed value, and
                            // the title drops "..." and shows "<B>" only if that value is true.
                            // The error list is shown whenever errors exist, and the focused
                            // editor is asked to refresh its highlighting.
                            case BuildProgress.Completed:
                                this.buildChanged = notifyCmd.Changed;
                                this.buildInProgress = false;
                                this.UpdateTitle();
                                if (this.errorManager.Errors.Count > 0)
                                    this.ShowForm(ErrorListId);

                                UICommon.FocusedContent?.ProcessCommand(new NotifyHighlightChange(false));
                                break;
                            // On start the build mark is cleared and the progress mark set, so the
                            // title ends in "  <...>". The optional popup is shown and the command
                            // list panel is told to clear.
                            case BuildProgress.Starting:
                                this.buildInProgress = true;
                                this.buildChanged = false;
                                this.UpdateTitle();
                                if (notifyCmd.HasPopupMessage)
                                    UICommon.ShowStartingBuildMessage(this.currentFileName);

                                dataProvider.ProcessCommand(new NotifyCommandListClearCommand());
                                break;
                            // In-progress notices do nothing unless they carry the popup flag, in
                            // which case they close the starting-build popup.
                            case BuildProgress.InProgress:
                                if (!notifyCmd.HasPopupMessage)
                                    break;
                                UICommon.CloseStartingBuildMessage();
                                break;
                        }

                        break;

                    // A renamed object-module item can change the tooltips of open module tabs, so
                    // all of them are rebuilt.
                    case ActionCommandType.ObjectModuleItemUpdateName:
                        this.UpdateToolTips();
                        break;
                }
        }

        /// <summary>
        /// Sets every panel's Form to null so that ShowForm will build a new anchorable rather than
        /// reuse an old reference.
        /// </summary>
        private void NullForms() {
	        foreach (var formInfo in this.formInfoList.Values)
		        formInfo.Form = null;
        }

        /// <summary>
        /// Rebuilds the tooltip of each module document tab from its container ID. The list is
        /// copied first so the layout can change while it is walked.
        /// </summary>
        private void UpdateToolTips()
        {
            var layoutElements = this.dockPanelMain.Layout.Descendents().ToList();
            foreach (var layoutElement in layoutElements)
                if (layoutElement is LayoutDocument document)
                {
                    // A tool panel has no '|' in its ID, so data[0] is the whole ID and fails the
                    // module-type test.
                    var data = ParseContentId(document.ContentId);
                    var docType = data[0];
                    if (docType == DocumentModuleId || docType == ObjectModuleId || docType == UnitTestId)
                    {
                        var guid = GetContainerId(data);
                        document.ToolTip = this.dataProvider.Doc.ActiveLinkList.BuildToolTip(guid);
                    }
                }
        }

        /// <summary>
        /// Sets the view's title to the member's current ToString(). Nothing happens when the
        /// container has no open view.
        /// </summary>
        private void UpdateContainerName(MemberContainer container)
        {
            var view = this.FindView(container);
            if (view != null)
                view.Title = container.Member.ToString();
        }

        /// <summary>
        /// A null fileInfo clears the file name. The changed argument is then ORed with the
        /// document's and the loaded libraries' own change flags, so passing false cannot hide real
        /// unsaved changes.
        /// </summary>
        public void SetTitle(SymFileInfo fileInfo, bool changed = false)
        {
            this.currentFileName = fileInfo == null ? string.Empty : fileInfo.Title;
            this.fileChanged = changed;
            var doc = this.dataProvider.Doc;
            if (doc != null)
            {
                if (doc.HasChanged)
                    this.fileChanged = true;
                else if (doc.ActiveLinkList.GetLibraries().Any(l => ((LibraryMember)l.Member).HasChanged))
                    this.fileChanged = true;
            }

            this.UpdateTitle();
        }
        
        /// <summary>
        /// The title is "Sym", then " - name" if a file is open, "*" if there are unsaved changes,
        /// and a build mark. For example, file "A", changed, build changed and building gives "Sym
        /// - A*  &lt;B...&gt;"; building without a change gives "Sym - A  &lt;...&gt;".
        /// </summary>
        private void UpdateTitle()
        {
            var title = "Sym";
            if (this.currentFileName != string.Empty)
                title = title + " - " + this.currentFileName;

            if (this.fileChanged)
                title += "*";

            if (this.buildChanged)
            {
                if (this.buildInProgress)
                    title += "  <B...>";
                else
                    title += "  <B>";
            }
            else if (this.buildInProgress)
            {
                title += "  <...>";
            }

            this.mainForm.Title = title;
        }
        
        public void Close()
        {
            this.mainForm.Close();
        }

        /// <summary>
        /// Closes every module document and leaves tool panels open. The descendants are copied to
        /// a list first, because closing a document removes it from the layout during the loop.
        /// </summary>
        public void CloseDocuments(bool clear)
        {
            var layoutElements = this.dockPanelMain.Layout.Descendents().ToList();
            foreach (var layoutElement in layoutElements)
                if (layoutElement is LayoutContent document)
                {
                    var data = ParseContentId(document.ContentId);
                    var docType = data[0];
                    switch (docType)
                    {
                        case DocumentModuleId:
                        case ObjectModuleId:
                        case UnitTestId:
                            document.Close();
                            break;
                    }
                }
            // The focus is cleared because the focused content may have been one of the closed
            // documents.
            UICommon.FocusedContent = null;
        }

        /// <summary>
        /// Returns an icon only for the three module types. Every other type, including Root, which
        /// all tool panels use, gets null.
        /// </summary>
        private static ImageSource GetImage(MemberType whichType)
        {
            ImageSource image = null;
            var imagePath = string.Empty;
            switch (whichType)
            {
                case MemberType.ObjectModule:
                    imagePath = "pack://application:,,,/Pelvetro.WPF;component/Images/Module.ico";
                    break;
                case MemberType.DocumentModule:
                    imagePath = "pack://application:,,,/Pelvetro.WPF;component/Images/Folder.ico";
                    break;
                case MemberType.UnitTest:
                    imagePath = "pack://application:,,,/Pelvetro.WPF;component/Images/UnitTest.ico";
                    break;
            }

            if (imagePath != string.Empty)
            {
                // ImageSourceConverter resolves the pack URI into an image from this assembly's
                // resources.
                var converter = new ImageSourceConverter();
                image = (ImageSource)converter.ConvertFromString(imagePath);
            }

            return image;
        }

        /// <summary>
        /// This runs once for each content found while a stored layout string is deserialized. Tool
        /// panels get their reused control and fresh handlers, module documents are rebuilt from
        /// their container, and anything unmatched keeps a null Content and is closed afterwards by
        /// CleanUp.
        /// </summary>
        public void LayoutSerializationCallback(object sender, LayoutSerializationCallbackEventArgs e)
        {
            var parts = ParseContentId(e.Model.ContentId);
            var contentType = parts[0];
            if (this.formInfoList.TryGetValue(contentType, out var formInfo))
            {
                e.Content = formInfo.UserControl;
                // A panel ID is assumed to belong to an anchorable here; a panel ID stored on a
                // document would throw InvalidCastException.
                formInfo.Form = (LayoutAnchorable)e.Model;
                formInfo.Form.CanClose = true;
                formInfo.Form.Closing += this.LayoutAnchorable_Closing;
                formInfo.Form.Closed += LayoutAnchorable_Closed;
                formInfo.Form.IsActiveChanged += this.IsActiveChanged;
            }
            else if (contentType == ObjectModuleId || contentType == DocumentModuleId || contentType == UnitTestId)
            {
	            // Without a loaded document, module entries stay empty and CleanUp removes them.
	            if (this.dataProvider.Doc != null)
	            {
		            var id = GetContainerId(parts);
		            if (id.HasValue)
		            {
			            var container = this.dataProvider.Doc.ActiveLinkList.Get(id.Value);
			            if (container != null)
			            {
				            // updateRendering is true, so the rebuilt module renders in the same
				            // way as a freshly opened one.
				            e.Content = BuildControl(container, true);

				            var doc = e.Model;
				            doc.Title = container.Member.ToString();
				            doc.ToolTip = this.dataProvider.Doc.ActiveLinkList.BuildToolTip(id);
				            doc.Closed += this.Doc_Closed;
				            doc.IsActiveChanged += this.IsActiveChanged;
			            }
		            }
	            }
            }
        }

        /// <summary>
        /// This runs once per content when a layout file is loaded. Only tool panels are restored;
        /// module documents in the file get no content, so CleanUp closes them.
        /// </summary>
        public void LayoutSerializationCallbackUpdate(object sender, LayoutSerializationCallbackEventArgs e)
        {
            var data = ParseContentId(e.Model.ContentId);
            var docType = data[0];
            if (this.formInfoList.TryGetValue(docType, out var formInfo))
            {
                e.Content = formInfo.UserControl;
                formInfo.Form = (LayoutAnchorable)e.Model;
                formInfo.Form.CanClose = true;
                formInfo.Form.Closing += LayoutAnchorable_Closing;
                formInfo.Form.Closed += LayoutAnchorable_Closed;
                formInfo.Form.IsActiveChanged += this.IsActiveChanged;
            }
        }

        /// <summary>
        /// A three-part ID "type|library|user guid" is resolved through LibraryController into the
        /// container's GUID, and a two-part "type|guid" is parsed directly. Any other length, an
        /// unknown library or an unknown container yields null, and malformed GUID text makes
        /// Guid.Parse throw FormatException.
        /// </summary>
        private static Guid? GetContainerId(string[] parts)
        {
            Guid? id = null;

            //new guids
            if (parts.Length == 3)
            {
                var libraryID = LibraryController.LookupLibraryID(parts[1]);
                var userID = Guid.Parse(parts[2]);
                if (libraryID != null)
                {
                    var mainContainerID = LibraryController.LookupContainerID(new LoadID(libraryID.Value, userID));
                    if (mainContainerID != null)
                        id = mainContainerID.Value;
                }
            }
            else if (parts.Length == 2)
            {
                id = Guid.Parse(parts[1]);
            }

            return id;
        }

        /// <summary>
        /// Picks the view by the member's ExplorerNodeType and wraps the matching content object. A
        /// null container gives null, and any type other than the three module types throws.
        /// </summary>
        private UserControl BuildControl(MemberContainer? container, bool updateRendering)
        {
	        if (container == null)
		        return null;

	        switch (container.Member.ExplorerNodeType)
            {
                case MemberType.DocumentModule:
                    return new MathDocument(new DocumentModuleViewModel(new DocumentModuleContent(container, this.dataProvider, updateRendering)));

                case MemberType.ObjectModule:
                    //for now, treat single folder as an object module
                    return new ObjectModuleView(new ObjectModuleContent(container, this.dataProvider, updateRendering).ViewModel as ModuleViewModelBase);

                case MemberType.UnitTest:
                    return new UnitTestView(new UnitTestContent(container, this.dataProvider, updateRendering).ViewModel as ModuleViewModelBase);

                default:
                    throw new InvalidOperationException("Invalid container type");
            }
        }

        /// <summary>
        /// Builds the virtual screen rectangle that spans all monitors and moves floating windows
        /// so that at least 200 pixels of each stay reachable. For example, on a screen from 0 to
        /// 1920 a window at Left -700 with Width 600 has Right -100, which is under 200, so Left
        /// moves by 300 to -400.
        /// </summary>
        public void ValidateWindows()
        {
            System.Windows.Rect virtualScreen = new System.Windows.Rect(new System.Windows.Point(SystemParameters.VirtualScreenLeft, SystemParameters.VirtualScreenTop), new System.Windows.Size(SystemParameters.VirtualScreenWidth, SystemParameters.VirtualScreenHeight));

            foreach (LayoutFloatingWindowControl window in dockPanelMain.FloatingWindows)
            {
                System.Windows.Rect windowRect = new System.Windows.Rect(new System.Windows.Point(window.Left, window.Top), new System.Windows.Size(window.Width, window.Height));

                if (windowRect.Right < virtualScreen.Left + 200)
                    window.Left += virtualScreen.Left - windowRect.Right + 200;
                else if (windowRect.Left > virtualScreen.Right - 200)
                    window.Left += virtualScreen.Right - windowRect.Left - 200;

                // For the vertical check, a top above the screen is snapped to the screen top. A
                // top closer than 200 to the bottom is raised: with Bottom 1080 and Top 1000, Top
                // moves by -120 to 880.
                if (windowRect.Top < virtualScreen.Top)
                    window.Top = virtualScreen.Top;
                else if (windowRect.Top + 200 > virtualScreen.Bottom)
                    window.Top += virtualScreen.Bottom - windowRect.Top - 200;
            }
        }

        /// <summary>
        /// Closes every layout content that deserialization left without a control, that is,
        /// entries the callbacks could not match or rebuild.
        /// </summary>
        private void CleanUp()
        {
			var layoutElements = this.dockPanelMain.Layout.Descendents().ToList();
			foreach (var layoutElement in layoutElements)
				if (layoutElement is LayoutContent {Content: null} document)
					document.Close();
		}

		/// <summary>
		/// Collects the view model of every content whose control has a ViewModelBase DataContext,
		/// tool panels included; callers filter by container type.
		/// </summary>
		private List<ViewModelBase> OpenModuleList1()
		{
			var list = new List<ViewModelBase>();
			var layoutElements = this.dockPanelMain.Layout.Descendents().ToList();
			foreach (var layoutElement in layoutElements)
				if (layoutElement is LayoutContent document && document.Content is UserControl control && control.DataContext is ViewModelBase dataContext)
					list.Add(dataContext);
			return list;
		}

		/// <summary>
		/// Collects only the containers of module documents (UnitTest, ObjectModule and
		/// DocumentModule) that are currently shown.
		/// </summary>
		private List<MemberContainer> OpenModuleList()
        {
			var list = new List<MemberContainer>();
			var layoutElements = this.dockPanelMain.Layout.Descendents().ToList();
			foreach (var layoutElement in layoutElements)
				if (layoutElement is LayoutContent document && document.Content is UserControl control && control.DataContext is ViewModelBase dataContext)
				{
					var container = dataContext.Content.Container;
					if (container is MemberContainer { MemberType: MemberType.UnitTest or MemberType.ObjectModule or MemberType.DocumentModule })
						list.Add(container);
				}
			return list;
		}

        /// <summary>
        /// Splits on '|'. An ID without a separator comes back as a one-element array, so index 0
        /// is always present.
        /// </summary>
        private static string[] ParseContentId(string contentId)
        {
            return contentId.Split('|');
        }

        /// <summary>
        /// The panel's placement is recorded as it closes, so the next ShowForm can put it back in
        /// the same pane or floating position. Only panels in the table are recorded.
        /// </summary>
        private void LayoutAnchorable_Closing(object sender, CancelEventArgs e)
        {
            if (sender is LayoutAnchorable layoutAnchorable && this.formInfoList.TryGetValue(layoutAnchorable.ContentId, out var formInfo))
                formInfo.FormPosition = new LayoutAnchorableParentInfo(layoutAnchorable);
        }

        /// <summary>
        /// Detaches the handlers added when the panel was built or restored, so reopening does not
        /// subscribe twice. Closing the execution-details panel also turns detail collection off,
        /// and clearing Form makes ShowForm rebuild the panel.
        /// </summary>
        private void LayoutAnchorable_Closed(object sender, EventArgs e)
        {
            if (sender is LayoutAnchorable layoutAnchorable)
            {
                layoutAnchorable.Closing -= LayoutAnchorable_Closing;
                layoutAnchorable.Closed -= LayoutAnchorable_Closed;
                layoutAnchorable.IsActiveChanged -= this.IsActiveChanged;
                if (layoutAnchorable.ContentId == ExecutionDetailsId)
                    this.dataProvider.CalculationDetailsStatus = ExecDetailStatus.DetailsOff;

                if (this.formInfoList.TryGetValue(layoutAnchorable.ContentId, out var formInfo))
                    formInfo.Form = null;
            }
        }
        
        /// <summary>
        /// Unknown IDs are ignored. A closed panel is rebuilt around its kept control and placed by
        /// the saved position, while an open one is only brought forward.
        /// </summary>
        public void ShowForm(string contentId)
        {
	        if (this.formInfoList.TryGetValue(contentId, out var formInfo))
	        {
		        if (formInfo.Form == null)
		        {
			        var form = this.BuildAnchorableForm(formInfo.Title, formInfo.ID, formInfo.UserControl, formInfo.ShowStrategy, GetImage(formInfo.MemberType));
			        SetPosition(form, formInfo.FormPosition);
			        form.IsActive = true; // to to get focus on window
			        form.IsVisible = true;
			        form.IsSelected = true; //select the tab related to this pane
			        formInfo.Form = form;
		        }
		        else
		        {
			        this.MakeVisible(formInfo.Form);
		        }
	        }
        }

        public void ObjectBrowserSearch(string objectName)
        {
            // The panel is shown first. The name search runs only when a name is given.
            this.ShowForm(ObjectBrowserId);
            if (objectName != null)
                this.objBrowserContent.NameSearch(objectName);
        }

        public void ShowFindReplace(FindReplaceMode mode, MathOnlyObj findExpr)
        {
            // Mode and expression are set before the panel is shown, so it opens already filled
            // in.
            this.findReplaceContent.Mode = mode;
            this.findReplaceContent.SetFindExpression(findExpr);
            this.ShowForm(FindAndReplaceId);
        }

        public void ShowReferenceSearch(MathOnlyObj refSearchExpr)
        {
            this.ShowForm(ReferenceSearchId);
            this.referenceSearchContent.SetReferenceSearchExpression(refSearchExpr);
        }

        /// <summary>
        /// With no saved placement the panel floats at the default size. Otherwise it goes back
        /// into its old pane if that pane is still in the layout, or floats with its saved bounds.
        /// If neither applies, it stays where AddToLayout put it.
        /// </summary>
        private void SetPosition(LayoutAnchorable form, LayoutAnchorableParentInfo positioning)
        {
            LayoutGroup<LayoutAnchorable> anchorGroup;
            LayoutGroup<LayoutContent> docGroup;

            //default window placement
            if (positioning == null)
            {
                form.FloatingWidth = floatWidth;
                form.FloatingHeight = floatHeight;
                form.Float();
            }
            else
            {
                var descendants = this.dockPanelMain.Layout.Descendents().ToList();
                // The saved pane may no longer be part of the layout, and adding the form to a
                // detached pane would leave it invisible.
                if (descendants.Contains(positioning.ParentPane))
                {
                    anchorGroup = positioning.ParentPane as LayoutAnchorablePane;
                    if (anchorGroup != null)
                        anchorGroup.Children.Add(form);
                    else
                    {
                        docGroup = positioning.ParentPane as LayoutDocumentPane;
                        if (docGroup != null)
                            docGroup.Children.Add(form);
                    }
                }
                else if (positioning.IsFloating)
                {
                    form.FloatingTop = positioning.FloatingTop;
                    form.FloatingLeft = positioning.FloatingLeft;
                    form.FloatingWidth = positioning.FloatingWidth;
                    form.FloatingHeight = positioning.FloatingHeight;
                    form.Float();
                }
            }
        }

        public void ShowAboutBox()
        {
			var content = new AboutBoxContent();
            AboutBox aboutBox = new()
            {
				DataContext = content.ViewModel,
				WindowStartupLocation = WindowStartupLocation.CenterOwner,
				ResizeMode = ResizeMode.NoResize,
                ShowInTaskbar = true,
                Owner = this.mainForm
            };
            aboutBox.ShowDialog();
        }

        /// <summary>
        /// After the modal dialog closes, feedback is sent only when the user chose to send. An
        /// empty email is logged as "(none)" in the form "email : comments" through the default
        /// Exceptionless client.
        /// </summary>
        public void ShowSendFeedback()
        {
            var sendFeedback = new SendFeedback
            {
	            ResizeMode = ResizeMode.NoResize
            };
            sendFeedback.ShowDialog();

            if (sendFeedback.Send)
            {
                var email = sendFeedback.UserEmail;
                if (email.Length == 0)
                    email = "(none)";
                Exceptionless.ExceptionlessClient.Default.SubmitLog($"{email} : {sendFeedback.UserComments}");
                _ = MessageBox.Show("Thank you for providing feedback", "Feedback sent");
            }
        }

        public void ShowLibraryLocationsDialog()
        {
            var content = new LocationsContent(this.dataProvider);
            LocationsDlg locationsDlg = new()
            {
                Owner = this.mainForm,
                DataContext = content.ViewModel,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                ResizeMode = ResizeMode.NoResize,
                ShowInTaskbar = true
            };
            locationsDlg.ShowDialog();
        }

        /// <summary>
        /// The edited paths and type-inference settings are copied into the configuration only when
        /// the dialog returns true; GetValueOrDefault treats a null result as false.
        /// </summary>
        public void ShowOptionsDialog()
        {
            var content = new OptionsContent(this.dataProvider);
            OptionsDlg optionsDlg = new()
            {
                Owner = this.mainForm,
                DataContext = content.ViewModel,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                ResizeMode = ResizeMode.NoResize,
                ShowInTaskbar = true
            };
            if (optionsDlg.ShowDialog().GetValueOrDefault())
            {
                UICommon.Configuration.DocumentsDirectory = content.DocumentPath;
                UICommon.Configuration.ExportDirectory = content.ExportPath;
                UICommon.Configuration.DefaultTypeInferencing = content.DefaultTypeInferencing;
                UICommon.Configuration.EnableTypeErrorFix = content.EnableTypeErrorFix;
            }
        }

        /// <summary>
        /// Accepted document options are applied through a command rather than directly, so
        /// ExternalCommandComplete's UpdateDocumentSettings branch also refreshes the title and
        /// view names.
        /// </summary>
        public void ShowDocumentOptionsDialog()
        {
            var content = new DocumentOptionsContent(this.dataProvider);
            DocumentOptions documentOptionsDlg = new()
            {
                Owner = this.mainForm,
                DataContext = content.ViewModel,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                ResizeMode = ResizeMode.NoResize,
                ShowInTaskbar = true
            };
            if (documentOptionsDlg.ShowDialog().GetValueOrDefault())
            {
                var command = new UpdateDocumentSettingsCommand(content);
                this.dataProvider.ProcessCommand(command);
            }			
        }

        /// <summary>
        /// An already open view is brought forward instead of being duplicated. Otherwise a new
        /// document is built for the three module types; Module and any other type open nothing.
        /// </summary>
        public void ViewContainer(MemberContainer container, bool updateRendering = true)
        {
	        var contentId = BuildContentId(container);
	        var docView = this.FindView(container);

	        if (docView != null)
	        {
		        this.MakeVisible(docView);
	        }
	        else 
	        {
		        UserControl userControl;
                switch (container.Member.ExplorerNodeType)
				{
					case MemberType.Module:
						break;
					case MemberType.DocumentModule:
					case MemberType.ObjectModule:
					case MemberType.UnitTest:
						userControl = BuildControl(container, updateRendering);
						BuildDocumentForm((container.Member).ToString(), contentId, userControl, GetImage(container.Member.ExplorerNodeType));
						break;
				}
	        }
        }

        /// <summary>
        /// Closing goes through the layout, which raises Doc_Closed and releases the content.
        /// Nothing happens if no view is open.
        /// </summary>
        public void CloseContainer(MemberContainer container)
        {
	        var view = this.FindView(container);
	        view?.Close();
        }

        /// <summary>
        /// Views are found by rebuilding the container's content ID and scanning the layout, so the
        /// ID format in BuildContentId must match what was stored.
        /// </summary>
        private LayoutContent? FindView(MemberContainer? container)
        {
	        if (container == null)
		        return null;

	        var contentId = BuildContentId(container);
	        return this.FindContentID(contentId);
        }
        
        private LayoutContent? FindContentID(string contentId)
        {
	        var layoutElements = this.dockPanelMain.Layout.Descendents().ToList();
	        foreach (var layoutElement in layoutElements)
		        if (layoutElement is LayoutContent document && document.ContentId == contentId)
			        return document;
	        return null;
        }

        /// <summary>
        /// Adds the new panel to the first existing anchorable pane, or to a new pane on the root
        /// panel if none exists. CanHide is false, so the panel can only be closed, which runs
        /// LayoutAnchorable_Closed and clears its Form.
        /// </summary>
        private LayoutAnchorable BuildAnchorableForm(string title, string id, UserControl content,
	        AnchorableShowStrategy showStrategy, ImageSource image)
        {
	        var anchorGroup =
		        this.dockPanelMain.Layout.Descendents().OfType<LayoutAnchorablePane>().FirstOrDefault();
	        if (anchorGroup == null)
	        {
		        anchorGroup = new LayoutAnchorablePane();
		        this.dockPanelMain.Layout.RootPanel.Children.Add(anchorGroup);
	        }

	        var form = new LayoutAnchorable
            {
                Title = title,
                ContentId = id,
                Content = content,
                AutoHideHeight = 200,
                AutoHideMinHeight = 200,
                AutoHideMinWidth = 200,
                AutoHideWidth = 200
            };
	        form.Closing += this.LayoutAnchorable_Closing;
	        form.Closed += LayoutAnchorable_Closed;
            form.IsActiveChanged += this.IsActiveChanged;
            form.CanClose = true;
	        form.CanHide = false;
	        // AddToLayout places the panel according to the given show strategy; every panel in
	        // the table uses Bottom.
	        form.AddToLayout(this.dockPanelMain, showStrategy);
	        return form;
        }

        /// <summary>
        /// The tooltip comes from the container GUID parsed back out of the content ID. The
        /// document joins the first document pane, or a new one on the root panel, and is selected
        /// so that its tab comes to the front.
        /// </summary>
        private void BuildDocumentForm(string title, string id, UserControl content, ImageSource image)
        {
            var docId = GetContainerId(ParseContentId(id));
            var tip = this.dataProvider.Doc.ActiveLinkList.BuildToolTip(docId);

            var libDetailGroup =
                this.dockPanelMain.Layout.Descendents().OfType<LayoutDocumentPane>().FirstOrDefault();
            if (libDetailGroup == null)
            {
		        libDetailGroup = new LayoutDocumentPane();
		        this.dockPanelMain.Layout.RootPanel.Children.Add(libDetailGroup);
	        }

            var doc = new LayoutDocument
            {
                Title = title, ContentId = id, Content = content, ToolTip = tip
            };
            doc.Closed += this.Doc_Closed;

            libDetailGroup.Children.Add(doc);
	        doc.IsSelected = true;
            doc.IsActiveChanged += this.IsActiveChanged;
        }

        /// <summary>
        /// Detaches this document's handlers and, when it has a control, disconnects and closes its
        /// content before clearing the DataContext and Content, so the view model is released with
        /// the tab.
        /// </summary>
        private void Doc_Closed(object sender, EventArgs e)
        {
            if (sender is LayoutContent layout)
            {
                layout.Closed -= this.Doc_Closed;
                layout.IsActiveChanged -= this.IsActiveChanged;
                // Content is null for entries that CleanUp closed after a layout load, and for
                // those there is nothing to release.
                if (layout.Content != null)
                {
                    var content = layout.Content as UserControl;
                    var viewModel = content.DataContext as ViewModelBase;
                    viewModel.Content.Disconnect();
                    viewModel.Content.Close();
                    content.DataContext = null;
                }

                layout.Content = null;
            }
        }

        /// <summary>
        /// Acts only when a content becomes active. A key-driven view model takes the focus and
        /// either does its first rendering or gets a background highlight refresh; any other
        /// control clears the focus.
        /// </summary>
        private void IsActiveChanged(object sender, EventArgs e)
        {
            if (sender is LayoutContent lc)
                if (lc.IsActive)
                {
                    if (lc.Content is UserControl userControl)
                    {
                        if (userControl.DataContext is KeyViewModelBase viewModel)
                        {
                            UICommon.SetFocus(viewModel);
                            if (viewModel.Content is EditableContentBase {
	                                HasInitialRendering: false
                                } editableContent)
                                    editableContent.UpdateRendering();
                                else
                                    viewModel.Content.ProcessCommand(new NotifyHighlightChange(false)
                                        {BackgroundRendering = true});
                        }
                        else 
                        {
                            UICommon.FocusedContent = null;

                        }
                    }
                }
        }

        /// <summary>
        /// Anchorables are made visible as well, and the window check afterwards pulls a floating
        /// view back on screen if it was off.
        /// </summary>
        private void MakeVisible(LayoutContent form)
        {
	        if (form is LayoutAnchorable anchored)
            {
                anchored.IsVisible = true;
            }

	        form.IsSelected = true;
            form.IsActive = true;
            this.ValidateWindows();
        }

        /// <summary>
        /// Builds "prefix|load string", for example "DocumentModule|" followed by
        /// LibraryController's load string for the container ID. Root and all other types give an
        /// empty string.
        /// </summary>
        private static string BuildContentId(MemberContainer container)
        {
	        string moduleType;
	        switch (container.Member.ExplorerNodeType)
	        {
		        case MemberType.DocumentModule:
			        moduleType = DocumentModuleId;
			        break;
		        case MemberType.ObjectModule:
			        moduleType = ObjectModuleId;
			        break;
		        case MemberType.UnitTest:
			        moduleType = UnitTestId;
			        break;
		        case MemberType.Root:
			        return string.Empty;
		        default:
			        return string.Empty;
	        }

	        return $"{moduleType}|{LibraryController.GetLoadString(container.ID)}";
        }

        /// <summary>
        /// An empty setting, or one that fails to deserialize, falls back to the default layout
        /// file. In every case SaveLayout is switched on afterwards.
        /// </summary>
        public void LoadScreenLayoutFromSetting(string screenLayout)
        {
            if (screenLayout.Length == 0)
                this.LoadScreenLayoutFromFile(NameManager.DefaultScreenConfigFile);
            else
                try
                {
	                var serializer = new XmlLayoutSerializer(this.dockPanelMain);
	                EventHandler<LayoutSerializationCallbackEventArgs> callback = this.LayoutSerializationCallback;
	                serializer.LayoutSerializationCallback += callback;
                    using (var reader = new StringReader(screenLayout))
                    {
                        serializer.Deserialize(reader);
                    }

                    // The unmatched contents are removed before the callback is detached, because
                    // they are only known once deserialization has finished.
                    this.CleanUp();
                    serializer.LayoutSerializationCallback -= callback;
                }
                catch
                {
                    this.LoadScreenLayoutFromFile(NameManager.DefaultScreenConfigFile);
                }

            UICommon.Configuration.SaveLayout = true;
        }

        /// <summary>
        /// Does nothing without a running Application or when the file does not exist. Read or
        /// parse errors are shown in a message box instead of being thrown.
        /// </summary>
        public void LoadScreenLayoutFromFile(string screenLayoutFile)
        {
            if (Application.Current != null)
                try
                    {
                    if (File.Exists(screenLayoutFile))
                    {
	                    var serializer = new XmlLayoutSerializer(this.dockPanelMain);
	                    EventHandler<LayoutSerializationCallbackEventArgs> callback = this.LayoutSerializationCallbackUpdate;
	                    serializer.LayoutSerializationCallback += callback;
                        using (var reader = new StreamReader(screenLayoutFile))
                        {
                            serializer.Deserialize(reader);
                        }

						this.CleanUp();
						serializer.LayoutSerializationCallback -= callback;
						UICommon.Configuration.SaveLayout = true;
					}
                }
                catch (Exception ex)
                {
                    MessageBox.Show("An error occurred while opening the screen layout file: " + ex.Message,
                        "Screen layout file error");
                }
        }

        /// <summary>
        /// Returns the complete layout, module documents included. LoadScreenLayoutFromSetting
        /// accepts this string and rebuilds those documents.
        /// </summary>
        public string GetScreenLayoutString()
        {
	        var serializer = new XmlLayoutSerializer(this.dockPanelMain);
	        using (var writer = new StringWriter())
            {
                serializer.Serialize(writer);
                return writer.ToString();
            }
        }

        /// <summary>
        /// Saves the layout under the screen-config directory with every LayoutDocument element
        /// removed, so a saved screen layout holds only tool panels. Failures are reported in a
        /// message box rather than thrown.
        /// </summary>
        public void SaveScreenLayout(string fileName)
        {
            if (Application.Current != null)
                try
                {
                    var fullName = Path.Combine(UICommon.Configuration.ScreenConfigDirectory, fileName);
	                var serializer = new XmlLayoutSerializer(this.dockPanelMain);
	                using (var writer = new StringWriter())
                    {
                        serializer.Serialize(writer);
                        var doc = XDocument.Parse(writer.ToString());
	                    foreach (var element in doc.Descendants(XName.Get("LayoutDocument")).ToList())
		                    element.Remove();
	                    doc.Save(fullName);
                    }
                }
                catch (Exception ex)
                {
                    UICommon.MessageBox("An error occurred while saving the config file: " + ex.Message,
                        "Configuration file error", this.dataProvider, null);
                }
        }
    }
}
