/*
 * Base node of the results tree, with two separate selection states: Selected is the tree
 * highlight and drives BoxBackground, while IsSelected is a checkbox that can be true, false or
 * null. Setting IsSelected pushes the value down to every descendant and makes the parent
 * recompute its own state from its children, which repeats up the tree. GetSelected, GetAll and
 * RemoveReplaced recurse down to the expression leaves, which override them.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Media;

namespace Pelvetro.WPF
{
	public abstract class FindResultsItemContent : ContentBase
	{
		protected FindReplaceMode mode;
		public virtual FindReplaceMode Mode
		{
			get
			{
				return mode;
			}
			set
			{
				mode = value;
				// Mode goes down to every child before the view model is told to re-evaluate the
				// find and replace visibility.
				foreach (FindResultsItemContent item in items)
				{
					item.Mode = mode;
				}
				ViewModel.OnPropertyChanged("ReplaceVisibility");
				ViewModel.OnPropertyChanged("FindVisibility");
			}
		}

		protected ViewModelList<FindResultsItemViewModel, FindResultsItemContent> items;
		public virtual ObservableCollection<FindResultsItemViewModel> Items
		{
			get
			{
				return items.Items;
			}
		}
		
		public string ImageSource;
		public Brush Background { get; } = Brushes.Transparent;

		public Brush BoxBackground
		{
			get
			{
				if (Selected)
				{
					return Brushes.Blue;
				}
				else
				{
					return Brushes.AliceBlue;
				}
			}
		}

		public abstract string Name { get; }
		public virtual bool Removed
		{
			get
			{
				// True only when no child is left unremoved; with no children it stays true, so a
				// node emptied by RemoveReplaced counts as removed.
				bool children = true;
				foreach (FindResultsItemContent item in items)
				{
					if (!item.Removed)
					{
						children = false;
					}					
				}

				return children;
			}
		}

		private bool selected;
		public bool Selected
		{
			get
			{
				return selected;
			}
			set
			{
				SetSelected(value);
			}
		}

		/// <summary>
		/// Starts checked, so every match is selected for replacement by default.
		/// </summary>
		private bool? isSelected = true;
		public bool? IsSelected
		{
			get
			{
				return isSelected;
			}
			set
			{
				isSelected = value;
				ViewModel.OnPropertyChanged("IsSelected");

				// The parent recomputes from its children, and this node's new value is already
				// stored. Children are updated through UpdateIsSelected, which does not call back
				// up the tree.
				if (ParentContent is FindResultsItemContent parItem)
				{
					parItem.UpdateIsThreeState();
				}

				foreach (FindResultsItemContent item in items)
				{
					item.UpdateIsSelected(isSelected);
				}
			}
		}

		/// <summary>
		/// Children all true give true, all false give false; a mix or any null child gives null.
		/// For example, children true and false give null. No children gives null. The result then
		/// climbs to the parent.
		/// </summary>
		private void UpdateIsThreeState()
		{
			bool? newIsSelected = null;
			
			foreach (FindResultsItemContent item in items)
			{
				if (item.isSelected == true)
				{
					if (newIsSelected == null)
					{
						newIsSelected = true;
					}
					else if(newIsSelected != item.isSelected)
					{
						newIsSelected = null;
						break;
					}
				}
				else if (item.isSelected == false)
				{
					if (newIsSelected == null)
					{
						newIsSelected = false;
					}
					else if (newIsSelected != item.isSelected)
					{
						newIsSelected = null;
						break;
					}
				}
				else
				{
					newIsSelected = null;
					break;
				}
			}
			isSelected = newIsSelected;
			ViewModel.OnPropertyChanged("IsSelected");

			if (ParentContent is FindResultsItemContent parItem)
			{
				parItem.UpdateIsThreeState();
			}
		}

		/// <summary>
		/// Writes the field directly without recomputing the parent, because the value comes from
		/// that parent.
		/// </summary>
		private void UpdateIsSelected(bool? isSelected)
		{
			this.isSelected = isSelected;
			ViewModel.OnPropertyChanged("IsSelected");
			foreach (FindResultsItemContent item in items)
			{
				item.UpdateIsSelected(isSelected);
			}
		}

		public FindResultsItemContent(FindReplaceMode mode, ContentBase parentContent) : base(parentContent)
		{
			this.mode = mode;
			items = new ViewModelList<FindResultsItemViewModel, FindResultsItemContent>();
		}

		internal virtual void SetSelected(bool value)
		{
			selected = value;
			ViewModel?.OnPropertyChanged("BoxBackground");			
		}

		public void Add (FindResultsItemContent child)
		{
			items.Add(child);
		}

		internal virtual IEnumerable<FindItem> GetSelected()
		{
			foreach (FindResultsItemContent item in items)
			{
				foreach (FindItem result in item.GetSelected())
				{
					yield return result;
				}
			}
		}

		internal virtual IEnumerable<FindItem> GetAll()
		{
			foreach (FindResultsItemContent item in items)
			{
				foreach (FindItem result in item.GetAll())
				{
					yield return result;
				}
			}
		}

		internal virtual void RemoveReplaced()
		{
			// Children are recursed first so their Removed flags are current, then removed in a
			// second pass; the parent's state is recomputed only if something was removed.
			List<FindResultsItemContent> toRemove = new List<FindResultsItemContent>();
			foreach (FindResultsItemContent item in items)
			{
				item.RemoveReplaced();
				if (item.Removed)
				{
					toRemove.Add(item);
				}
			}

			foreach (FindResultsItemContent item in toRemove)
			{
				items.Remove(item);
			}

			if (toRemove.Count > 0)
			{
				UpdateIsThreeState();
				ViewModel.OnPropertyChanged("IsSelected");
			}

			ViewModel.OnPropertyChanged("Items");
		}

		public override void UpdateRendering()
		{
			foreach (FindResultsItemContent doc in items)
			{
				doc.UpdateRendering();
			}
		}
	}
}
