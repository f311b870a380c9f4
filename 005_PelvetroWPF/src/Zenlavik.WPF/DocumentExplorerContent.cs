/*
 * Backs the document explorer tree. It builds the tree from the open document's link list, caches
 * the document, object and library root nodes, and refreshes nodes as commands complete. The
 * constructor registers it with the data provider as a command processor. It passes its own
 * commands on to the provider and reacts in ExternalCommandComplete to document open and close,
 * renames, library, reference, generated-module and selection commands. SetupCommands binds routed
 * commands for adding, renaming, deleting, saving libraries, editing references and showing
 * properties. Each handler resolves its target from the command parameter or falls back to
 * ActiveItem. Initialize must have run with a document open before the library and object root
 * helpers are used.
 */
using Microsoft.WindowsAPICodePack.Dialogs;
using Zenlavik.DataController;
using Zenlavik.Engine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace Zenlavik.WPF
{
   public class DocumentExplorerContent : TreeItemContent
   {
      /// <summary>
      /// Root nodes cached by Initialize: objectRoot is the ObjectRoot child of the document root,
      /// and libraryRoot is the LibraryRoot child of objectRoot. They stay null until a document is
      /// loaded and are reset by Shutdown and Clear.
      /// </summary>
      private ExplorerTreeItemContent rootItem;
      private ExplorerTreeItemContent objectRoot;
      private ExplorerTreeItemContent libraryRoot;

      private readonly IDataProvider dataProvider;
      /// <summary>
      /// GetContent falls back to this field when a routed command carries no view model parameter.
      /// </summary>
      public ExplorerTreeItemContent ActiveItem;

      public override IDataProvider DataProvider => dataProvider;

      public override ContentBase ActiveContent => ActiveItem;

      public BuildProgressContent BuildProgress { get; protected set; }

      public DocumentExplorerContent(IDataProvider dataProvider) :
      base(null)
      {
         this.dataProvider = dataProvider;

         BuildProgress = new BuildProgressContent(this, dataProvider);

         dataProvider.AddCommandProcessor(this);

         ViewModel = new DocumentExplorerViewModel(this);
      }

      public void Initialize()
      {
         // Existing items are shut down before rebuilding, so repeated calls start again from the
         // current document.
         items.Shutdown();

         if (dataProvider.Doc != null)
         {
            var links = DataProvider.Doc.ActiveLinkList;
            var link = links.GetSingleNode(MemberType.DocumentRoot);
            // Without a DocumentRoot link the tree stays empty, and the cached roots keep whatever
            // values they had.
            if (link != null)
            {
               rootItem = new ExplorerTreeItemContent(links, link, this);
               rootItem.IsExpanded = true;
               items.Add(rootItem);

               // Only the direct children of the root are expanded; deeper levels are left as they
               // are.
               foreach (ExplorerTreeItemViewModel item in rootItem.Items)
               {
                  item.IsExpanded = true;
               }
               // Exactly one ObjectRoot child is expected. SingleOrDefault throws on duplicates,
               // and a missing one yields null, which the next line dereferences.
               var objectRootItem = rootItem.Items.SingleOrDefault(item => item.Container.MemberType == MemberType.ObjectRoot);
               objectRoot = (ExplorerTreeItemContent)objectRootItem.Content;

               // The same rule applies to the LibraryRoot node, which is looked up under
               // objectRoot rather than under the document root.
               var libraryRootItem = objectRoot.Items.SingleOrDefault(item => item.Container.MemberType == MemberType.LibraryRoot);
               libraryRoot = (ExplorerTreeItemContent)libraryRootItem.Content;
            }
         }
      }

      /// <summary>
      /// Drops the cached roots and the active item before the base shutdown; unlike Clear, it does
      /// not empty items itself.
      /// </summary>
      public override void Shutdown()
      {
         rootItem = null;
         objectRoot = null;
         libraryRoot = null;
         ActiveItem = null;

         base.Shutdown();
      }
      /// <summary>
      /// Used on CloseDoc after items.Shutdown(), so the tree is emptied and no stale root is left
      /// for later commands.
      /// </summary>
      private void Clear()
      {
         rootItem = null;
         objectRoot = null;
         libraryRoot = null;
         ActiveItem = null;
         items.Clear();
      }
      public override void ProcessCommand(IActionCommand command)
      {
         this.UpdateCommand(command);
         dataProvider.ProcessCommand(command);
      }
      internal override IInputElement MouseElement()
      {
         return View;
      }
      /// <summary>
      /// Handled in two passes. The first switch acts only on completed commands (document
      /// lifecycle and renames). The second runs whatever the status is. Commands the second switch
      /// does not match go to the base class, including completed ones already handled in the first
      /// pass.
      /// </summary>
      public override void ExternalCommandComplete(IActionCommand command)
      {
         if (command.Status == ActionCommandStatus.Complete)
         {
            switch (command.Command)
            {
               case ActionCommandType.NewDoc:
               case ActionCommandType.OpenDoc:
               {
                  // New or opened documents rebuild the whole tree.
                  this.Initialize();
               }
               break;
               case ActionCommandType.CloseDoc:
               {
                  items.Shutdown();
                  this.Clear();
               }
               break;
               case ActionCommandType.CopyDocument:
               case ActionCommandType.AddReference:
               case ActionCommandType.ImportDocument:
               case ActionCommandType.RenameFolder:
               {
                  // These commands carry the changed container. The matching node raises
                  // DisplayName and EditName changes so bindings reread its name; nothing happens
                  // if no tree or node is found.
                  var containerCommand = (IActionCommandContainer)command;
                  if (rootItem != null)
                  {
                     var item = rootItem.Find(containerCommand.Container);
                     if (item != null)
                     {
                        item.ViewModel.OnPropertyChanged("DisplayName");
                        item.ViewModel.OnPropertyChanged("EditName");
                     }
                  }
               }
               break;
            }
         }
         switch (command.Command)
         {
            // Added modules are attached under the parent node found in objectRoot. Deleted ones
            // are looked up by their child anywhere under objectRoot and removed from that parent.
            // This needs objectRoot, so Initialize must have run with a document.
            case ActionCommandType.UpdateGeneratedObjectModule:
            {
               var objectModulesCmd = (UpdateGeneratedObjectModules)command;
               var parentContent = objectRoot.Find(objectModulesCmd.Parent);
               if (parentContent != null)
               {
                  foreach (var module in objectModulesCmd.Modules.Where(m => m.Status == SymObjectModuleStatus.added))
                  {
                     parentContent.Add(module.Link);
                  }
                  foreach (var module in objectModulesCmd.Modules.Where(m => m.Status == SymObjectModuleStatus.deleted))
                  {
                     var itemToRemove = objectRoot.Find(module.Link.Child);
                     parentContent.Remove(itemToRemove);
                  }
               }
            }
            break;
            case ActionCommandType.AddFromFile:
            case ActionCommandType.ImportUnitTest:
            case ActionCommandType.EditReferences:
            case ActionCommandType.ImportImageFile:
            case ActionCommandType.ImportDocumentModule:
            case ActionCommandType.ImportObjectModule:
            case ActionCommandType.ImportLibrary:
            case ActionCommandType.ImportFolder:
            case ActionCommandType.AddLibraryFromFile:
            {
               // These commands share LocationCommandBase. Passing null makes UpdateReferences
               // find the references node under objectRoot itself.
               var cmd = (LocationCommandBase)command;
               UpdateLibraries(cmd.RemovedLibraryLinks, cmd.NewLibraries);
               UpdateReferences(null);
            }
            break;
            case ActionCommandType.EditReferencesCmd:
            {
               // EditReferencesCmd supplies its own references root node, so no lookup under
               // objectRoot is needed; other command types with this value are ignored.
               var ciscCmd = command as EditReferencesCmd;
               if (ciscCmd != null)
               {
                  UpdateLibraries(ciscCmd.RemovedLibraryLinks, ciscCmd.NewLibraries);
                  UpdateReferences(ciscCmd.ReferencesRoot);
               }
            }
            break;
            case ActionCommandType.SelectItemInDocumentExplorer:
            {
               // Resolves the id through the active link list and finds the node from the tree
               // root. It then expands every ancestor so the node is visible and selects it. The
               // item is expected to be present in the tree.
               var selCommand = (SelectItemInDocumentExplorer)command;
               var selContainer = dataProvider.Doc.ActiveLinkList.Get(selCommand.ItemId);
               var itemContent = rootItem.Find(selContainer);
               ExpandParents(itemContent);
               ((itemContent.ViewModel as ExplorerTreeItemViewModel)).IsSelected = true;
            }
            break;
            default:
               base.ExternalCommandComplete(command);
               break;
         }
      }

      /// <summary>
      /// Walks up ParentContent recursively, expanding each ancestor. It stops when a parent is
      /// missing or is not an ExplorerTreeItemContent.
      /// </summary>
      private void ExpandParents(ExplorerTreeItemContent content)
      {
         var parentContent = content.ParentContent as ExplorerTreeItemContent;
         if (parentContent != null)
         {
            (parentContent.ViewModel as ExplorerTreeItemViewModel).IsExpanded = true;
            ExpandParents(parentContent);
         }
      }

      /// <summary>
      /// With null, the ReferencesRoot child of objectRoot is used; if objectRoot is null, nothing
      /// is refreshed. Each direct child of the references node raises an ImageSource change so its
      /// icon is reread.
      /// </summary>
      private void UpdateReferences(ExplorerTreeItemContent referencesRoot)
      {
         ExplorerTreeItemContent referencesContent = null;
         if (referencesRoot == null)
         {
            if (objectRoot != null)
            {
               referencesContent = (ExplorerTreeItemContent)objectRoot.Items.SingleOrDefault(item => item.Container.MemberType == MemberType.ReferencesRoot).Content;
            }
         }
         else
         {
            referencesContent = referencesRoot;
         }

         if (referencesContent != null)
         {
            foreach (ExplorerTreeItemViewModel item in referencesContent.Items)
            {
               item.OnPropertyChanged("ImageSource");
            }
         }
      }

      /// <summary>
      /// Removals run before additions. Then the provider reorders its libraries and libraryRoot
      /// reorders its nodes to match. Both lists must be non-null; with no document open nothing
      /// changes.
      /// </summary>
      private void UpdateLibraries(List<MemberLink> removedLib, List<MemberLink> newLib)
      {
         if (dataProvider.Doc != null)
         {
            removedLib.ForEach(libLink =>
            {
               libraryRoot.RemoveLink(libLink);
            });
            newLib.ForEach(libLink =>
            {
               AddTree(libLink, DataProvider.Doc.ActiveLinkList);
            });

            dataProvider.UpdateLibraryOrdering();
            libraryRoot.UpdateItemOrder();
         }
      }
      /// <summary>
      /// Reorders libraryRoot's nodes without touching the provider's ordering; libraryRoot must
      /// have been set by Initialize.
      /// </summary>
      internal void UpdateLibraryItemOrdering()
      {
         libraryRoot.UpdateItemOrder();
      }
      /// <summary>
      /// New library nodes always go directly under libraryRoot, which is also passed to each
      /// node's constructor.
      /// </summary>
      protected void AddTree(MemberLink link, MemberLinkList list)
      {
         var entry = new ExplorerTreeItemContent(list, link, libraryRoot);
         libraryRoot.Add(entry);
      }
      /// <summary>
      /// An explicit view model parameter wins. With null, as when a command is invoked without a
      /// parameter, the active item is used, and that may itself be null.
      /// </summary>
      internal ExplorerTreeItemContent GetContent(ExplorerTreeItemViewModel viewModel)
      {
         ExplorerTreeItemContent itemContent = ActiveItem;
         if (viewModel != null)
         {
            itemContent = (ExplorerTreeItemContent)viewModel.Content;
         }
         return itemContent;
      }
      /// <summary>
      /// Throws for new members. ExecuteDeleteMember calls this only after CanDeleteItem, which
      /// rejects new members that are not references, and reference nodes use DeleteReferencePrompt
      /// instead.
      /// </summary>
      protected bool DeletePrompt(ExplorerTreeItemContent itemContent)
      {
         string message = string.Format("\"{0}\" will be deleted?", itemContent.DisplayName);
         string caption = "Delete node";
         if (itemContent.NewMember)
         {
            throw new Exception("Invalid call to DeletePrompt");
         }
         var MsgBoxButton = MessageBoxButton.OKCancel;
         var result = MessageBox.Show(message, caption, MsgBoxButton);

         // Cancel, or closing the box, counts as not confirmed.
         return result == MessageBoxResult.OK;
      }
      /// <summary>
      /// Adds routed commands on top of the base bindings. ViewDocumentModule and ViewContainer
      /// share one handler, and the four add commands share CanExecuteAddContent.
      /// </summary>
      internal override CommandBindingCollection SetupCommands()
      {
         var commands = base.SetupCommands();

         commands.Add(new CommandBinding(CommandList.ViewDocumentModule, this.ExecuteViewContainer));
         commands.Add(new CommandBinding(CommandList.EditReferences, this.ExecuteEditReferences, this.CanExecuteEditReferences));

         commands.Add(new CommandBinding(CommandList.AddFolder, this.ExecuteAddFolder, this.CanExecuteAddContent));
         commands.Add(new CommandBinding(CommandList.AddObjectModule, ExecuteAddObjectModule, CanExecuteAddContent));
         commands.Add(new CommandBinding(CommandList.AddUnitTestDoc, ExecuteAddUnitTestDoc, CanExecuteAddContent));
         commands.Add(new CommandBinding(CommandList.AddDocumentModule, ExecuteAddDocumentModule, CanExecuteAddContent));

         commands.Add(new CommandBinding(CommandList.ViewContainer, this.ExecuteViewContainer));

         commands.Add(new CommandBinding(CommandList.RenameMember, this.ExecuteRenameMember, this.CanExecuteRenameMember));
         commands.Add(new CommandBinding(CommandList.DeleteCommand, this.ExecuteDeleteMember, this.CanExecuteDeleteMember));

         commands.Add(new CommandBinding(CommandList.SaveLibrary, ExecuteSaveLibrary, CanExecuteSaveLibrary));
         commands.Add(new CommandBinding(CommandList.SaveLibraryAs, ExecuteSaveLibraryAs, CanExecuteSaveLibraryAs));
         commands.Add(new CommandBinding(CommandList.ShowProperties, ExecuteShowProperties, CanExecuteShowProperties));

         return commands;
      }
      private void CanExecuteRenameMember(object sender, CanExecuteRoutedEventArgs e)
      {
         var itemContent = GetContent((ExplorerTreeItemViewModel)e.Parameter);
         e.CanExecute = itemContent != null && itemContent.IsOwnerChangeable();
         e.Handled = true;
      }
      private void CanExecuteSaveLibrary(object sender, CanExecuteRoutedEventArgs e)
      {
         var itemContent = GetContent((ExplorerTreeItemViewModel)e.Parameter);
         // Enabled only for library members with unsaved changes.
         e.CanExecute = itemContent != null && (itemContent.Container.Member as LibraryMember) is LibraryMember libMenber && libMenber.HasChanged;
         e.Handled = true;
      }
      private void CanExecuteSaveLibraryAs(object sender, CanExecuteRoutedEventArgs e)
      {
         // Save As is always enabled; the execute handler ignores items that are not libraries.
         e.CanExecute = true;
         e.Handled = true;
      }
      private void CanExecuteDeleteMember(object sender, CanExecuteRoutedEventArgs e)
      {
         var itemContent = GetContent((ExplorerTreeItemViewModel)e.Parameter);
         if (itemContent != null)
         {
            // This is stricter than CanDeleteItem: new members are excluded here whatever their
            // type.
            e.CanExecute = itemContent.IsOwnerChangeable() && !itemContent.NewMember;
         }
         else
         {
            e.CanExecute = false;
         }
         e.Handled = true;
      }
      private void ExecuteViewContainer(object sender, ExecutedRoutedEventArgs e)
      {
         var itemContent = GetContent((ExplorerTreeItemViewModel)e.Parameter);
         DataProvider.FormManager.ViewContainer(itemContent.Container, true);
      }
      private void ExecuteRenameMember(object sender, ExecutedRoutedEventArgs e)
      {
         // Only selects the node and puts its view model into editing mode; no command is issued
         // here.
         var itemViewModel = (ExplorerTreeItemViewModel)(GetContent((ExplorerTreeItemViewModel)e.Parameter).ViewModel);
         itemViewModel.IsSelected = true;
         itemViewModel.IsEditing = true;
      }
      private void ExecuteDeleteMember(object sender, ExecutedRoutedEventArgs e)
      {
         // Each branch prompts first. Folders, document modules and other node types send their
         // command through ProcessCommand, while references go through RemoveReference. The node
         // leaves its parent only if a command was created and reports Complete, so a declined
         // prompt or an incomplete command leaves the tree unchanged.
         ActionCommandBase deleteCommand = null;
         var itemContent = GetContent((ExplorerTreeItemViewModel)e.Parameter);
         if (CanDeleteItem(itemContent))
         {
            switch (itemContent.Container.Member.ExplorerNodeType)
            {
            case MemberType.Folder:
               if (DeletePrompt(itemContent))
               {
                  deleteCommand = new DeleteFolder(itemContent.Link);
                  ProcessCommand(deleteCommand);
               }
               break;
            case MemberType.Reference:
               if (DeleteReferencePrompt(itemContent))
               {
                  deleteCommand = RemoveReference(itemContent);
               }
               break;
            case MemberType.DocumentItem:
               if (DeletePrompt(itemContent))
               {
                  deleteCommand = new DeleteDocumentModule(itemContent.Link);
                  ProcessCommand(deleteCommand);
               }
               break;
            default:
               if (DeletePrompt(itemContent))
               {
                  deleteCommand = new ActionCommandDeleteLink(itemContent.Link);
                  ProcessCommand(deleteCommand);
               }
               break;
            }
            if (deleteCommand != null && deleteCommand.Status == ActionCommandStatus.Complete)
            {
               itemContent.ParentContent.Remove(itemContent);
            }
         }
      }
      /// <summary>
      /// Returns false for null, for new members other than references, and for node types outside
      /// the five listed. The listed types also need a changeable owner.
      /// </summary>
      private bool CanDeleteItem(ExplorerTreeItemContent itemContent)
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
         case MemberType.MasterFolder:
         case MemberType.Folder:
         case MemberType.Reference:
         case MemberType.DocumentItem:
         case MemberType.GeneratedItem:
            if (itemContent.IsOwnerChangeable())
            {
               return true;
            }
            else
            {
               return false;
            }
         default:
            return false;
         }
      }
      protected bool DeleteReferencePrompt(ExplorerTreeItemContent itemContent)
      {
         bool delete = false;
         // This step always returns true, so the confirmation box is always shown. It first
         // processes a FileSaveOnReferenceChange for the document root's member.
         if (DeleteReferenceLibraryChangedPrompt())
         {
            string message = string.Format("Remove \"{0}\", are you sure?", itemContent.DisplayName);
            string caption = "Remove reference";
            var MsgBoxButton = MessageBoxButton.OKCancel;
            var result = MessageBox.Show(message, caption, MsgBoxButton);

            if (result == MessageBoxResult.OK)
            {
               delete = true;
            }
         }
         return delete;
      }
      private bool DeleteReferenceLibraryChangedPrompt()
      {
         //  this will allow saving the document for internal change 
         var saveOnChange = new FileSaveOnReferenceChange(dataProvider.Doc.ActiveLinkList.GetSingleNode(MemberType.DocumentRoot).Child);
         dataProvider.ProcessCommand(saveOnChange);
         return true;
      }
      /// <summary>
      /// Builds modified code first, then has the node process RemoveReference. The library links
      /// that command reports are dropped from libraryRoot, and libraries are reordered as in
      /// UpdateLibraries. The cast requires the node's data provider to be a DocumentController.
      /// The command is returned so the caller can check its status.
      /// </summary>
      private ActionCommandBase RemoveReference(ExplorerTreeItemContent content)
      {
         ((DocumentController)content.DataProvider).BuildCode(BuildType.Modified);

         var cmd = new RemoveReference(content.Link);
         content.ProcessCommand(cmd);
         cmd.RemovedLibraryLinks.ForEach(libLink =>
         {
            libraryRoot.RemoveLink(libLink);
         });

         dataProvider.UpdateLibraryOrdering();
         libraryRoot.UpdateItemOrder();

         return cmd;
      }
      private void ExecuteSaveLibrary(object sender, ExecutedRoutedEventArgs e)
      {
         var itemContent = GetContent((ExplorerTreeItemViewModel)e.Parameter);
         // Only library members are saved; any other item is ignored.
         if (itemContent != null && (itemContent.Container.Member as LibraryMember) is LibraryMember)
         {
            var cmd = new FileSaveLibrary(itemContent.Container);
            ProcessCommand(cmd);
         }
      }
      private void ExecuteSaveLibraryAs(object sender, ExecutedRoutedEventArgs e)
      {
         var itemContent = GetContent((ExplorerTreeItemViewModel)e.Parameter);
         if (itemContent != null && (itemContent.Container.Member as LibraryMember) is LibraryMember)
         {
            var cmd = new FileSaveLibraryAs(itemContent.Container);
            ProcessCommand(cmd);
         }
      }
      private void ExecuteShowProperties(object sender, ExecutedRoutedEventArgs e)
      {
         // Libraries use their own identifier, while references resolve one from the library id
         // and the document's version settings. Other member types open no dialog.
         var itemContent = GetContent((ExplorerTreeItemViewModel)e.Parameter);
         if (itemContent != null)
         {
            LibraryPropertiesContent content = null;
            if (itemContent.Container.Member as LibraryMember is LibraryMember libraryMember)
            {
               content = new LibraryPropertiesContent(libraryMember.LibraryIdent, this);
            }
            else if (itemContent.Container.Member as MathReference is MathReference reference)
            {
               var libIdent = MathCommon.Configuration.GetLibraryIdentifier(reference.LibraryId, dataProvider.Doc.Settings.Versions);
               content = new LibraryPropertiesContent(libIdent, this);
            }
            if (content != null)
            {
               var dlg = new LibraryProperties()
               {
                  Owner = View as Window,
                  WindowStartupLocation = WindowStartupLocation.CenterScreen,
                  ShowInTaskbar = true,
                  ResizeMode = ResizeMode.NoResize,
                  DataContext = content.ViewModel,
               };

               dlg.ShowDialog();
            }
         }
      }
      private void CanExecuteShowProperties(object sender, CanExecuteRoutedEventArgs e)
      {
         var itemContent = GetContent((ExplorerTreeItemViewModel)e.Parameter);
         if (itemContent != null)
         {
            if (itemContent.Container.Member as LibraryMember is LibraryMember libraryMember)
            {
               if (!libraryMember.IsAutogeneratedLibrary)
               {
                  e.CanExecute = true;
               }
            }
            else if (itemContent.Container.Member as MathReference is MathReference reference)
            {
               e.CanExecute = true;
            }
         }
         e.Handled = true;
      }
      private void CanExecuteEditReferences(object sender, CanExecuteRoutedEventArgs e)
      {
         var itemView = (ExplorerTreeItemViewModel)e.Parameter;
         var itemContent = GetContent(itemView);
         bool canExecute = false;
         // Enabled only for an existing, editable item.
         if (itemContent != null && itemContent.Editable)
         {
            canExecute = true;
         }
         e.CanExecute = canExecute;
         e.Handled = true;
      }
      private void ExecuteEditReferences(object sender, ExecutedRoutedEventArgs e)
      {
         var itemContent = GetContent((ExplorerTreeItemViewModel)e.Parameter);
         var content = new EditReferencesContent(itemContent, DataProvider);
         var dlg = new EditReferencesDlg
         {
            Owner = View as Window,
            WindowStartupLocation = WindowStartupLocation.CenterScreen,
            ResizeMode = ResizeMode.NoResize,
            ShowInTaskbar = true,
            DataContext = content.ViewModel,
         };

         // ShowDialog returns a nullable bool. Only an explicit true applies the edit: first the
         // save-on-change step, then EditReferencesCmd processed through the node.
         var result = dlg.ShowDialog();
         if (result.GetValueOrDefault())
         {
            if (DeleteReferenceLibraryChangedPrompt())
            {
               var cmd = new EditReferencesCmd(itemContent, content.UpdatedReferences, content.Versions);
               itemContent.ProcessCommand(cmd);
            }
         }
      }
      private void CanExecuteAddContent(object sender, CanExecuteRoutedEventArgs e)
      {
         var itemContent = GetContent((ExplorerTreeItemViewModel)e.Parameter);
         e.CanExecute = itemContent != null && itemContent.IsOwnerChangeable();
         e.Handled = true;
      }
      /// <summary>
      /// Each add handler creates the member under the resolved node's container with a name not
      /// yet used there, then lets the node process the command.
      /// </summary>
      private void ExecuteAddFolder(object sender, ExecutedRoutedEventArgs e)
      {
         var itemContent = GetContent((ExplorerTreeItemViewModel)e.Parameter);
         var cmd = new AddFolder(itemContent.Container, UniqueModuleName("New folder", itemContent.Container));
         itemContent.ProcessCommand(cmd);
      }
      private void ExecuteAddObjectModule(object sender, ExecutedRoutedEventArgs e)
      {
         var itemContent = GetContent((ExplorerTreeItemViewModel)e.Parameter);
         var cmd = new AddNewObjectModule(itemContent.Container, UniqueModuleName("New object module", itemContent.Container));
         itemContent.ProcessCommand(cmd);
      }
      private void ExecuteAddUnitTestDoc(object sender, ExecutedRoutedEventArgs e)
      {
         var itemContent = GetContent((ExplorerTreeItemViewModel)e.Parameter);
         var cmd = new AddUnitTestDoc(itemContent.Container, UniqueModuleName("New unit tests", itemContent.Container));
         itemContent.ProcessCommand(cmd);
      }
      private void ExecuteAddDocumentModule(object sender, ExecutedRoutedEventArgs e)
      {
         var itemContent = GetContent((ExplorerTreeItemViewModel)e.Parameter);
         var cmd = new AddDocumentModule(itemContent.Container, UniqueModuleName("New module", itemContent.Container));
         itemContent.ProcessCommand(cmd);
      }
      /// <summary>
      /// Tries the base name, then the base name plus 1, 2 and so on until one is unused, querying
      /// UsedNames again on each pass. For example, with "New folder" and "New folder1" taken,
      /// suffix goes 0, 1, 2 and the result is "New folder2".
      /// </summary>
      internal string UniqueModuleName(string nameBase, MemberContainer parent)
      {
         string uniqueName = nameBase;
         int suffix = 0;
         while (DataProvider.Doc.UsedNames(parent).Contains(uniqueName))
         {
            suffix++;
            uniqueName = nameBase + suffix.ToString();
         }
         return uniqueName;
      }
   }
}
