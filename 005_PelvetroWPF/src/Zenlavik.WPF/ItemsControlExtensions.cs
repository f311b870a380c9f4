/*
 * Helps a drag source find things inside an items control. It maps a point or an element to the
 * item container that holds it, reads the orientation of the items panel and collects the selected
 * items. GetItemContainerAt tries a hit test through GetItemContainer first, then falls back to a
 * scan along an orientation that GetItemsPanelOrientation can supply. The panel lookup searches
 * the visual tree depth-first through FindChild.
 */
using System.Collections;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace Zenlavik.WPF
{
    /// <summary>
    /// Finds the item containers and the selection of an items control for a drag source.
    /// </summary>
    public static class ItemsControlExtensions
    {
        public static UIElement GetItemContainer(this ItemsControl itemsControl, UIElement child)
        {
            DependencyObject current = child;
            // Walks up the visual tree and stops at the items control itself or at the root,
            // returning null there. The first ancestor that any items control claims as its
            // container wins, which in nested controls can be an inner control's container.
            while (current != null && current != itemsControl)
            {
                if (current is UIElement element && ItemsControl.ItemsControlFromItemContainer(current) != null)
                    return element;
                current = VisualTreeHelper.GetParent(current);
            }
            return null;
        }

        public static UIElement GetItemContainerAt(this ItemsControl itemsControl, Point position, Orientation searchDirection)
        {
            if (itemsControl.InputHitTest(position) is UIElement hit && itemsControl.GetItemContainer(hit) is UIElement container)
                return container;
            // no item right under the point: take the item whose span along the panel's direction holds it
            foreach (var item in itemsControl.Items)
            {
                if (itemsControl.ItemContainerGenerator.ContainerFromItem(item) is FrameworkElement element && element.IsVisible)
                {
                    Point topLeft = element.TranslatePoint(new Point(0, 0), itemsControl);
                    // Only the coordinate along the search direction is compared, with inclusive
                    // bounds: vertically, an item spanning Y 20 to 40 matches a point at Y 30
                    // wherever its X lies.
                    bool inside = searchDirection == Orientation.Vertical
                        ? position.Y >= topLeft.Y && position.Y <= topLeft.Y + element.ActualHeight
                        : position.X >= topLeft.X && position.X <= topLeft.X + element.ActualWidth;
                    if (inside)
                        return element;
                }
            }
            return null;
        }

        public static Orientation GetItemsPanelOrientation(this ItemsControl itemsControl)
        {
            var presenter = FindChild<ItemsPresenter>(itemsControl);
            // The panel is the presenter's first visual child. Before the template is applied
            // there is no presenter, so the result falls back to Vertical, as it does for any
            // other panel type.
            var panel = presenter != null && VisualTreeHelper.GetChildrenCount(presenter) > 0 ? VisualTreeHelper.GetChild(presenter, 0) : null;
            return panel switch
            {
                StackPanel stack => stack.Orientation,
                WrapPanel wrap => wrap.Orientation,
                VirtualizingStackPanel virtualizing => virtualizing.Orientation,
                _ => Orientation.Vertical
            };
        }

        public static IEnumerable GetSelectedItems(this ItemsControl itemsControl)
        {
            // MultiSelector and ListBox are tested before Selector because both derive from it and
            // would otherwise yield only one item.
            switch (itemsControl)
            {
                case MultiSelector multiSelector:
                    return multiSelector.SelectedItems;
                case ListBox listBox:
                    return listBox.SelectedItems;
                case TreeView treeView:
                    return treeView.SelectedItem != null ? new[] { treeView.SelectedItem } : Enumerable.Empty<object>();
                case Selector selector:
                    return selector.SelectedItem != null ? new[] { selector.SelectedItem } : Enumerable.Empty<object>();
                default:
                    return Enumerable.Empty<object>();
            }
        }

        private static T FindChild<T>(DependencyObject parent) where T : DependencyObject
        {
            // Pre-order search: a child and its whole subtree are searched before the next
            // sibling, so the result is the first match in that order, not necessarily the
            // shallowest.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                if (child is T found)
                    return found;
                if (FindChild<T>(child) is T deeper)
                    return deeper;
            }
            return null;
        }
    }
}
