/*
 * Keeps the object browser's check-box tree and turns its state into a query selector. Update asks
 * the data provider, through ObjectBrowserTreeCommand, for the top-level group nodes and replaces
 * the current ones. BuildSelector lets each group add either itself as a whole or its checked
 * selections. Checking a node pushes the same state down its subtree and recomputes each ancestor
 * from its children, so an ancestor reads true, false, or null when its children are mixed. The
 * item view models pass IsChecked straight to the content, so a click in the view runs the same
 * propagation.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Pelvetro.DataController;
using Pelvetro.Engine;

namespace Pelvetro.WPF
{
    /// <summary>
    /// The selection tree of the object browser: one group each for the document and libraries, the types,
    /// the namespaces and the additional selections; the checked items choose which objects a query returns.
    /// </summary>
    public class ObjectBrowserTreeContent : ContentBase
    {
        /// <summary>
        /// Holds only the top-level group nodes. Their selections hang below them as children.
        /// </summary>
        private readonly ViewModelList<ObjectBrowserTreeItemViewModel, ObjectBrowserTreeItemContent> items;

        public ObservableCollection<ObjectBrowserTreeItemViewModel> Items => items.Items;

        public int Count => items.Count;

        public ObjectBrowserTreeContent(ContentBase parentContent) : base(parentContent)
        {
            items = new ViewModelList<ObjectBrowserTreeItemViewModel, ObjectBrowserTreeItemContent>();
        }

        /// <summary>
        /// Rebuilds the tree from the document, its libraries and its objects; everything is selected.
        /// </summary>
        public void Update()
        {
            ObjectBrowserTreeCommand command = new ObjectBrowserTreeCommand(this);
            ProcessCommand(command);
            // On a failed command the existing nodes and their check states are kept.
            if (command.Status == ActionCommandStatus.Success)
            {
                items.Shutdown();
                foreach (ObjectBrowserTreeItemContent node in command.TreeNodes)
                    items.Add(node);
            }
        }

        /// <summary>
        /// Builds the selector of a query for the given object name (empty for all names) from the checked items.
        /// </summary>
        public OBSelector BuildSelector(string searchName)
        {
            // A null name is treated like an empty one, which covers all names.
            OBSelector selector = new OBSelector(searchName ?? string.Empty);
            foreach (ObjectBrowserTreeItemContent group in items)
                group.AddToSelector(selector);
            return selector;
        }

        public override void Shutdown()
        {
            items.Shutdown();
            base.Shutdown();
        }
    }

    /// <summary>
    /// A node of the object browser selection tree: a group, or a selection (library, type, namespace, kind of object).
    /// </summary>
    public class ObjectBrowserTreeItemContent : ContentBase
    {
        private readonly ViewModelList<ObjectBrowserTreeItemViewModel, ObjectBrowserTreeItemContent> items;
        /// <summary>
        /// New nodes start checked, so a freshly built tree selects everything. Null means the
        /// children are mixed.
        /// </summary>
        private bool? isChecked = true;

        public string Name { get; }
        public string ImageSource { get; }
        public OBSelectorItem Selector { get; }
        public ObservableCollection<ObjectBrowserTreeItemViewModel> Items => items.Items;

        public bool? IsChecked
        {
            get => isChecked;
            // A value set from the view propagates both down to the children and up to the parent.
            set => SetIsChecked(value, true, true);
        }

        public ObjectBrowserTreeItemContent(ContentBase parentContent, string name, ImageType imageType, OBSelectorItem selector) : base(parentContent)
        {
            Name = name;
            ImageSource = UICommon.GetImageString(imageType);
            Selector = selector;
            items = new ViewModelList<ObjectBrowserTreeItemViewModel, ObjectBrowserTreeItemContent>();
            ViewModel = new ObjectBrowserTreeItemViewModel(this);
        }

        public void Add(ObjectBrowserTreeItemContent child)
        {
            items.Add(child);
        }

        private void SetIsChecked(bool? value, bool updateChildren, bool updateParent)
        {
            // Returning on an unchanged value ends the recursion. For example, a parent recomputed
            // to the state it already has does not notify or walk further up.
            if (value == isChecked)
                return;

            isChecked = value;
            // A null (mixed) state is never pushed down, so children keep their own states.
            // Children are set without updating their parent, so the caller recomputes the parent
            // once instead of once per child.
            if (updateChildren && value.HasValue)
            {
                foreach (ObjectBrowserTreeItemContent child in items)
                    child.SetIsChecked(value, true, false);
            }

            if (updateParent && ParentContent is ObjectBrowserTreeItemContent parent)
                parent.UpdateCheckState();

            ViewModel?.OnPropertyChanged(nameof(IsChecked));
        }

        private void UpdateCheckState()
        {
            // The first child's state is kept unless a later child differs. For example, true,
            // true gives true, and true, false gives null. With no children the state is null.
            bool? state = null;
            bool first = true;
            foreach (ObjectBrowserTreeItemContent child in items)
            {
                if (first)
                {
                    state = child.IsChecked;
                    first = false;
                }
                else if (state != child.IsChecked)
                {
                    state = null;
                    break;
                }
            }
            // This only propagates upward and leaves the children untouched.
            SetIsChecked(state, false, true);
        }

        /// <summary>
        /// Checks only this item of its group (double click on an item).
        /// </summary>
        internal void SelectOnly()
        {
            // Climbs from this node to the top-level group that holds it.
            ObjectBrowserTreeItemContent group = this;
            while (group.ParentContent is ObjectBrowserTreeItemContent parent)
                group = parent;
            // The whole group is unchecked first, without touching anything above it. Checking
            // this item then checks its subtree and recomputes its ancestors. For example, in a
            // group of three namespaces, double-clicking the second leaves the group null with
            // only that namespace checked. If this item is the group itself, the whole group ends
            // up checked.
            group.SetIsChecked(false, true, false);
            SetIsChecked(true, true, true);
        }

        /// <summary>
        /// Adds this group to the selector: the whole group when all of it is checked, else its checked items.
        /// </summary>
        internal void AddToSelector(OBSelector selector)
        {
            // A fully checked group of a known type adds a single AllSelected entry instead of
            // each of its items.
            if (IsChecked == true && GroupType() is OBSelectorType groupType)
            {
                selector.AllSelected(groupType);
                return;
            }

            // Otherwise every checked node at any depth that has a selector is added. A group with
            // nothing checked adds nothing.
            foreach (ObjectBrowserTreeItemContent item in GetCheckedItems())
                selector.Add(item.Selector);
        }

        private IEnumerable<ObjectBrowserTreeItemContent> GetCheckedItems()
        {
            foreach (ObjectBrowserTreeItemContent child in items)
            {
                // A checked child is yielded and the recursion still continues into it, so its
                // checked descendants are yielded as well. Nodes without a selector are only
                // descended into.
                if (child.IsChecked == true && child.Selector != null)
                    yield return child;
                foreach (ObjectBrowserTreeItemContent item in child.GetCheckedItems())
                    yield return item;
            }
        }

        private OBSelectorType? GroupType()
        {
            // A node is matched by its Name against OBSelector.GroupName for each selector type
            // except ObjectName. If no name matches, its selector's WhichSelector is used. A null
            // result makes AddToSelector fall back to listing checked items.
            foreach (OBSelectorType groupType in Enum.GetValues<OBSelectorType>().Where(t => t != OBSelectorType.ObjectName))
            {
                if (OBSelector.GroupName(groupType) == Name)
                    return groupType;
            }
            return Selector?.WhichSelector;
        }

        public override void Shutdown()
        {
            items.Shutdown();
            base.Shutdown();
        }
    }

    public class ObjectBrowserTreeItemViewModel : ViewModelBase
    {
        private readonly ObjectBrowserTreeItemContent content;

        public override ContentBase Content => content;

        public string Name => content.Name;
        public string ImageSource => content.ImageSource;
        public ObservableCollection<ObjectBrowserTreeItemViewModel> Items => content.Items;

        public bool? IsChecked
        {
            get => content.IsChecked;
            set => content.IsChecked = value;
        }

        public ObjectBrowserTreeItemViewModel(ObjectBrowserTreeItemContent content)
        {
            this.content = content;
        }
    }
}
