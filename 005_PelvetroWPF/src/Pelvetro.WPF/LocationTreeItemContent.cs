/*
 * Base of every node in the locations tree. It holds the node's children in a ViewModelList, the
 * flags and three TextBlock styles the view binds to, and a parent link through ContentBase.
 * BuildTree fills the children recursively from LibraryTreeNode lists, putting folders first and
 * other nodes after, each sorted by name, and drops leaf nodes that lack the chosen version.
 * SetIncluded and IncludedItems walk the subtree depth-first to expand and gather referenced
 * nodes. GetContextMenu maps tree type and node kind to a shared menu. In-place renaming ends in
 * EndEditing, which asks ProcessEndEditing whether to leave edit mode.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Pelvetro.Engine;

namespace Pelvetro.WPF
{
    public abstract class LocationTreeItemContent : ContentBase
    {
        protected ViewModelList<LocationTreeItemViewModel, LocationTreeItemContent> items;
        /// <summary>
        /// Not assigned in this class; EndEditing dereferences it, so it must be set before an edit
        /// can end.
        /// </summary>
        protected LocationTreeItemViewModel itemView;
        public Style DisplayNameStyle;
        public Style DisplayNameStyle2;
        public Style DisplayNameStyle3;
        /// <summary>
        /// Plain fields rather than properties: a change reaches the view only through an explicit
        /// OnPropertyChanged call, as SetIncluded makes.
        /// </summary>
        public bool IsExpanded;
        public bool IsIncluded;
        public bool IsSelected;
        public LocationTreeType TreeType { get; protected set; }
        public abstract string ImageSource { get; }
        public abstract string DisplayName { get; }
        public abstract string DisplayName2 { get; }
        public abstract string DisplayName3 { get; }
        public abstract string ToolTip { get; }
        public abstract LibraryTreeNodeType NodeType { get; }

        public ObservableCollection<LocationTreeItemViewModel> Items => items.Items;

        public LocationTreeItemContent(ContentBase parent) : base(parent)
        {
            // Each of the three is built separately, so a subclass can change one style's setters
            // without touching the other two.
            DisplayNameStyle = BuildBaseStyle();
            DisplayNameStyle2 = BuildBaseStyle();
            DisplayNameStyle3 = BuildBaseStyle();
            items = new ViewModelList<LocationTreeItemViewModel, LocationTreeItemContent>();
        }

        private static Style BuildBaseStyle()
        {
            Style displayStyle = new Style(typeof(TextBlock));
            displayStyle.Setters.Add(new Setter(TextBlock.FontSizeProperty, 12d));
            displayStyle.Setters.Add(new Setter(TextBlock.FontWeightProperty, FontWeights.Normal));
            return displayStyle;
        }

        /// <summary>
        /// The base does no work of its own; it passes the call up the parent chain until an
        /// override handles it. It stops quietly at a parent that is not a LocationTreeItemContent.
        /// </summary>
        public virtual void Refresh()
        {
            LocationTreeItemContent parentContent = ParentContent as LocationTreeItemContent;
            parentContent?.Refresh();
        }

        protected void BuildTree(List<LibraryTreeNode> childNodes, string version)
        {
            // Cleared first, so a rebuild replaces the children instead of appending to them.
            items.Clear();
            foreach (LibraryTreeNode node in OrderedNodes(childNodes, version))
            {
                // Every child becomes a LibraryTreeNodeContent with the same version and tree
                // type, and its own children are built before the loop moves on, so the whole
                // subtree is filled depth-first.
                LocationTreeItemContent nodeContent = new LibraryTreeNodeContent(this, node, version, TreeType);
                items.Add(nodeContent);
                nodeContent.BuildTree(node.ChildNodes, version);
            }
        }

        private static IEnumerable<LibraryTreeNode> OrderedNodes(List<LibraryTreeNode> childNodes, string version)
        {
            // Two passes: folders by name, then all other kinds by name. Example: children folder
            // "b", library "a", folder "c" come out as b, c, a.
            foreach (LibraryTreeNode node in childNodes.Where(node => node.NodeType == LibraryTreeNodeType.Folder)
                         .OrderBy(node => node.NodeName))
            {
                if (IsNodeIncluded(node, version))
                    yield return node;
            }

            foreach (LibraryTreeNode node in childNodes.Where(node => node.NodeType != LibraryTreeNodeType.Folder)
                         .OrderBy(node => node.NodeName))
            {
                if (IsNodeIncluded(node, version))
                    yield return node;
            }
        }

        /// <summary>
        /// Children are handled before this node, so IncludedItems below already sees their updated
        /// flags. The base only ever expands a node, never collapses it, and leaves IsIncluded
        /// itself unchanged.
        /// </summary>
        internal virtual void SetIncluded(HashSet<LibraryKey> referenceKeys)
        {
            foreach (LocationTreeItemContent itemContent in items)
            {
                itemContent.SetIncluded(referenceKeys);
            }

            if (IncludedItems().Any())
            {
                IsExpanded = true;
                ViewModel.OnPropertyChanged("IsExpanded");
            }
        }

        private static bool IsNodeIncluded(LibraryTreeNode node, string version)
        {
            switch (node.NodeType)
            {
                case LibraryTreeNodeType.Location:
                case LibraryTreeNodeType.Folder:
                    return true;
            }

            // Locations and folders are always kept. Any other node is kept only when the version
            // parses as an integer present in its Versions. Example: "0012" parses to 12 and
            // matches Versions {11, 12}; a null or non-numeric version hides every such node.
            return int.TryParse(version, out int ver) && node.Versions.Contains(ver);
        }

        internal void EndEditing(object sender, RoutedEventArgs e)
        {
            // The cast throws if the handler is wired to anything but an InPlaceEditBox.
            InPlaceEditBox editBox = (InPlaceEditBox)sender;
            if (editBox.IsEdited)
            {
                // When the new name is rejected (the base always rejects), the box stays edited
                // and editing goes on.
                if (ProcessEndEditing(editBox.Text))
                {
                    editBox.IsEdited = false;
                    itemView.IsEditing = false;
                }
            }
            else
            {
                itemView.IsEditing = false;
            }

            // Raised in every case, so the shown name either takes the accepted name or reverts.
            itemView.OnPropertyChanged(nameof(DisplayName));
        }

        protected virtual bool ProcessEndEditing(string newName)
        {
            return false;
        }

        /// <summary>
        /// Yields lazily in preorder: this node when included, then each child's included nodes
        /// depth-first.
        /// </summary>
        internal virtual IEnumerable<LocationTreeItemContent> IncludedItems()
        {
            if (IsIncluded)
                yield return this;
            foreach (LocationTreeItemContent item in items)
            {
                foreach (LocationTreeItemContent includedItem in item.IncludedItems())
                {
                    yield return includedItem;
                }
            }
        }

        // the node's menu (ContextMenus.cs), by the tree it stands in and its kind
        internal ContextMenu GetContextMenu()
        {
            // Both edit-reference trees share the same menus, so they are folded into one flag.
            // Cases are tried in order; a plugin outside those trees, a folder in the
            // online-document tree or a library outside the edit-reference trees and the location
            // list falls through to null, which means no menu.
            bool editReferences = TreeType == LocationTreeType.EditReferences || TreeType == LocationTreeType.EditReferencesLibrary;
            switch (NodeType)
            {
                case LibraryTreeNodeType.Location:
                    if (editReferences)
                        return EditReferencesLocationContextMenu.Menu;
                    // The property pattern fails when this is not a LibraryLocationsItemContent or
                    // its location is not editable; such locations get the reduced online menu.
                    if (TreeType == LocationTreeType.LocationList && this is LibraryLocationsItemContent { Location.Editable: true })
                        return LocationContextMenu.Menu;
                    return OnlineLocationContextMenu.Menu;
                case LibraryTreeNodeType.Folder when TreeType != LocationTreeType.OpenOnlineDoc:
                    return editReferences ? EditReferencesFolderContextMenu.Menu : FolderContextMenu.Menu;
                case LibraryTreeNodeType.Plugin when editReferences:
                case LibraryTreeNodeType.Library when editReferences:
                    // The shared menu's header is set for this node before it is returned.
                    EditReferencesLibraryContextMenu.Update(this);
                    return EditReferencesLibraryContextMenu.Menu;
                case LibraryTreeNodeType.Library when TreeType == LocationTreeType.LocationList:
                    return LibraryContextMenu.Menu;
            }
            return null;
        }

        internal void ExecuteToggleIncluded()
        {
            // Only IncludedImageSource is announced; anything bound to IsIncluded itself is not
            // told of the change.
            IsIncluded = !IsIncluded;
            ViewModel.OnPropertyChanged("IncludedImageSource");
        }
    }
}
