/*
 * Models the rendering editor's item tree for one edited object and keeps the selected and
 * right-clicked nodes in step with the graphic editor. The constructor places a single expanded
 * root node for the object in the item list and selects it. Selection changes coming from the tree
 * are passed to the parent RenderingEditorContent together with an editing mode. Calls from the
 * editor side locate nodes by display object and then select, add, update or remove them.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Zenlavik.WPF
{
    public class RenderingEditorTreeContent : ContentBase
    {
        readonly REObjectItemContent rootContent;
        protected ViewModelList<RETreeItemViewModel, RETreeItemContent> items;

        public RETreeItemContent Selected { get; private set; }
        public RETreeItemContent RightClicked { get; private set; }

        public MathObj EditedObject { get; }

        public System.Collections.ObjectModel.ObservableCollection<RETreeItemViewModel> Items => items.Items;

        public RenderingEditorTreeContent(MathObj mathObject, ContentBase parentContent) : base(parentContent)
        {
            this.EditedObject = mathObject;
            items = new ViewModelList<RETreeItemViewModel, RETreeItemContent>();
            rootContent = new REObjectItemContent(mathObject, this);
            Selected = rootContent;
            rootContent.IsExpanded = true;
            items.Add(rootContent);
            ViewModel = new RenderingEditorTreeViewModel(this);
        }

        internal IEnumerable<RETreeItemContent> Nodes()
        {
            foreach (RETreeItemContent nodeContent in items)
            {
                foreach (RETreeItemContent itemContent in nodeContent.Nodes())
                {
                    yield return itemContent;
                }
            }
        }

        internal void Update(MathDispObj displayObject)
        {
            // Single throws unless exactly one node in the tree holds this display object.
            RETreeItemContent item = Nodes().Single(node => node.DisplayObject == displayObject);
            item.Update();
            // Raised after Update so that views bound to VisualObject read it again.
            item.ViewModel.OnPropertyChanged("VisualObject");
        }

        internal void SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            RETreeItemViewModel viewModel = e.NewValue as RETreeItemViewModel;
            if (viewModel == null)
                return;
            Selected = viewModel.Content as RETreeItemContent;

            RenderingEditorContent parentContent = ParentContent as RenderingEditorContent;

            // A scales-to node selects the display item two levels up (scales-to under text under
            // display item) and switches to scales mode. A text node selects its parent item in
            // text mode: display text for scaling nodes, symbol text otherwise. Any other node
            // selects its own display object. These branches assume the parent content is a
            // RenderingEditorContent.
            if (Selected is REScalesToContent scalingContent)
            {
                viewModel = ((scalingContent.ParentContent as REDisplayTextContent).ParentContent as REDisplayItemContent).ViewModel as RETreeItemViewModel;
                parentContent.SelectedItemChanged(viewModel.DisplayObject);
                parentContent.Mode = EditGraphicMode.eg_Scales;
            }
            else if (Selected is REDisplayTextContent textContent)
            {
                viewModel = ((Selected.ParentContent as RETreeItemContent).ViewModel as RETreeItemViewModel);
                parentContent.SelectedItemChanged(viewModel.DisplayObject);
                parentContent.Mode = textContent.NodeType == RESpecialNodeType.Scaling ? EditGraphicMode.eg_DispText : EditGraphicMode.eg_SymText;
            }
            else
                parentContent.SelectedItemChanged(viewModel.DisplayObject);
        }

        internal void Add(MathDispObj newDisplayObject)
        {
            RETreeItemContent parent = Selected;
            // Climbs from the selection to the nearest node whose display object is an object or a
            // group, so adding while a non-container item is selected puts the new item under that
            // container; if no such ancestor exists, the parent becomes null and the call throws.
            while (!(parent.DisplayObject is MathObj) && !(parent.DisplayObject is MathGroupObj))
                parent = parent.ParentContent as RETreeItemContent;
            parent.Add(new REDisplayItemContent(newDisplayObject, parent));
        }

        internal void DeleteSelected()
        {
            // Top-level nodes have no tree-item parent, so they are removed from this content's
            // own list.
            RETreeItemContent parent = Selected.ParentContent as RETreeItemContent;
            if (parent != null)
                parent.Items.Remove(Selected.ViewModel as RETreeItemViewModel);
            else
                Items.Remove(Selected.ViewModel as RETreeItemViewModel);
        }

        internal override void ProcessPreviewMouseClick(ContentClickInfo info)
        {
            RETreeItemViewModel viewModel = (info.OriginalSource as FrameworkElement).DataContext as RETreeItemViewModel;
            // Clicks on elements whose data context is not a tree item view model are ignored.
            if (viewModel != null)
            {
                RightClicked = viewModel.Content as RETreeItemContent;
                // The clicked node becomes the selection, the owning editor sets up its context
                // menus for that node's display object, and scale or text nodes refresh their
                // data.
                SetSelected(RightClicked);
                RenderingEditorContent editorContent = GetRenderingEditorContent(viewModel.Content);
                editorContent?.SetupContextMenus(RightClicked.DisplayObject as MathDispObj);
                if (RightClicked is REScalesToContent scalesToContent)
                    scalesToContent.UpdateData();
                else if(RightClicked is REDisplayTextContent textContent)
                    textContent.UpdateData();
            }
        }

        /// <summary>
        /// Walks up the ParentContent links, starting at the given content's parent, and returns
        /// the first RenderingEditorContent found, or null when the chain ends.
        /// </summary>
        private RenderingEditorContent GetRenderingEditorContent(ContentBase content)
        {
            if (content.ParentContent == null)
                return null;
            if (content.ParentContent is RenderingEditorContent parent)
                return parent;
            return this.GetRenderingEditorContent(content.ParentContent);
        }

        internal void SetSelected(MathDispObj displayObject)
        {
            // A null display object selects the root; any other value is looked up from the root
            // down.
            if (displayObject != null)
            {

                RETreeItemContent targetItem = rootContent.FindDisplayObject(displayObject);
                SetSelected(targetItem);
            }
            else
                SetSelected(rootContent);
        }

        internal void SetSelected(RETreeItemContent item)
        {
            // Each flag change is followed by an explicit notification so the tree view updates,
            // and every ancestor is expanded so the selected node is visible.
            item.IsSelected = true;
            item.ViewModel.OnPropertyChanged("IsSelected");
            RETreeItemContent parent = item.ParentContent as RETreeItemContent;
            while (parent != null)
            {
                parent.IsExpanded = true;
                parent.ViewModel.OnPropertyChanged("IsExpanded");
                parent = parent.ParentContent as RETreeItemContent;
            }
            Selected = item;
        }

        internal void UpdateCenterLines()
        {
            rootContent.UpdateCenterLines();
        }

        internal REDisplayTextContent GetScalingNode(VisualDisplay.SymObj symObj)
        {
            RETreeItemContent item = rootContent.FindDisplayObject(symObj);
            if (item != null)
            {
                // Only the direct children of the symbol's node are checked; each child is cast
                // straight to REDisplayTextContent, so a child of any other type throws.
                foreach (RETreeItemViewModel item1 in item.Items)
                {
                    REDisplayTextContent textItem = (REDisplayTextContent)item1.Content;
                    if (textItem.NodeType == RESpecialNodeType.Scaling)
                        return textItem;
                }
            }
            return null;
        }

        internal bool HasScalingNode(VisualDisplay.SymObj symObj)
        {
            return this.GetScalingNode(symObj) != null;
        }

        internal void AddScaling(VisualDisplay.SymObj symObj)
        {
            RETreeItemContent item = rootContent.FindDisplayObject(symObj);
            // The new scaling node goes under the symbol's node, becomes the selection, and its
            // parent is expanded.
            REDisplayTextContent newContent = new REDisplayTextContent(RESpecialNodeType.Scaling, null, item);
            item.Add(newContent);
            SetSelected(newContent);
            RETreeItemContent itemParent = newContent.ParentContent as RETreeItemContent;
            itemParent.IsExpanded = true;
            itemParent.ViewModel.OnPropertyChanged("IsExpanded");
        }

        internal void UpdateAfterDelete(MathDispObj deletedObj)
        {
            // Get all the scales nodes
            foreach (REScalesToContent scaleContent in from n in Nodes() where n is REScalesToContent select (REScalesToContent)n)
            {
                // Removes every scales-to node whose scaled object is the deleted one, so no node
                // is left pointing at it.
                if( scaleContent.ScalesTo.ScaleObj == deletedObj)
                  (scaleContent.ParentContent as RETreeItemContent).Items.Remove(scaleContent.ViewModel as RETreeItemViewModel);
            }
        }
    }
}
