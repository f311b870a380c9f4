/*
 * Handles drops onto the rendering editor tree. The handler builds a
 * `RenderingEditorDropProcessor` only for data in the tree-item format, and any other data gets a
 * processor that does nothing. A dropped text marker node sets the target's group centerline and
 * moves the marker under the target. Any other node is moved within or between groups by
 * `MoveTreeItem`, which changes the model groups first and the tree nodes after, carrying a
 * dynamic group's mirror along. Both paths end by asking the parent `RenderingEditorContent` to
 * update and expanding the target.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Zenlavik.VisualDisplay;
using Zenlavik.DataController;

namespace Zenlavik.WPF
{
    public class RenderingEditorTreeDropHandler : DropHandlerBase
    {
        private RenderingEditorTreeContent content;
        public RenderingEditorTreeDropHandler(RenderingEditorTreeContent content)
        {
            this.content = content;
        }

        public override void Shutdown()
        {
            // After shutdown the content reference is cleared, so later calls to `SetError` would
            // have no content to report to.
            content = null;
            base.Shutdown();
        }

        protected override IDropProcessor GenerateDropProcessor(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(PelvetroClipboard.FormatName(PelvetroClipboardFormat.RenderingEditorTreeItem)))
            {
                return new RenderingEditorDropProcessor((UIElement)sender, e, content);
            }
            else
            {
                return new DoNothingDropProcessor();
            }
        }

        public override void SetError(Exception ex)
        {
            content.SetError(ex);
        }
    }

    public class RenderingEditorDropProcessor : TreeViewDropProcessor
    {
        private readonly RenderingEditorTreeContent content;
        public RenderingEditorDropProcessor(UIElement element, DragEventArgs e, RenderingEditorTreeContent content)
            : base(element, e)
        {
            this.content = content;
        }

        public override void Drop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(PelvetroClipboard.FormatName(PelvetroClipboardFormat.RenderingEditorTreeItem)))
            {
                // The locator supplies the item under the drop point along with the insert
                // position and index.
                RETreeItemViewModel targetItem = (RETreeItemViewModel)locator.DropTarget;
                RETreeItemContent movedContent = (RETreeItemContent)e.Data.GetData(PelvetroClipboard.FormatName(PelvetroClipboardFormat.RenderingEditorTreeItem));
                RETreeItemContent targetContent = (RETreeItemContent)targetItem.Content;
                RETreeItemContent movedParent = (RETreeItemContent)movedContent.ParentContent;
                // A text marker dropped on an item becomes that item's first child, and the target
                // becomes its group's centerline object.
                if (movedContent is REDisplayTextContent)
                {
                    // The group is taken from the target's parent node: its own group if it is a
                    // group node, otherwise its `MathObj`'s `Group`.
                    var TextNode = (RETreeItemContent)targetContent.ParentContent;
                    MathGroupObj TextNodeGroup = TextNode.DisplayObject as MathGroupObj;
                    if (TextNodeGroup == null)
                    {
                        TextNodeGroup = ((MathObj)TextNode.DisplayObject).Group;
                    }
                    TextNodeGroup.CenterLineObj = targetContent.DisplayObject as MathDispObj;
                    movedParent.Remove(movedContent);
                    targetContent.Insert(0, movedContent);
                    // `ParentContent` is set here explicitly after the move.
                    movedContent.ParentContent = targetContent;
                }
                else
                {
                    int insertIndex = locator.InsertIndex;
                    // Before and after a target insert into the target's parent at the locator's
                    // index. Dropping on the centre makes the node the target's first child. Any
                    // other position keeps the target and index as given.
                    switch (locator.InsertPosition)
                    {
                        case RelativeInsertPosition.AfterTargetItem:
                            targetContent = (RETreeItemContent)targetContent.ParentContent;
                            break;
                        case RelativeInsertPosition.BeforeTargetItem:
                            targetContent = (RETreeItemContent)targetContent.ParentContent;
                            break;
                        case RelativeInsertPosition.TargetItemCenter:
                            insertIndex = 0;
                            break;
                    }
                    // Moving within one parent past the node's own slot needs one less, because
                    // removing the node first shifts later items up. For example, a node at index
                    // 1 dropped at index 3 lands at index 2.
                    if (movedParent == targetContent && insertIndex > movedParent.IndexOf(movedContent))
                    {
                        insertIndex--;
                    }
                    MoveTreeItem(movedContent, movedParent, targetContent, insertIndex);
                }
                ((RenderingEditorContent)content.ParentContent).UpdateAfterDrag();
                targetItem.IsExpanded = true;
            }
            // The base drop runs even when the data has no tree-item format.
            base.Drop(sender, e);
        }

        /// <summary>
        /// Changes the model groups first and then the tree nodes, keeping both in the same order.
        /// </summary>
        private void MoveTreeItem(RETreeItemContent movedContent, RETreeItemContent oldParent, RETreeItemContent newParent,
            int index)
        {
            MathDispObj MovedDispObj = (MathDispObj)movedContent.DisplayObject;

            movedContent.Update();

            // A parent that is not a group node stands for its `MathObj`'s `Group`, as in
            // `RemoveScaling`.
            MathGroupObj OldGroup = oldParent.DisplayObject as MathGroupObj;
            if (OldGroup == null)
            {
                OldGroup = ((MathObj)oldParent.DisplayObject).Group;
            }

            MathGroupObj NewGroup = newParent.DisplayObject as MathGroupObj;
            if (NewGroup == null)
            {
                NewGroup = ((MathObj)newParent.DisplayObject).Group;
            }

            // Scaling links are dropped only when the node leaves its group; moves inside one
            // group keep them.
            if (OldGroup != NewGroup)
            {
                oldParent.RemoveScaling(movedContent);
            }

            MathGroupObj MirroredGroup = null;
            MathGroupObj movedGroup = MovedDispObj as MathGroupObj;
            // Only a dynamic group carries a mirror, which is the single Mirror child of the old
            // group.
            if (movedGroup != null && movedGroup.GroupType == MathGroupType.Dynamic)
            {
                MirroredGroup = FindMirrorGroup(OldGroup);
            }

            // The mirror's offset and corners are saved here and written back after it is
            // reinserted.
            double OffsetX = 0.0;
            double OffsetY = 0.0;
            DispBoxCorner MyCorner = DispBoxCorner.TL;
            DispBoxCorner RefCorner = DispBoxCorner.TL;

            if (MirroredGroup != null)
            {
                OffsetX = MirroredGroup.XOffset;
                OffsetY = MirroredGroup.YOffset;
                MyCorner = MirroredGroup.MyOffsetCorner;
                RefCorner = MirroredGroup.RefOffsetCorner;
            }

            OldGroup.DeleteChild(MovedDispObj);
            // The moved object loses its offset reference and offsets, so it no longer positions
            // itself from an old sibling.
            MovedDispObj.OffsetObj = null;
            MovedDispObj.XOffset = 0;
            MovedDispObj.YOffset = 0;
            NewGroup.InsertChild(index, MovedDispObj);

            if (MirroredGroup != null)
            {
                OldGroup.DeleteChild(MirroredGroup);
                // The mirror is reinserted right after the moved group and given that group as its
                // offset reference.
                int pos = NewGroup.IndexOf(MovedDispObj) + 1;
                NewGroup.InsertChild(pos, MirroredGroup);
                MirroredGroup.XOffset = OffsetX;
                MirroredGroup.YOffset = OffsetY;
                MirroredGroup.MyOffsetCorner = MyCorner;
                MirroredGroup.RefOffsetCorner = RefCorner;
                MirroredGroup.OffsetObj = MovedDispObj;
            }

            // Only the new group's connections are rebuilt.
            NewGroup.InitConnects();
            oldParent.Remove(movedContent);
            newParent.Insert(index, movedContent);
            movedContent.ParentContent = newParent;

            if (MirroredGroup != null)
            {
                // The mirror's tree node is found by its display object under the old parent and
                // placed right after the moved node, matching the model order.
                RETreeItemContent Mirror = oldParent.FindDisplayObject(MirroredGroup);
                oldParent.Remove(Mirror);
                int pos = newParent.IndexOf(movedContent) + 1;
                newParent.Insert(pos, Mirror);
                Mirror.ParentContent = newParent;
            }
        }

        /// <summary>
        /// `SingleOrDefault` gives null when the group has no Mirror child and throws when it has
        /// more than one.
        /// </summary>
        private static MathGroupObj FindMirrorGroup(MathGroupObj group)
        {
            return group.GetChildren<MathGroupObj>()
                .SingleOrDefault(gr => gr.GroupType == MathGroupType.Mirror);
        }


    }
}
