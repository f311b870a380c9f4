using Zenlavik.DataController;
using Zenlavik.Engine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Zenlavik.WPF
{
	//Below class is called from ModuleSet Explorer's Viewmodel Content
	public class ExplorerTreeDropHandler : DropHandlerBase
	{
		private ContentBase content;

		public ExplorerTreeDropHandler(ContentBase content)
		{
			this.content = content;
		}

		public override void Shutdown()
		{
			content = null;
			base.Shutdown();
		}

		protected override IDropProcessor GenerateDropProcessor(object sender, DragEventArgs e)
		{
			IDropProcessor result;
			// Only data in the explorer-item clipboard format gets a real processor. Anything else
			// is dropped with no effect.
			if (!e.Data.GetDataPresent(PelvetroClipboard.FormatName(PelvetroClipboardFormat.ExplorerTreeItem)))
				result = new DoNothingDropProcessor();
			else
				result = new ExplorerDropProcessor((UIElement)sender, e, content);
			return result;
		}

		public override void Drop(object sender, DragEventArgs e)
		{
			base.Drop(sender, e);
		}

		/// <summary>
		/// Uses content, so this is only usable before Shutdown clears it.
		/// </summary>
		public override void SetError(Exception ex)
		{
			content.SetError(ex);
		}
	}


	public class ExplorerDropProcessor : TreeViewDropProcessor
	{
		private readonly ContentBase content;

		public ExplorerDropProcessor(UIElement element, DragEventArgs e, ContentBase content)
			: base(element, e)
		{
			this.content = content;
		}

		//Defines drop actions of items in a ModuleSet Explorer
		// Moves an element within the Explorer Tree
		public override void Drop(object sender, DragEventArgs e)
		{
			if (e.Data.GetDataPresent(PelvetroClipboard.FormatName(PelvetroClipboardFormat.ExplorerTreeItem)))
			{
				//returns the drop target module. The module where the hovering mouse is over with the mouse pointer
				var dropTarget = (ExplorerTreeItemViewModel)locator.DropTarget;
				//returns the selected item/source item. (Module in the ModueSet explorer, e.g. Math Equations)
				var sourceItem = (ExplorerTreeItemContent)e.Data.GetData(PelvetroClipboard.FormatName(PelvetroClipboardFormat.ExplorerTreeItem));
				//Creates a content representing the Module over which the mouse is Hovering
				var parentContent = (ExplorerTreeItemContent)dropTarget.Content;
				// Creates a content representing the selected (source) item
				var oldParent = (ExplorerTreeItemContent)sourceItem.ParentContent;

				//update insertion index of module based on drop position in ModuleSet explorer
				var insertIndex = locator.InsertIndex;

				// Before or after a target, the item becomes the target's sibling at the locator's
				// index. On the target's centre, it becomes a child: index 1 under a Definition or
				// Root, 2 under a Module, otherwise appended at the end.
				switch (locator.InsertPosition)
				{
					//When dropped in between two mathematical objects in the Module Set Explorer
					case RelativeInsertPosition.BeforeTargetItem:
						{
							parentContent = (ExplorerTreeItemContent)parentContent.ParentContent;
							break;
						}

					//when dropped in between two mathematical objects in the Module Set Explorer
					case RelativeInsertPosition.AfterTargetItem:
						{
							parentContent = (ExplorerTreeItemContent)parentContent.ParentContent;
							break;
						}
					case RelativeInsertPosition.TargetItemCenter:
						if (parentContent.Container.MemberType == MemberType.Definition)
							insertIndex = 1;
						else if (parentContent.Container.MemberType == MemberType.Module)
							insertIndex = 2;
						else if (parentContent.Container.MemberType == MemberType.Root)
							insertIndex = 1;
						else
							insertIndex = parentContent.Items.Count;
						break;
				}
				var doMove = true;

				// Datacontroller processes the module command for the selected items and source elements in the module
				// set explorer.
				var textContent = content as DocumentExplorerContent;
				// Moving into another parent can clash with a sibling's name. Declining the rename
				// cancels the whole move.
				if (parentContent != oldParent) // don't rename when dropping into the same parent
				{
					string newName = textContent.UniqueModuleName(sourceItem.Container.Member.Name, parentContent.Container);
					if (newName != sourceItem.Container.Member.Name)
					{
						if (MessageBox.Show($"There is already a module named \"{sourceItem.Container.Member.Name}\". Names of child modules need to be unique.  Rename \"{sourceItem.Container.Member.Name}\" to \"{newName}\"?", "Rename module", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
						{
							ActionCommandRenameMember command = new ActionCommandRenameMember(sourceItem.Container, newName, null, false);
							sourceItem.ProcessCommand(command);
							(sourceItem.ViewModel as ExplorerTreeItemViewModel).EditName = newName;
						}
						else
							doMove = false;
					}
				}
				if (doMove)
				{
					// Within the same parent, removing the item first shifts later positions down
					// by one. For example, an item at order 2 dropped at index 5 ends up at 4.
					if (oldParent == parentContent && insertIndex > sourceItem.Link.DisplayOrderId)
						insertIndex--;

					var makeChangeCommand = new ActionCommandChangeParent(sourceItem.Link, parentContent.Container, insertIndex);

					content.ProcessCommand(makeChangeCommand);
					// The tree is changed only after the command succeeds, so the view stays in
					// step with the model. Removal comes before insertion so that the adjusted
					// index applies.
					if (makeChangeCommand.Status == ActionCommandStatus.Success)
					{
						oldParent.Remove(sourceItem);
						parentContent.Insert(insertIndex, sourceItem);
						sourceItem.ParentContent = parentContent;
						// IsExpanded is set on the content, so the view model is notified
						// explicitly.
						if (!parentContent.IsExpanded)
						{
							parentContent.IsExpanded = true;
							parentContent.ViewModel.OnPropertyChanged("IsExpanded");
						}
						// Libraries and references need both the controller's ordering and the
						// explorer's item ordering refreshed.
						if (makeChangeCommand.Container.MemberType is MemberType.Library or MemberType.Reference)
						{
							// Make sure that the library ordering is updated.
							// Equation list ordering updating is done in ChangeParent.
							makeChangeCommand.Controller.UpdateLibraryOrdering();
							((DocumentExplorerContent)content).UpdateLibraryItemOrdering();

						}
					}
				}
			}
			// The base drop runs in every case, including foreign data and a cancelled move.
			base.Drop(sender, e);
		}
	}
}
