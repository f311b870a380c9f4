using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Zenlavik.WPF
{
	//This source item is used when a itemcontrol (represents parent element object inside a window)
	//needs to be dragged (i.e. there is a selected module present) 
	//It collects the point where the button is pressed and the dragged item is located.
	public abstract class ItemsControlDragSource : DragSourceBase
	{
		//gets the position for the Module where the mouse pointer is inside the module boundaries
		public Point PositionInDraggedItem { get; protected set; }

		//current Source Collection of the Itemcontrol
		public IEnumerable SourceCollection { get; protected set; }

		//the source Item for a drag & drop. Needs to be casted first to get the correct module type before being accessed.
		public object SourceItem { get; protected set; }

		//A list of Items that are selected by the mouse and is then added to SourceItem for drag & drop.
		public IEnumerable SourceItems { get; protected set; }

		//the source Item is casted as UIElement to access adjacent properties that can't be accessed if still
		//Item is an object.
		public UIElement VisualSourceItem { get; protected set; }

		//shutdown source item.
		public override void Shutdown()
		{
			SourceCollection = null;
			SourceItem = null;
			SourceItems = null;
		}

		//this function initializes the gathering of the collection of selected source items (depending on the mouse Position 
		// I.e. if source item is still part of the selected Item)
		public override void InitializeDrag(object sender, MouseButtonEventArgs e)
		{
			// Set first because CanDrag at the end of this method is given this click.
			DragStartInfo = new ClickInfo(e, VisualSource, ClickDirection.Down);

			//converts the sender object to an item control
			if (sender is ItemsControl itemsControl)
			{
				//casts the source of the drag operation (i.e where the mouse event is triggered) 
				// to a UIelement
				UIElement item = e.OriginalSource as UIElement;

				//otherwise takes the parent of a framework content element as UI element.
				if (item == null && e.OriginalSource is FrameworkContentElement fe)
					item = fe.Parent as UIElement;

				// When the original source is not inside an item container, for example a click
				// between items, the container is looked up by position along the panel's
				// direction instead.
				UIElement clickedItem = null;
				if (item != null)
					clickedItem = itemsControl.GetItemContainer(item);
				if (clickedItem == null)
					clickedItem = itemsControl.GetItemContainerAt
						(e.GetPosition(itemsControl), itemsControl.GetItemsPanelOrientation());

				if (clickedItem != null)
				{
					//set/update positon of the click inside a item container 
					PositionInDraggedItem = e.GetPosition(clickedItem);
					// For nested controls such as tree nodes, the container's owner can differ
					// from the sender, so the collection and the item come from that owner.
					ItemsControl parentitemsControl = ItemsControl.ItemsControlFromItemContainer(clickedItem);

					//make sure source collectionis not null and update item properties. 
					if (parentitemsControl != null)
					{
						// Items is the fallback when no ItemsSource is bound and items were added
						// directly.
						SourceCollection = parentitemsControl.ItemsSource ?? parentitemsControl.Items;
						SourceItem = parentitemsControl.ItemContainerGenerator.ItemFromContainer(clickedItem);
					}
					// With two or more selected items all of them are dragged, even if the clicked
					// item is not among them.
					SourceItems = itemsControl.GetSelectedItems();

					//if at most one item is selected, only the clicked item is dragged
					if (SourceItems.Cast<object>().Count() <= 1)
						SourceItems = Enumerable.Repeat(SourceItem, 1);
					VisualSourceItem = clickedItem;
				}
				else
					SourceCollection = itemsControl.ItemsSource ?? itemsControl.Items;
			}
			else if (sender is UIElement element)
				PositionInDraggedItem = e.GetPosition(element);
			// After this point SourceItems is never null, though it can be empty.
			if (SourceItems == null)
				SourceItems = Enumerable.Empty<object>();
			// clickSuppress is only worked out when a drag type other than None was granted.
			dragInitialized = CanDrag(DragStartInfo);
			if (dragInitialized != DragType.None)
				clickSuppress = GetClickSuppress(sender, e);
			else
				Clear();
		}
		protected ItemsControlDragSource()
		{
		}
	}
}
