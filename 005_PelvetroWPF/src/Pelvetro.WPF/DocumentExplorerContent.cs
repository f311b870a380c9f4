/*
 * Builds and maintains a tree view of the active document's members, and turns tree context
 * actions into action commands. The constructor registers the object as a command processor with
 * the data provider and creates its view model. After FileOpen or FileNew, Initialize rebuilds the
 * tree from the document's link list and caches the root, objects-root and library-root nodes that
 * later handlers read. ExternalCommandComplete keeps names, library subtrees, reference icons and
 * selection in step with commands completed elsewhere. SetupCommands binds routed commands whose
 * handlers mostly find their target node through GetContent, which falls back to ActiveItem, the
 * node the view model records when the tree selection changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using Microsoft.WindowsAPICodePack.Dialogs;
using Pelvetro.DataController;
using Pelvetro.Engine;

namespace Pelvetro.WPF
{
    public class DocumentExplorerContent : TreeItemContent
    {
        /// <summary>
        /// Cached tree nodes set by Initialize. They are null until a document with a Root node is
        /// loaded, and null again after Shutdown or Clear; handlers that use them expect Initialize
        /// to have run.
        /// </summary>
        private ExplorerTreeItemContent rootItem = null;
        private ExplorerTreeItemContent objectRoot = null;
        private ExplorerTreeItemContent libraryRoot = null;
        private readonly IDataProvider dataProvider;

        /// <summary>
        /// Set by DocumentExplorerViewModel whenever the tree selection changes. GetContent uses it
        /// when a routed command arrives without a tree item as its parameter.
        /// </summary>
        public ExplorerTreeItemContent ActiveItem = null;

        public override IDataProvider DataProvider
        {
            get { return dataProvider; }
        }

        public override ContentBase ActiveContent
        {
            get { return ActiveItem; }
        }

        public BuildProgressContent BuildProgress { get; protected set; }

        /// <summary>
        /// The base gets a null parent, so this object is the top of the content chain.
        /// ExplorerTreeItemContent.ParentContent lookups stop here, which is what ends
        /// ExpandParents.
        /// </summary>
        public DocumentExplorerContent(IDataProvider dataProvider)
            : base(null)
        {
            this.dataProvider = dataProvider;
            BuildProgress = new BuildProgressContent(this, dataProvider);
            // Registers with the data provider as a command processor; ExternalCommandComplete is
            // this class's handler for commands completed elsewhere.
            dataProvider.AddCommandProcessor(this);
            // The DocumentExplorerViewModel constructor also assigns itself to ViewModel, so both
            // assignments store the same object.
            ViewModel = new DocumentExplorerViewModel(this);
        }

        /// <summary>
        /// Shuts down any existing tree first, so a document opened after another one does not keep
        /// the earlier nodes. The tree is built only when there is a document and its link list has
        /// a Root node; otherwise it stays empty.
        /// </summary>
        public void Initialize() 
        {
            items.Shutdown();
            if (dataProvider.Doc != null)
            {
                MemberLinkList list = DataProvider.Doc.ActiveLinkList;
                MemberLink link = list.GetSingleNode(MemberType.Root);
                if (link != null)
                {
                    rootItem = new ExplorerTreeItemContent(list, link, this) { IsExpanded = true };
                    items.Add(rootItem);
                    // Expands the root and its direct children only; deeper levels keep their
                    // default state.
                    foreach (ExplorerTreeItemViewModel item in rootItem.Items)
                    {
                        item.IsExpanded = true;
                    }

                    // Expects exactly one child of each kind under the root: SingleOrDefault
                    // throws if there are several, and a missing child leaves a null item whose
                    // Content is then read.
                    var object_item = rootItem.Items.SingleOrDefault(item => item.Container.MemberType == MemberType.ObjectsRoot);
                    objectRoot = (ExplorerTreeItemContent)object_item.Content;

                    var library_item = rootItem.Items.SingleOrDefault(item => item.Container.MemberType == MemberType.LibraryRoot);
                    libraryRoot = (ExplorerTreeItemContent)library_item.Content;
                }
            }
        }

        /// <summary>
        /// Releases the cached nodes and then lets the base shut down the items. Clear, by
        /// contrast, only empties the collection.
        /// </summary>
        public override void Shutdown()
        {
            rootItem = null;
            objectRoot = null;
            libraryRoot = null;
            ActiveItem = null;
            base.Shutdown();
        }

        private void Clear()
        {
            rootItem = null;
            objectRoot = null;
            libraryRoot = null;
            ActiveItem = null;
            items.Clear();
        }

        /// <summary>
        /// The command goes through the base's UpdateCommand first and is then handed to the data
        /// provider. Callers such as ExecuteDeleteMember read the command's Status right after this
        /// returns.
        /// </summary>
        public override void ProcessCommand(IActionCommand command)
        {
            UpdateCommand(command);

            dataProvider.ProcessCommand(command);
        }

        internal override System.Windows.IInputElement MouseElement()
        {
            return View;
        }

        /// <summary>
        /// The first switch acts only on successful commands. The second switch runs whatever the
        /// status is. Its default branch passes every other command to the base, including
        /// FileOpen, FileNew, the Add commands and FileClose after the first switch has handled
        /// them.
        /// </summary>
        public override void ExternalCommandComplete(IActionCommand command)
        {
            if (command.Status == ActionCommandStatus.Success)
            {
                switch (command.Command)
                {
                    case ActionCommandType.FileOpen:
                    case ActionCommandType.FileNew:
                        {
                            Initialize();
                        }
                        break;
                    case ActionCommandType.AddFolder:
                    case ActionCommandType.AddContent:
                    case ActionCommandType.AddDocumentModule:
                    case ActionCommandType.UpdateContainer:
                        {
                            // Add commands carry the new link, whose child is the container to
                            // refresh. UpdateContainer is cast to IActionCommandContainer to reach
                            // its Container.
                            MemberContainer container = command is ActionCommandAddContainer added ? added.NewLink.Child : ((IActionCommandContainer)command).Container;
                            if (rootItem != null)
                            {
                                var item = rootItem.Find(container);
                                if (item != null)
                                {
                                    // Raising change notifications for both names makes the tree
                                    // re-read the node's display and edit text without rebuilding
                                    // it.
                                    item.ViewModel.OnPropertyChanged("DisplayName");
                                    item.ViewModel.OnPropertyChanged("EditName");
                                }
                            }
                        }
                        break;
                    case ActionCommandType.FileClose:
                        {
                            // The items are shut down before Clear empties the collection and
                            // resets the cached nodes.
                            items.Shutdown();
                            Clear();
                        }
                        break;
                }
            }
            switch (command.Command)
            {
                case ActionCommandType.UpdateDynamicObjectModules:
                    {
                        UpdateGeneratedObjectModules gomCommand = (UpdateGeneratedObjectModules)command;
                        // The parent is searched only in the library subtree, and nothing changes
                        // if it is not found. Modules with status New get a node under that
                        // parent; modules with status Empty have their node looked up and removed
                        // from it.
                        var tree = libraryRoot.Find(gomCommand.Parent);
                        if (tree != null)
                        {
                            foreach (var module in gomCommand.Modules.Where(m => m.Status == PelvetroObjectModuleStatus.New))
                            {
                                tree.Add(module.Link);
                            }
                            foreach (var module in gomCommand.Modules.Where(m => m.Status == PelvetroObjectModuleStatus.Empty))
                            {
                                ExplorerTreeItemContent oldContent = libraryRoot.Find(module.Link.Child);
                                tree.Remove(oldContent);
                            }
                        }
                    }
                    break;
                case ActionCommandType.LocationAddDevelopment:
                case ActionCommandType.LocationAddLocal:
                case ActionCommandType.LocationAddPublic:
                case ActionCommandType.LocationDeleteNode:
                case ActionCommandType.LocationEdit:
                case ActionCommandType.LocationNewNode:
                case ActionCommandType.LocationPublish:
                case ActionCommandType.LocationRemove:
                case ActionCommandType.LocationRenameNode:
                    {
                        LocationCommandBase libCmd = (LocationCommandBase)command;

                        // Location commands change which libraries are loaded. The tree's library
                        // nodes are synced first, and then the icons under the objects root's
                        // ReferenceRoot are refreshed (a null argument selects that node).
                        UpdateLibraries(libCmd.RemovedLibraryLinks, libCmd.NewLibraries);

                        UpdateReferences(null);

                        break;
                    }
                case ActionCommandType.EditReferences:
                    {
                        // A command whose Command value is EditReferences but whose type is not
                        // EditReferencesCmd is ignored here.
                        EditReferencesCmd editRef = command as EditReferencesCmd;
                        if (editRef != null)
                        {
                            UpdateLibraries(editRef.RemovedLibraryLinks, editRef.NewLibraries);

                            UpdateReferences(editRef.ReferencesRoot);
                        }
                    }
                    break;
                case ActionCommandType.SelectItemInDocumentExplorer:
                    {
                        SelectItemInDocumentExplorer selectItemCmd = (SelectItemInDocumentExplorer)command;
                        // Resolves the item id to a container through the active link list, finds
                        // its node, expands every ancestor so the node is visible, and then
                        // selects it.
                        MemberContainer memberContainer = DataProvider.Doc.ActiveLinkList.Get(selectItemCmd.ItemId);
                        var item = rootItem.Find( memberContainer);
                        ExpandParents(item);
                        ((ExplorerTreeItemViewModel)item.ViewModel).IsSelected = true;
                    }
                    break;
                default:
                    base.ExternalCommandComplete(command);
                    break;
            }
        }

        /// <summary>
        /// Walks up one parent per call and stops at the first parent that is not an
        /// ExplorerTreeItemContent. For the tree's root item, built with this object as its parent,
        /// that is the explorer itself, so the root item's parent is never touched.
        /// </summary>
        private static void ExpandParents(ExplorerTreeItemContent content)
        {
            ExplorerTreeItemContent parentContent = content.ParentContent as ExplorerTreeItemContent;
            if (parentContent != null)
            {
                ((ExplorerTreeItemViewModel)parentContent.ViewModel).IsExpanded = true;
                ExpandParents(parentContent);
            }
        }

        /// <summary>
        /// With a null argument the ReferenceRoot child of the objects root is used; if the objects
        /// root is also null, nothing is refreshed. Raising ImageSource on each direct child makes
        /// the tree re-fetch the reference icons.
        /// </summary>
        private void UpdateReferences(ExplorerTreeItemContent referencesRoot)
        {
            ExplorerTreeItemContent root = null;
            if (referencesRoot == null && objectRoot != null)
            {
                root = (ExplorerTreeItemContent)objectRoot.Items.SingleOrDefault(item => item.Container.MemberType == MemberType.ReferenceRoot).Content;
            }
            else if (referencesRoot != null)
            {
                root = referencesRoot;
            }
            if (root != null)
            {
                foreach (var item in root.Items)
                {
                    item.OnPropertyChanged("ImageSource");
                }
            }
        }

        /// <summary>
        /// Runs only while a document is open. Removed links are processed before new ones are
        /// added. The provider's library ordering is updated before the tree's library nodes are
        /// reordered.
        /// </summary>
        private void UpdateLibraries(List<MemberLink> removedLib, List<MemberLink> newLib)
        {
            if (dataProvider.Doc != null)
            {
                removedLib.ForEach(libLink => libraryRoot.RemoveLink(libLink));
                newLib.ForEach(libLink => AddTree(libLink, DataProvider.Doc.ActiveLinkList));
                dataProvider.UpdateLibraryOrdering();
                libraryRoot.UpdateItemOrder();
            }
        }

        internal void UpdateLibraryItemOrdering()
        {
            libraryRoot.UpdateItemOrder();
        }

        /// <summary>
        /// New library subtrees are always parented to libraryRoot, never to the node the command
        /// came from.
        /// </summary>
        protected void AddTree(MemberLink link, MemberLinkList list)
        {
            ExplorerTreeItemContent itemContent = new ExplorerTreeItemContent(list, link, libraryRoot);
            libraryRoot.Add(itemContent);
        }

        /// <summary>
        /// A non-null tree item parameter wins; otherwise the active item is returned, which may
        /// itself be null. For example, a context menu on a node passes that node's view model,
        /// while a keyboard shortcut with no parameter acts on the selection.
        /// </summary>
        internal ExplorerTreeItemContent GetContent(ExplorerTreeItemViewModel viewModel)
        {
            ExplorerTreeItemContent content = ActiveItem;
            if (viewModel != null)
            {
                content = (ExplorerTreeItemContent)viewModel.Content;
            }
            return content;
        }

        /// <summary>
        /// Throws for a member still marked new. ExecuteDeleteMember never reaches this with one,
        /// because CanDeleteItem rejects every new member except references, and references go
        /// through DeleteReferencePrompt. Returns true only when the user picks OK.
        /// </summary>
        protected static bool DeletePrompt(ExplorerTreeItemContent itemContent)
        {
            string message = $"\"{itemContent.DisplayName}\" will be deleted?";
            string caption = "Delete node";
            if (itemContent.NewMember)
            {
                throw new Exception("Invalid call to DeletePrompt");
            }
            if (MessageBox.Show(message, caption, MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                return true;
            return false;
        }

        /// <summary>
        /// ViewDocumentModule and ViewContainer share ExecuteViewContainer and have no CanExecute
        /// handler, so the base routing decides whether they are enabled. The four Add commands
        /// share CanExecuteAddContent.
        /// </summary>
        internal override CommandBindingCollection SetupCommands()
        {
            CommandBindingCollection bindingCollection = base.SetupCommands();

            bindingCollection.Add(new CommandBinding(
                CommandList.ViewDocumentModule,
                ExecuteViewContainer));

            bindingCollection.Add(new CommandBinding(
                CommandList.EditReferences,
                ExecuteEditReferences,
                CanExecuteEditReferences));

            bindingCollection.Add(new CommandBinding(
                CommandList.AddFolder,
                ExecuteAddFolder,
                CanExecuteAddContent));

            bindingCollection.Add(new CommandBinding(
                CommandList.AddObjectModule,
                ExecuteAddObjectModule,
                CanExecuteAddContent));

            bindingCollection.Add(new CommandBinding(
                CommandList.AddUnitTestDoc,
                ExecuteAddUnitTestDoc,
                CanExecuteAddContent));

            bindingCollection.Add(new CommandBinding(
                CommandList.AddDocumentModule,
                ExecuteAddDocumentModule,
                CanExecuteAddContent));

            bindingCollection.Add(new CommandBinding(
                CommandList.EditPluginConfiguration,
                ExecuteEditPluginConfiguration,
                CanExecutePluginConfiguration));

            bindingCollection.Add(new CommandBinding(
                CommandList.ViewContainer,
                ExecuteViewContainer));

            bindingCollection.Add(new CommandBinding(
                CommandList.RenameMember,
                ExecuteRenameMember,
                CanExecuteRenameMember));

            bindingCollection.Add(new CommandBinding(
                CommandList.DeleteCommand,
                ExecuteDeleteMember,
                CanExecuteDeleteMember));

            bindingCollection.Add(new CommandBinding(
                CommandList.SaveLibrary,
                ExecuteSaveLibrary,
                CanExecuteSaveLibrary));

            bindingCollection.Add(new CommandBinding(
                CommandList.SaveLibraryAs,
                ExecuteSaveLibraryAs,
                CanExecuteSaveLibraryAs));

            bindingCollection.Add(new CommandBinding(
                CommandList.ShowProperties,
                ExecuteShowProperties,
                CanExecuteShowProperties));

            return bindingCollection;
        }

        /// <summary>
        /// Handled is set only for plugin nodes. For any other node the event is left unhandled, so
        /// routing continues and CanExecute keeps its value. A plugin node is enabled only when its
        /// plugin reports at least one configuration item.
        /// </summary>
        private void CanExecutePluginConfiguration(object sender, CanExecuteRoutedEventArgs e)
        {
            var content = GetContent((ExplorerTreeItemViewModel)e.Parameter);

            if (content != null && content.Container.Member is PluginMember pluginMember)
            {
                var container = DocumentController.PluginManager.GetPlugin(pluginMember.FileName);

                if (container.Plugin.GetConfigurationItems().Any())
                {
                    e.CanExecute = true;
                }
                else
                {
                    e.CanExecute = false;
                }
                e.Handled = true;
            }
        }

        private void CanExecuteRenameMember(object sender, CanExecuteRoutedEventArgs e)
        {
            ExplorerTreeItemContent content = GetContent((ExplorerTreeItemViewModel)e.Parameter);
            // Renaming requires a node whose owner may be changed and whose explorer node type is
            // object module, unit test, document module or folder.
            e.CanExecute = content != null && content.IsOwnerChangeable()
                && content.Container.Member.ExplorerNodeType is MemberType.ObjectModule or MemberType.UnitTest or MemberType.DocumentModule or MemberType.Folder;
            e.Handled = true;
        }

        private void CanExecuteSaveLibrary(object sender, CanExecuteRoutedEventArgs e)
        {
            ExplorerTreeItemContent content = GetContent((ExplorerTreeItemViewModel)e.Parameter);
            // Enabled only for library nodes whose library reports unsaved changes.
            e.CanExecute = content != null && content.Container.Member is LibraryMember lm && lm.HasChanged;
            e.Handled = true;
        }

        private void CanExecuteSaveLibraryAs(object sender, CanExecuteRoutedEventArgs e)
        {
            // Always enabled; ExecuteSaveLibraryAs itself ignores nodes that are not libraries.
            e.CanExecute = true;
            e.Handled = true;
        }

        private void CanExecuteDeleteMember(object sender, CanExecuteRoutedEventArgs e)
        {
            ExplorerTreeItemContent content = GetContent((ExplorerTreeItemViewModel)e.Parameter);
            if (content != null)
            {
                // This allows any existing node with a changeable owner. ExecuteDeleteMember
                // applies the stricter type and new-member checks in CanDeleteItem.
                e.CanExecute = content.IsOwnerChangeable() && !content.NewMember;
            }
            else
            {
                e.CanExecute = false;
            }
            e.Handled = true;
        }

        private void ExecuteViewContainer(object sender, ExecutedRoutedEventArgs e)
        {
            ExplorerTreeItemContent content = GetContent((ExplorerTreeItemViewModel)e.Parameter);
            DataProvider.FormManager.ViewContainer(content.Container, true);
        }

        /// <summary>
        /// Selects the node and switches its view model into editing mode; nothing is renamed here.
        /// </summary>
        private void ExecuteRenameMember(object sender, ExecutedRoutedEventArgs e)
        {
            ExplorerTreeItemViewModel viewModel =
                (ExplorerTreeItemViewModel)GetContent((ExplorerTreeItemViewModel)e.Parameter).ViewModel;
            viewModel.IsSelected = true;
            viewModel.IsEditing = true;
        }

        /// <summary>
        /// Each branch asks for confirmation first, so command stays null when the user cancels.
        /// Folders, document modules and other nodes are sent through this object's ProcessCommand,
        /// while references are removed by RemoveReference. The node is taken out of its parent's
        /// items only when a command was built and reports Success.
        /// </summary>
        private void ExecuteDeleteMember(object sender, ExecutedRoutedEventArgs e)
        {
            ActionCommandBase command = null;
            ExplorerTreeItemContent content = GetContent((ExplorerTreeItemViewModel)e.Parameter);

            if (CanDeleteItem(content))
            {
                switch (content.Container.Member.ExplorerNodeType)
                {
                    case MemberType.Folder:
                        if (DeletePrompt(content))
                        {
                            command = new DeleteFolder(content.Link);
                            this.ProcessCommand(command);
                        }
                        break;

                    case MemberType.Reference:
                        if (DeleteReferencePrompt(content))
                        {
                            command = RemoveReference(content);
                        }
                        break;

                    case MemberType.DocumentModule:
                        if (DeletePrompt(content))
                        {
                            command = new DeleteDocumentModule(content.Link);
                            this.ProcessCommand(command);
                        }
                        break;

                    default:
                        if (DeletePrompt(content))
                        {
                            command = new ActionCommandDeleteLink(content.Link);
                            this.ProcessCommand(command);
                        }
                        break;
                }
                if (command != null && command.Status == ActionCommandStatus.Success)
                {
                    ((TreeItemContent)content.ParentContent).Remove(content);
                }
            }
        }

        /// <summary>
        /// References may be deleted even while marked new; any other new member may not. The node
        /// type must be one of the five listed types and its owner must be changeable; every other
        /// case returns false.
        /// </summary>
        private static bool CanDeleteItem(ExplorerTreeItemContent itemContent)
        {
            if (itemContent == null)
            {
                return false;
            }
            if (itemContent.NewMember && itemContent.Container.MemberType != MemberType.Reference)
            {
                return false;
            }
            switch (itemContent.Container.Member.ExplorerNodeType)
            {
                case MemberType.Folder:
                case MemberType.Reference:
                case MemberType.DocumentModule:
                case MemberType.ObjectModule:
                case MemberType.UnitTest:
                    if (itemContent.IsOwnerChangeable())
                    {
                        return true;
                    }
                    break;
                default:
                    break;
            }
            return false;
        }

        protected bool DeleteReferencePrompt(ExplorerTreeItemContent itemContent)
        {
            // The file-save step always returns true, so the confirmation box always follows it.
            if (DeleteReferenceLibraryChangedPrompt())
            {
                string message = $"Remove \"{itemContent.DisplayName}\", are you sure?";
                string caption = "Remove reference";
                if (MessageBox.Show(message, caption, MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Sends FileSaveOnReferenceChange for the container under the document's Root link and
        /// returns true without looking at that command's outcome.
        /// </summary>
        private bool DeleteReferenceLibraryChangedPrompt()
        {
            FileSaveOnReferenceChange fileSave = new FileSaveOnReferenceChange(DataProvider.Doc.ActiveLinkList.GetSingleNode(MemberType.Root).Child);
            dataProvider.ProcessCommand(fileSave);
            return true;
        }

        private RemoveReference RemoveReference(ExplorerTreeItemContent content)
        {
            // Update items so that doc references are updated before removing the node
            ((DocumentController)content.DataProvider).BuildCode(BuildType.All);
            // The command is processed through the reference node itself. Its RemovedLibraryLinks
            // is read only after processing, and those links are then pruned from the library
            // subtree before the provider and tree orderings are refreshed, as in UpdateLibraries.
            RemoveReference deleteReferenceCmd = new RemoveReference(content.Link);
            content.ProcessCommand(deleteReferenceCmd);

            // Remove Libraries
            deleteReferenceCmd.RemovedLibraryLinks.ForEach(libLink => libraryRoot.RemoveLink(libLink));
            dataProvider.UpdateLibraryOrdering();
            libraryRoot.UpdateItemOrder();
            return deleteReferenceCmd;
        }

        private void ExecuteSaveLibrary(object sender, ExecutedRoutedEventArgs e)
        {
            ExplorerTreeItemContent content = GetContent((ExplorerTreeItemViewModel)e.Parameter);
            if (content != null
                && content.Container.Member is Engine.LibraryMember)
            {
                // Only library nodes are saved; for any other node or a null target this does
                // nothing.
                FileSaveLibrary saveLibraryCmd = new FileSaveLibrary(content.Container);
                this.ProcessCommand(saveLibraryCmd);
            }
        }

        private void ExecuteSaveLibraryAs(object sender, ExecutedRoutedEventArgs e)
        {
            ExplorerTreeItemContent content = GetContent((ExplorerTreeItemViewModel)e.Parameter);
            if (content != null
                && content.Container.Member is Engine.LibraryMember )
            {
                FileSaveLibraryAs saveLibraryAsCmd = new FileSaveLibraryAs(content.Container);
                this.ProcessCommand(saveLibraryAsCmd);
            }
        }

        private void ExecuteShowProperties(object sender, ExecutedRoutedEventArgs e)
        {
            ExplorerTreeItemContent content = GetContent((ExplorerTreeItemViewModel)e.Parameter);
            if ( content != null)
            {
                LibraryPropertiesContent propertiesContent = null;

                // A library node uses its own identifier. A MathReference's identifier is looked
                // up from its library id and the document's version settings. Any other member
                // leaves propertiesContent null, and no window opens.
                if ( content.Container.Member is LibraryMember libraryMember)
                {
                    propertiesContent = new LibraryPropertiesContent(libraryMember.LibraryIdent, this);
                }
                else if ( content.Container.Member is MathReference mathReference)
                {
                    propertiesContent = new LibraryPropertiesContent(MathCommon.Configuration.GetLibraryIdentifier( mathReference.LibraryId, dataProvider.Doc.Settings.Versions), this);
                }
                if (propertiesContent != null)
                {
                    LibraryProperties libraryPropertiesWindow = new LibraryProperties()
                    {
                        Owner = View as Window,
                        WindowStartupLocation = WindowStartupLocation.CenterScreen,
                        ShowInTaskbar = true,
                        ResizeMode = ResizeMode.NoResize,
                        DataContext = propertiesContent.ViewModel,
                    };
                    // Shown modally, owned by the explorer's view when that view is a Window.
                    libraryPropertiesWindow.ShowDialog();
                }
            }
        }

        private void CanExecuteShowProperties(object sender, CanExecuteRoutedEventArgs e)
        {
            ExplorerTreeItemContent content = GetContent((ExplorerTreeItemViewModel)e.Parameter);
            if ( content != null)
            {
                if ( content.Container.Member is LibraryMember libraryMember)
                {
                    if (!libraryMember.IsAutogeneratedLibrary)
                    {
                        e.CanExecute = true;
                    }
                }
                else if ( content.Container.Member is MathReference)
                {
                    e.CanExecute = true;
                }
            }
            e.Handled = true;
        }

        private void CanExecuteEditReferences(object sender, CanExecuteRoutedEventArgs e)
        {
            ExplorerTreeItemContent content = GetContent((ExplorerTreeItemViewModel)e.Parameter);
            bool editable = false;
            // Enabled for an editable ReferenceRoot node, or for an editable node whose edit name
            // is "References" and whose parent node is a Library.
            if (content != null && content.Editable
                && (content.Container.MemberType == MemberType.ReferenceRoot
                    || content.ParentContent is ExplorerTreeItemContent { Container.MemberType: MemberType.Library } && content.EditName == "References"))
            {
                editable = true;
            }
            e.CanExecute = editable;
            e.Handled = true;
        }

        private void ExecuteEditReferences(object sender, ExecutedRoutedEventArgs e)
        {
            ExplorerTreeItemContent content = GetContent((ExplorerTreeItemViewModel)e.Parameter);
            
            EditReferencesContent referencesContent = new EditReferencesContent(content, DataProvider);
            var dlg = new EditReferencesDlg()
            {
                Owner = View as Window,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                ResizeMode = ResizeMode.NoResize,
                ShowInTaskbar = true,
                DataContext = referencesContent.ViewModel,
            };
            bool? result = dlg.ShowDialog();
            // A null or false dialog result changes nothing. On OK the document save step runs
            // first. The edited references and versions from the dialog are then applied by
            // EditReferencesCmd, and NotifyEditReferences follows it through the same node.
            if ( result.GetValueOrDefault())
            {
                if (DeleteReferenceLibraryChangedPrompt() == true)
                {
                    var lib = new EditReferencesCmd(content, referencesContent.UpdatedReferences, referencesContent.Versions);
                    content.ProcessCommand(lib);
                    content.ProcessCommand(new NotifyEditReferences());
                }
            }

        }

        private void CanExecuteAddContent(object sender, CanExecuteRoutedEventArgs e)
        {
            ExplorerTreeItemContent content = GetContent((ExplorerTreeItemViewModel)e.Parameter);
            // Enabled when a target node exists and reports that it accepts new content.
            e.CanExecute = content != null && content.AcceptsContent();
            e.Handled = true;
        }

        private void ExecuteAddFolder(object sender, ExecutedRoutedEventArgs e)
        {
            ExplorerTreeItemContent content = GetContent((ExplorerTreeItemViewModel)e.Parameter);
            // The new folder is added under the target node's container with a name that is not
            // yet used there, such as "New folder", then "New folder1".
            AddFolder addFolderCmd = new AddFolder(content.Container, UniqueModuleName("New folder", content.Container));
            content.ProcessCommand(addFolderCmd);
        }

        private void ExecuteAddObjectModule(object sender, ExecutedRoutedEventArgs e)
        {
            ExplorerTreeItemContent content = GetContent((ExplorerTreeItemViewModel)e.Parameter);
            AddNewObjectModule command = new AddNewObjectModule(content.Container, UniqueModuleName("New object module", content.Container));
            content.ProcessCommand(command);
        }

        private void ExecuteAddUnitTestDoc(object sender, ExecutedRoutedEventArgs e)
        {
            ExplorerTreeItemContent content = GetContent((ExplorerTreeItemViewModel)e.Parameter);
            AddUnitTestDoc command = new AddUnitTestDoc(content.Container, UniqueModuleName("New unit tests", content.Container));
            content.ProcessCommand(command);
        }

        private void ExecuteAddDocumentModule(object sender, ExecutedRoutedEventArgs e)
        {
            ExplorerTreeItemContent content = GetContent((ExplorerTreeItemViewModel)e.Parameter);
            AddDocumentModule addDocModCmd = new AddDocumentModule(content.Container, UniqueModuleName("New module", content.Container));
            content.ProcessCommand(addDocModCmd);
        }

        private void ExecuteEditPluginConfiguration(object sender, ExecutedRoutedEventArgs e)
        {
            ExplorerTreeItemContent content = GetContent((ExplorerTreeItemViewModel)e.Parameter);

            if (content.Container.Member is PluginMember pluginMember)
            {
                var container = DocumentController.PluginManager.GetPlugin(pluginMember.FileName);

                // Opens the plugin's configuration editor as a modal dialog; nodes that are not
                // plugins are ignored.
                var pluginContent = new PluginConfigurationContent(content, container);

                var dialog = new PluginConfigurationEditor()
                {
                    Owner = View as Window,
                    WindowStartupLocation = WindowStartupLocation.CenterScreen,
                    ResizeMode = ResizeMode.NoResize,
                    ShowInTaskbar = true,
                    DataContext = pluginContent.ViewModel,
                };
                dialog.ShowDialog();
            }
        }

        /// <summary>
        /// Appends a counter with no separator until the name is unused among the parent's names,
        /// asking the document again on each pass. With "New module" and "New module1" already
        /// used, the loop tries "New module1" with i = 1 and returns "New module2" with i = 2.
        /// </summary>
        internal string UniqueModuleName(string nameBase, MemberContainer parent)
        {
            string name = nameBase;
            int i = 0;
            while (DataProvider.Doc.UsedNames(parent).Contains(name))
            {
                ++i;
                name = nameBase + i.ToString();
            }
            return name;
        }
    }
}
