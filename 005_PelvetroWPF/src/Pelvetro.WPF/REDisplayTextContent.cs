/*
 * Builds a tree node for either a centerline or a scaling entry under a parent display object. The
 * constructor stores the node type and display object, creates the child list, and runs Setup,
 * which picks the icon and, for scaling, the context menu. Setup then calls UpdateData, which sets
 * the label (for scaling, from the parent symbol's scaling direction). Remove deletes a child
 * scaling entry from a scaling node.
 */
using Pelvetro.Engine;
using Pelvetro.VisualDisplay;
using System;
using System.Linq;

namespace Pelvetro.WPF
{
    /// <summary>
    /// Represents the centerline and scaling nodes in the RETreeView
    /// </summary>
    public class REDisplayTextContent : RETreeItemContent
    {
        private string displayName;
        protected string imageSource;
        private readonly MathDispObj displayObj;
        public override string DisplayName => displayName;
        public override string ImageSource => imageSource;
        public override PaintObj DisplayObject => displayObj;
        public override bool ShowSymbol => false;
        public RESpecialNodeType NodeType { get; }
        public MathDispObj ParentDisplayObject => (ParentContent as RETreeItemContent).DisplayObject as MathDispObj;

        public REDisplayTextContent(RESpecialNodeType nodeType, MathDispObj displayObj, ContentBase parentContent) : base(parentContent)
        {
            this.NodeType = nodeType;
            this.displayObj = displayObj;
            items = new ViewModelList<RETreeItemViewModel, RETreeItemContent>();
            // Setup runs before ViewModel is assigned, so the property-change notice in UpdateData
            // is skipped by the null check during construction.
            Setup();
            ViewModel = new RETreeItemViewModel(this);
        }

        private void Setup()
        {
            switch (NodeType)
            {
                case RESpecialNodeType.Centerline:
                    imageSource = UICommon.GetImageString(ImageType.RenderingCenterLine);
                    break;
                case RESpecialNodeType.Scaling:
                    imageSource = UICommon.GetImageString(ImageType.RenderingScaling);
                    // Only scaling nodes get a context menu; centerline nodes leave CurrentMenu
                    // unchanged.
                    CurrentMenu = RenderingEditorScalingContextMenu.Menu;
                    break;
            }

            UpdateData();
        }

        public virtual void UpdateData()
        {
            if (NodeType == RESpecialNodeType.Scaling)
            {
                // If the parent's display object is not a SymObj, a scaling node's displayName
                // keeps its earlier value, which is null on first setup.
                if (ParentDisplayObject is SymObj symbol)
                {
                    RenderingEditorScalingContextMenu.Update(symbol.ScalesTo.Direction);
                    displayName = "Scaling - " + symbol.ScalesTo.Direction.ToString();
                }
            }
            else if (NodeType == RESpecialNodeType.Centerline)
            {
                displayName = "Centerline";
            }
            ViewModel?.OnPropertyChanged(nameof(DisplayName));
        }

        internal void Remove(SymScaleObj scalesTo)
        {
            if (NodeType == RESpecialNodeType.Scaling)
            {
                // Every child must be an REScalesToContent, or Cast throws while enumerating.
                foreach (REScalesToContent content in this.items.Cast<REScalesToContent>())
                {
                    if (content.ScalesTo == scalesTo)
                    {
                        items.Remove(content);
                        // Stopping after the first match means only one entry is removed, and the
                        // list is not enumerated again after being changed.
                        break;
                    }
                }
            }
            else { throw new Exception("Invalid Remove"); }
        }
    }
}
