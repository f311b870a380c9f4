/*
 * Models the rendering editor's tree. The view model forwards its item collection, selection
 * changes and drag-and-drop wiring to a `RenderingEditorTreeContent`. `RETreeItemContent` is the
 * node type: each node wraps one display object and holds child nodes, each paired with a view
 * model. A node's kind is worked out from the runtime type of that display object. Nodes build
 * their children from a group, find a display object anywhere below them, and keep special text
 * marker nodes for centerlines and scaling in step with the model when objects are regrouped.
 */
using Zenlavik.VisualDisplay;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace Zenlavik.WPF
{
    class RenderingEditorTreeViewModel : ViewModelBase
    {
        /// <summary>
        /// Returns the content's own collection, so bindings see changes made through the content.
        /// </summary>
        public ObservableCollection<RETreeItemViewModel> Items => content.Items;

        public override ContentBase Content => content;

        private readonly RenderingEditorTreeContent content;
        public RenderingEditorTreeViewModel(RenderingEditorTreeContent content)
        {
            this.content = content;
            // The drag source gets the data provider only to report drag errors; the drop handler
            // gets the content so drops can change the tree.
            DragSource = new RenderingEditorTreeDragSource(content.DataProvider);
            DropHandler = new RenderingEditorTreeDropHandler(content);
        }

        public override void Connect(FrameworkElement frameworkElement)
        {
            // Only the element named "renderingTreeControl" is accepted; any other name throws.
            // That element is cast to `RenderingEditorTreeView` to hook its inner tree's selection
            // event.
            if (frameworkElement.Name == "renderingTreeControl")
            {
                base.Connect(frameworkElement);                
                (frameworkElement as RenderingEditorTreeView).renderingTreeView.SelectedItemChanged += SelectedItemChanged;
            }
            else
            {
                throw new Exception();
            }
        }

        private void SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            content.SelectedItemChanged(sender, e);
        }
    }
    /// <summary>
    /// Base of every tree node. It holds the display object it shows, its expanded and selected
    /// state, its children, and a view model created in the constructor.
    /// </summary>
    public abstract class RETreeItemContent : ContentBase
    {
        public REVisualBase VisualObject;
        public bool IsExpanded;
        public bool IsSelected;

        public abstract string DisplayName { get; }
        public abstract string ImageSource { get; }
        public abstract PaintObj DisplayObject { get; }
        public abstract bool ShowSymbol { get; }

        /// <summary>
        /// Subclasses may replace these protected font values; the public properties only read
        /// them.
        /// </summary>
        protected System.Windows.Media.FontFamily symFont = new System.Windows.Media.FontFamily("Segoe UI");
        protected FontStyle symFontStyle = FontStyles.Normal;

        public System.Windows.Media.FontFamily SymbolFontFamily { get { return symFont; } }
        public System.Windows.FontStyle SymbolFontStyle { get { return symFontStyle; } }
        public System.Windows.Controls.ContextMenu CurrentMenu { get; protected set; }
        /// <summary>
        /// The tests run in order, so the first matching type decides the kind. A null display
        /// object gives `None`, and a type matching none of the tests throws.
        /// </summary>
        public RETreeItemType WhichNode
        {
            get
            {
                if (DisplayObject == null)
                {
                    return RETreeItemType.None;
                }
                if (DisplayObject is MathObj)
                {
                    return RETreeItemType.Object;
                }
                if (DisplayObject is SymStrObj)
                {
                    return RETreeItemType.SymbolString;
                }
                if (DisplayObject is PelvetroLineObj)
                {
                    return RETreeItemType.SymbolLine;
                }
                if (DisplayObject is ParamDispObj)
                {
                    return RETreeItemType.Parameter;
                }
                if (DisplayObject is MathGroupObj)
                {
                    return RETreeItemType.Group;
                }
                throw new Exception("Invalid DisplayObject");
            }
        }
        /// <summary>
        /// Searches groups recursively. For example, a group inside a group that holds a parameter
        /// returns true. A node of any other kind returns false without looking at its children.
        /// </summary>
        public bool HasParameter
        {
            get
            {
                if (WhichNode == RETreeItemType.Parameter)
                {
                    return true;
                }
                else if (WhichNode == RETreeItemType.Group)
                {
                    foreach (RETreeItemContent child in items)
                    {
                        if (child.HasParameter)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
        }

        public ObservableCollection<RETreeItemViewModel> Items => items.Items;

        /// <summary>
        /// Pairs each child content with its view model; `Items` exposes the view-model side for
        /// binding.
        /// </summary>
        protected ViewModelList<RETreeItemViewModel, RETreeItemContent> items;

        public RETreeItemContent(ContentBase parentContent)
            : base(parentContent)
        {
            items = new ViewModelList<RETreeItemViewModel, RETreeItemContent>();
            // Each content creates exactly one view model for itself at construction.
            ViewModel = new RETreeItemViewModel(this);
        }
        /// <summary>
        /// Packs the node object itself under the tree-item format; the drop processor casts this
        /// data straight back to `RETreeItemContent`.
        /// </summary>
        internal virtual IDataObject GetData()
        {
            IDataObject data = new DataObject();
            data.SetData(PelvetroClipboard.FormatName(PelvetroClipboardFormat.RenderingEditorTreeItem), this);
            return data;
        }
        public bool Remove(RETreeItemContent child) { return items.Remove(child); }
        public void Add(RETreeItemContent child) { items.Add(child); }
        internal void Insert(int index, RETreeItemContent movedContent) { items.Insert(index, movedContent); }
        internal int IndexOf(RETreeItemContent child) { return items.IndexOf(child); }
        internal RETreeItemContent Get(int index) { return items[index]; }
        /// <summary>
        /// Does nothing here; `MoveTreeItem` calls it on the moved node before regrouping.
        /// </summary>
        internal virtual void Update() { }
        /// <summary>
        /// Yields this node first, then each child's subtree in turn (depth-first, pre-order).
        /// </summary>
        internal IEnumerable<RETreeItemContent> Nodes()
        {
            yield return this;
            foreach (RETreeItemContent child in items)
            {
                foreach (RETreeItemContent node in child.Nodes())
                {
                    yield return node;
                }
            }
        }
        protected void BuildChildNodes(MathGroupObj groupObj)
        {
            // Mirror groups get no child nodes. In any other group, every child object gets a
            // node, and the child that is the group's centerline object also gets a centerline
            // marker beneath it.
            if (groupObj.GroupType != MathGroupType.Mirror)
            {
                foreach (MathDispObj child in groupObj)
                {
                    REDisplayItemContent childContent = new REDisplayItemContent(child, this);
                    items.Add(childContent);
                    if (child == groupObj.CenterLineObj)
                    {
                        childContent.AddCenterLineNode();
                    }
                }
            }
        }
        /// <summary>
        /// Depth-first search that returns the first node whose display object equals the argument
        /// (this node, then children in order), or null if none matches.
        /// </summary>
        internal RETreeItemContent FindDisplayObject(MathDispObj displayObject)
        {
            if (displayObject == DisplayObject)
            {
                return this;
            }
            foreach (RETreeItemContent child in items)
            {
                var r = child.FindDisplayObject(displayObject);
                if (r != null)
                {
                    return r;
                }
            }
            return null;
        }
        protected void AddCenterLineNode()
        {
            items.Add(new REDisplayTextContent(RESpecialNodeType.Centerline, null, this));
        }
        /// <summary>
        /// Recurses into child groups first, then makes each direct child's marker match the model.
        /// A child that is `CenterLineObj` gains a centerline marker if it lacks one; any other
        /// child loses the first centerline marker found.
        /// </summary>
        protected void UpdateCenterLines(MathGroupObj groupObj)
        {
            foreach (RETreeItemContent childContent in items)
            {
                if (childContent.DisplayObject is MathGroupObj gr)
                {
                    childContent.UpdateCenterLines(gr);
                }
                var ChildCL = childContent.items.Where(child => child is REDisplayTextContent).Cast<REDisplayTextContent>().
                    FirstOrDefault(child => child.NodeType == RESpecialNodeType.Centerline);
                if (childContent.DisplayObject == groupObj.CenterLineObj
                    && ChildCL == null)
                {
                    childContent.AddCenterLineNode();
                }
                else if (childContent.DisplayObject != groupObj.CenterLineObj
                    && ChildCL != null)
                {
                    childContent.items.Remove(ChildCL);
                }
            }
        }
        internal void MouseDoubleClick()
        {
            // Double-clicking runs the edit command with this node as its parameter and no command
            // target.
            CommandList.EditSymbolCommand.Execute(this, null);
        }
        /// <summary>
        /// Called on the old parent when a node leaves for another group. This node's group is
        /// either its own display object or, for a non-group node, its `MathObj`'s `Group`.
        /// </summary>
        internal void RemoveScaling(RETreeItemContent movedContent)
        {
            MathDispObj movedDispObj = (MathDispObj)movedContent.DisplayObject;
            MathGroupObj myGroup = DisplayObject as MathGroupObj;
            if (myGroup == null)
            {
                myGroup = ((MathObj)DisplayObject).Group;
            }

            // A moved symbol loses all its scaling links, and its Scaling marker node goes with
            // them.
            if (movedDispObj is SymObj movedSym)
            {
                movedSym.ScalesTo.Clear();
                REDisplayTextContent scalingNode = movedContent.items.Where(i => i is REDisplayTextContent).Cast<REDisplayTextContent>().
                    FirstOrDefault(t => t.NodeType == RESpecialNodeType.Scaling);
                if (scalingNode != null)
                {
                    movedContent.items.Remove(scalingNode);
                }
            }
            else if (movedDispObj is ParamDispObj movedParam)
            {
                // A moved parameter is removed from the `ScalesTo` list of every symbol in the
                // group.
                foreach (MathDispObj gr in myGroup)
                {
                    if (gr is SymObj sym)
                    {
                        sym.ScalesTo.Remove(movedDispObj);
                    }
                }
                // Only this node's direct children are searched for Scaling markers. Every child
                // of a marker is cast to `REScalesToContent`.
                foreach (RETreeItemContent symContent in items)
                {
                    REDisplayTextContent symScalingNode = symContent.items.Where(i => i is REDisplayTextContent).Cast<REDisplayTextContent>().
                    FirstOrDefault(t => t.NodeType == RESpecialNodeType.Scaling);
                    if (symScalingNode != null)
                    {
                        bool removed = false;
                        // `ToList` takes a copy so entries can be removed while looping.
                        foreach (RETreeItemContent child in symScalingNode.items.ToList())
                        {
                            REScalesToContent scNode = (REScalesToContent)child;
                            if (scNode.ScalesTo.ScaleObj == movedDispObj)
                            {
                                symScalingNode.items.Remove(scNode);
                                removed = true;
                            }
                        }
                        // A marker loses its node only when this pass emptied it. For example, two
                        // entries with one pointing at the moved parameter leave one entry, so the
                        // marker stays.
                        if (removed && symScalingNode.items.Count == 0)
                        {
                            symContent.items.Remove(symScalingNode);
                        }
                    }
                }
            }
        }
    }
}
