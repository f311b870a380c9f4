/*
 * Base class for every node in the results tree. Each node keeps its children in a ViewModelList,
 * pushes Mode and checkbox values down to them, and rolls a three-state checkbox value up to its
 * parents. Two flags are kept apart: Selected is the tree-view highlight behind BoxBackground,
 * while IsSelected is the nullable checkbox value that decides which FindItems GetSelected
 * returns. GetSelected, GetAll and RemoveReplaced recurse through the children, and leaf types
 * such as FindResultsItemExpression override them to report their own FindItem.
 */
using Zenlavik.Engine;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Media;

namespace Zenlavik.WPF
{
    public abstract class FindResultsItemContent : ContentBase
    {
        protected FindReplaceMode mode;
        /// <summary>
        /// Assigning Mode sets it on every descendant and raises the notifications for both
        /// visibility properties at each level.
        /// </summary>
        public virtual FindReplaceMode Mode
        {
            get
            {
                return mode;
            }
            set
            {
                this.mode = value;
                foreach (FindResultsItemContent item in items)
                {
                    item.Mode = mode;
                }
                ViewModel.OnPropertyChanged("ReplaceVisibility");
                ViewModel.OnPropertyChanged("FindVisibility");
            }
        }
        protected ViewModelList<FindResultsItemViewModel, FindResultsItemContent> items;
        public virtual ObservableCollection<FindResultsItemViewModel> Items { get { return items.Items; } }

        /// <summary>
        /// True only when every child is removed, so a node with no children counts as removed.
        /// With three children of which two are replaced, the result is false.
        /// </summary>
        public virtual bool Removed
        {
            get
            {
                bool removeSelf = true;
                foreach (FindResultsItemContent child in items)
                {
                    if (!child.Removed)
                    {
                        removeSelf = false;
                    }
                }
                return removeSelf;
            }
        }

        public abstract string Name { get; }
        public string ImageSource;
        private bool selected;
        public Brush Background { get; } = Brushes.Transparent;
        /// <summary>
        /// Follows Selected; SetSelected raises the change notification.
        /// </summary>
        public Brush BoxBackground { get { if (!Selected) { return Brushes.AliceBlue; } else { return Brushes.Blue; } } }

        public FindResultsItemContent(FindReplaceMode mode, ContentBase parentContent) : base(parentContent)
        {
            this.mode = mode;
            items = new ViewModelList<FindResultsItemViewModel, FindResultsItemContent>();
        }
        public bool Selected { get { return selected; } set { SetSelected(value); } }
        /// <summary>
        /// Uses ViewModel?. because SetSelected can run before a subclass has created its view
        /// model.
        /// </summary>
        internal virtual void SetSelected(bool value)
        {
            selected = value;
            ViewModel?.OnPropertyChanged("BoxBackground");
        }

        /// <summary>
        /// The setter stores the value, tells the parent to recompute, then forces every descendant
        /// to the same value. Setting false on a container with three rows unchecks all three and
        /// leaves the parent document true, false or null depending on its other containers.
        /// </summary>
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
                if (ParentContent is FindResultsItemContent parentItem)
                {
                    parentItem.UpdateIsThreeState();
                }
                foreach (FindResultsItemContent item in items)
                {
                    item.UpdateIsSelected(isSelected);
                }
            }
        }


        /// <summary>
        /// Every node starts checked, so a new search has all results checked.
        /// </summary>
        private bool? isSelected = true;
        /// <summary>
        /// The result is true if all children are true, false if all are false, and null if they
        /// are mixed or any child is null. With no children the loop never runs, so the result is
        /// null. Children true and false give null. The field is written directly, so nothing is
        /// pushed back down, and the recompute then climbs to the parent.
        /// </summary>
        private void UpdateIsThreeState()
        {
            bool? cmpState = null;

            foreach (FindResultsItemContent item in items)
            {
                if (item.isSelected == true)
                {
                    if (cmpState == null)
                    {
                        cmpState = true;
                    }
                    else if (cmpState != item.isSelected)
                    {
                        cmpState = null;
                        break;
                    }
                }
                else if (item.isSelected == false)
                {
                    if (cmpState == null)
                    {
                        cmpState = false;
                    }
                    else if (cmpState != item.isSelected)
                    {
                        cmpState = null;
                        break;
                    }
                }
                else
                {
                    cmpState = null;
                    break;
                }
            }
            isSelected = cmpState;
            ViewModel.OnPropertyChanged("IsSelected");
            if (ParentContent is FindResultsItemContent parentItem)
            {
                parentItem.UpdateIsThreeState();
            }
        }
        /// <summary>
        /// Writes the field without telling the parent, so pushing a value down does not make every
        /// child trigger a recompute above it.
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
        public void Add(FindResultsItemContent child)
        {
            items.Add(child);
        }

        /// <summary>
        /// Yields the children's selections depth-first in tree order; the base node has no
        /// FindItem of its own.
        /// </summary>
        internal virtual IEnumerable<FindItem> GetSelected()
        {
            foreach (FindResultsItemContent child in items)
            {
                foreach (FindItem nxt in child.GetSelected())
                {
                    yield return nxt;
                }
            }
        }

        internal virtual IEnumerable<FindItem> GetAll()
        {
            foreach (FindResultsItemContent child in items)
            {
                foreach (FindItem nxt in child.GetAll())
                {
                    yield return nxt;
                }
            }
        }

        /// <summary>
        /// Children are pruned depth-first and removed after the loop. If any were removed, the
        /// checkbox is recomputed from the children that remain.
        /// </summary>
        internal virtual void RemoveReplaced()
        {
            List<FindResultsItemContent> removeItems = new List<FindResultsItemContent>();
            foreach (FindResultsItemContent child in items)
            {
                child.RemoveReplaced();
                if (child.Removed)
                {
                    removeItems.Add(child);
                }
            }
            foreach (FindResultsItemContent nxt in removeItems)
            {
                items.Remove(nxt);
            }
            if (removeItems.Count > 0)
            {
                UpdateIsThreeState();
                ViewModel.OnPropertyChanged("IsSelected");
            }
            ViewModel.OnPropertyChanged("Items");
        }
        public override void UpdateRendering()
        {
            foreach (FindResultsItemContent child in items)
            {
                child.UpdateRendering();
            }
        }
    }
}
