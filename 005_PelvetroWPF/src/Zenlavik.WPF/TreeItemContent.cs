using System.Collections.ObjectModel;
using System.Linq;

namespace Zenlavik.WPF
{
	// This is a class containing information about tree items in ModuleSet Explorer within a ModuleSet.
	public abstract class TreeItemContent : ContentBase
	{
		//list of explorer tree view items
		protected ViewModelList<ExplorerTreeItemViewModel, ExplorerTreeItemContent> items;

		public ObservableCollection<ExplorerTreeItemViewModel> Items => items.Items;

		public TreeItemContent(ContentBase parentContent)
			: base(parentContent)
		{
			items = new ViewModelList<ExplorerTreeItemViewModel, ExplorerTreeItemContent>();
		}

		//reset properties of items
		public override void Shutdown()
		{
			items.Shutdown();
			base.Shutdown();
		}

		//removes an item (representing a mathematical entity e.g. module, set of equations, Assignment sets, etc.)
		//from the explorer tree view and updates display order
		public bool Remove(ExplorerTreeItemContent child)
		{
			// Renumbering runs even when the child was not found, so DisplayOrderId always ends up
			// as 0..Count-1 in list order.
			bool result = items.Remove(child);
			int displayOrder = 0;
			foreach (ExplorerTreeItemContent item in items)
			{
				item.Link.DisplayOrderId = displayOrder++;
			}
			return result;
		}

		//Adds an item (representing a mathematical entity e.g. module, set of equations, Assignment sets, etc.) 
		//to the explorer tree view
		public void Add(ExplorerTreeItemContent child)
		{
			// Count is read before adding, so the new item takes the next free position: with
			// three items it gets 3. This assumes the existing ids are already 0..Count-1.
			child.Link.DisplayOrderId = items.Count;
			items.Add(child);
		}

		//inserts an item at the given index and updates display order
		internal void Insert(int index, ExplorerTreeItemContent movedContent)
		{
			// Every item is renumbered, because inserting shifts all later positions by one.
			items.Insert(index, movedContent);
			int item = 0;
			foreach (ExplorerTreeItemContent i in items)
			{
				i.Link.DisplayOrderId = item++;
			}
		}
	}
}
