using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media;
using Pelvetro.DataController;
using Pelvetro.VisualDisplay;

namespace Pelvetro.WPF
{
    /// <summary>
    /// View model of a node in the rendering editor tree: shows its RETreeItemContent and lets display items be
    /// dragged into another group, or a centerline onto another item of its group.
    /// </summary>
    public class RETreeItemViewModel : TreeViewItemDraggableBase
    {
        private readonly RETreeItemContent content;

        public override ContentBase Content => content;

        public override string DisplayName => content.DisplayName;

        public override string ImageSource => content.ImageSource;

        public override string ToolTip => content.DisplayName;

        public PaintObj DisplayObject => content.DisplayObject;

        public FontFamily SymbolFontFamily => content.SymbolFontFamily;

        public FontStyle SymbolFontStyle => content.SymbolFontStyle;

        public ObservableCollection<RETreeItemViewModel> Items => content.Items;

        public bool IsExpanded
        {
            get => content.IsExpanded;
            // Raises a change even when the value is unchanged.
            set
            {
                content.IsExpanded = value;
                OnPropertyChanged(nameof(IsExpanded));
            }
        }

        public override bool IsSelected
        {
            get => content.IsSelected;
            set
            {
                content.IsSelected = value;
                OnPropertyChanged(nameof(IsSelected));
            }
        }

        public RETreeItemViewModel(RETreeItemContent content)
        {
            this.content = content;
            // The menu is read once here, so the content must set CurrentMenu before creating its
            // view model.
            CurrentMenu = content.CurrentMenu;
        }

        // display items inside a group and centerlines can be moved; the top node, scalings and scales-to nodes can't
        public override bool CanDrag(Point point)
        {
            if (content is REDisplayTextContent text)
                return text.NodeType == RESpecialNodeType.Centerline;
            // The top node's parent is not an RETreeItemContent, so it cannot be dragged.
            return content is REDisplayItemContent && content.ParentContent is RETreeItemContent;
        }

        public override IDataObject GetData()
        {
            return content.GetData();
        }

        // a node is not dropped onto itself or its children; a centerline goes onto a display item,
        // other items into a group (or next to an item of a group)
        public override bool CanAccept(IDataObject data, RelativeInsertPosition relativeInsertPosition, int insertIndex)
        {
            string format = PelvetroClipboard.FormatName(PelvetroClipboardFormat.RenderingEditorTreeItem);
            // Only data carrying an RETreeItemContent in the rendering-editor format is accepted.
            if (!data.GetDataPresent(format) || data.GetData(format) is not RETreeItemContent moved)
                return false;
            // Walks from the target up to the root. For example, dropping group G onto its
            // grandchild meets G on the way up and is refused.
            for (ContentBase item = content; item != null; item = item.ParentContent)
            {
                if (item == moved)
                    return false;
            }
            if (moved is REDisplayTextContent)
                return content is REDisplayItemContent;
            // A drop onto the centre needs a group as target; a drop above or below needs a target
            // that itself sits inside a tree node.
            if (relativeInsertPosition == RelativeInsertPosition.TargetItemCenter)
                return content.DisplayObject is MathGroupObj;
            return content.ParentContent is RETreeItemContent;
        }
    }
}
