using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Zenlavik.WPF
{
    /// <summary>
    /// A drop processor that shows its adorners while the drag is over the view and removes them at the end.
    /// </summary>
    public abstract class DropProcessorBase : IDropProcessor
    {
        /// <summary>
        /// Adorners added by derived processors. They are removed on leave and on drop, and the
        /// list is then emptied.
        /// </summary>
        protected readonly List<DragDropAdornerBase> adorners = new List<DragDropAdornerBase>();

        public virtual void DragOver(object sender, DragEventArgs e)
        {
            foreach (var adorner in adorners)
                adorner.Update(sender, e);
        }

        public virtual void DragLeave(object sender, DragEventArgs e)
        {
            RemoveAdorners();
        }

        public virtual void Drop(object sender, DragEventArgs e)
        {
            RemoveAdorners();
        }

        private void RemoveAdorners()
        {
            foreach (var adorner in adorners)
                adorner.Remove();
            adorners.Clear();
        }
    }

    /// <summary>
    /// Takes data that the view can't use: no drop.
    /// </summary>
    public class DoNothingDropProcessor : DropProcessorBase
    {
        public override void DragOver(object sender, DragEventArgs e)
        {
            base.DragOver(sender, e);
            // Set after the base call, so updating the adorners never allows a drop.
            e.Effects = DragDropEffects.None;
        }
    }

    /// <summary>
    /// Finds the tree item under the mouse, where the drop lands relative to it and at which index of its parent.
    /// </summary>
    public class TreeViewDropLocator
    {
        public object DropTarget { get; private set; }
        public RelativeInsertPosition InsertPosition { get; private set; }
        public int InsertIndex { get; private set; }

        public void Update(UIElement element, DragEventArgs e)
        {
            // Only DropTarget is reset, so check it before using the position and the index.
            DropTarget = null;
            var hit = element.InputHitTest(e.GetPosition(element)) as DependencyObject;
            // Walks up from the hit element to its tree item; elements that are not visuals go up
            // through the logical tree.
            while (hit != null && !(hit is TreeViewItem))
                hit = hit is Visual ? VisualTreeHelper.GetParent(hit) : LogicalTreeHelper.GetParent(hit);
            if (hit is TreeViewItem item)
            {
                DropTarget = item.DataContext;
                // The split is measured against the header, so the expanded children of an item
                // don't widen the middle band.
                var header = (item.Template?.FindName("PART_Header", item) as FrameworkElement) ?? item;
                double y = e.GetPosition(header).Y, height = header.ActualHeight;
                // The top quarter inserts before, the bottom quarter after, and the middle targets
                // the item. Example: for a header 20 high, y 4 is before, y 16 is after and y 10
                // is the center.
                InsertPosition = y < height / 4 ? RelativeInsertPosition.BeforeTargetItem
                    : y > height * 3 / 4 ? RelativeInsertPosition.AfterTargetItem
                    : RelativeInsertPosition.TargetItemCenter;
                var parent = ItemsControl.ItemsControlFromItemContainer(item);
                // This is the index within the item's own parent, or 0 when no parent control is
                // found. Inserting after the item uses the next index.
                InsertIndex = parent?.ItemContainerGenerator.IndexFromContainer(item) ?? 0;
                if (InsertPosition == RelativeInsertPosition.AfterTargetItem)
                    InsertIndex++;
            }
        }
    }

    /// <summary>
    /// Drops onto a tree view: the drop is allowed where the tree item under the mouse accepts the data.
    /// </summary>
    public abstract class TreeViewDropProcessor : DropProcessorBase
    {
        protected readonly UIElement element;
        protected readonly TreeViewDropLocator locator = new TreeViewDropLocator();

        protected TreeViewDropProcessor(UIElement element, DragEventArgs e)
        {
            this.element = element;
        }

        public override void DragOver(object sender, DragEventArgs e)
        {
            locator.Update(element, e);
            base.DragOver(sender, e);
            // Only moving is offered, and only when the source allows it and the item accepts the
            // data at that place.
            e.Effects = locator.DropTarget is IDropTarget target && target.CanAccept(e.Data, locator.InsertPosition, locator.InsertIndex)
                ? e.AllowedEffects & DragDropEffects.Move
                : DragDropEffects.None;
        }

        public override void Drop(object sender, DragEventArgs e)
        {
            // Derived drops read the locator after this call, so it holds the drop point.
            locator.Update(element, e);
            base.Drop(sender, e);
        }
    }
}
