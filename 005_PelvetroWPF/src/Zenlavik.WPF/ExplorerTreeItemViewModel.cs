using Zenlavik.DataController;
using Zenlavik.Engine;
using System.Collections.ObjectModel;
using System.Windows;

namespace Zenlavik.WPF
{
	// View model of an item on the Explorer tree view: shows its ExplorerTreeItemContent,
	// edits its name in place and drags/drops it within the tree
	public class ExplorerTreeItemViewModel : EditableTreeViewItemBase
	{
		private readonly ExplorerTreeItemContent content;

		public override ContentBase Content => content;

		public override string DisplayName => content.DisplayName;

		public override string ImageSource => content.ImageSource;

		public override string ToolTip => content.ToolTip;

		//the module (container) shown by this item
		public MemberContainer Container => content.Container;

		//child items of this item in the tree view
		public ObservableCollection<ExplorerTreeItemViewModel> Items => content.Items;

		//expands/collapses the sub tree of this item
		public bool IsExpanded
		{
			get => content.IsExpanded;
			set
			{
				content.IsExpanded = value;
				OnPropertyChanged(nameof(IsExpanded));
			}
		}

		public ExplorerTreeItemViewModel(ExplorerTreeItemContent content)
		{
			this.content = content;
			// The edit name is copied once, when the view model is created.
			editName = content.EditName;
		}

		//ends the in place editing of the name (raised by the InPlaceEditBox of the item)
		public void EndEditing(object sender, RoutedEventArgs e)
		{
			content.EndEditing(sender, e);
		}

		//a module, folder, reference or library can be dragged when its owner may be changed and it is not being renamed
		public override bool CanDrag(Point point)
		{
			// The item must not be in a rename, its owner must be changeable, and its type must be
			// in the list.
			return !isEditing && content.IsOwnerChangeable() && content.Container.MemberType is MemberType.DocumentModule
				or MemberType.ObjectModule or MemberType.UnitTest or MemberType.Folder or MemberType.Reference or MemberType.Library;
		}

		//the dragged data is the content of the item
		public override IDataObject GetData()
		{
			return new DataObject(PelvetroClipboard.FormatName(PelvetroClipboardFormat.ExplorerTreeItem), content);
		}

		//an explorer item is accepted by an editable parent that is not the item itself or one of its children,
		//where content is saved (AcceptsContent); a reference or a library only among its own siblings (their order)
		public override bool CanAccept(IDataObject data, RelativeInsertPosition relativeInsertPosition, int insertIndex)
		{
			string format = PelvetroClipboard.FormatName(PelvetroClipboardFormat.ExplorerTreeItem);
			// Drags that do not carry an explorer item are rejected.
			if (!data.GetDataPresent(format) || data.GetData(format) is not ExplorerTreeItemContent source)
				return false;
			// Dropping on the centre makes this item the parent. Dropping above or below uses this
			// item's parent.
			ExplorerTreeItemContent parent = relativeInsertPosition == RelativeInsertPosition.TargetItemCenter ? content : content.ParentContent as ExplorerTreeItemContent;
			if (parent == null || parent.Container == null)
				return false;
			// Walks from the target parent up to the root. If the dragged item is on that chain,
			// the drop would move it into its own subtree.
			for (ContentBase item = parent; item != null; item = item.ParentContent)
			{
				if (item == source)
					return false;
			}
			// References and libraries can only be reordered under their current parent. Other
			// items need an editable parent that accepts content.
			return parent.Editable && (source.Container.MemberType is MemberType.Reference or MemberType.Library ? parent == source.ParentContent : parent.AcceptsContent());
		}
	}
}
