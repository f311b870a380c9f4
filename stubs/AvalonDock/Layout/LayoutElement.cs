// Stand-in for AvalonDock's layout model (Xceed.Wpf.AvalonDock.Layout), which is not served here: the
// elements of a layout know their container; a change to any container's children is reported to the
// LayoutRoot, whose DockingManager then shows the layout anew.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Xceed.Wpf.AvalonDock.Layout
{
    /// <summary>
    /// AvalonDock's ILayoutElement also exposes Root; here only Parent is on the interface, and
    /// Root is found on LayoutElement.
    /// </summary>
    public interface ILayoutElement
    {
        ILayoutContainer Parent { get; }
    }

    /// <summary>
    /// AvalonDock's ILayoutContainer also has ChildrenCount and ReplaceChild; this stub keeps only
    /// Children and RemoveChild.
    /// </summary>
    public interface ILayoutContainer : ILayoutElement
    {
        IEnumerable<ILayoutElement> Children { get; }
        void RemoveChild(ILayoutElement element);
    }

    public interface ILayoutPanelElement : ILayoutElement
    {
    }

    public abstract class LayoutElement : ILayoutElement, INotifyPropertyChanged
    {
        private ILayoutContainer parent;

        public event PropertyChangedEventHandler PropertyChanged;

        public ILayoutContainer Parent
        {
            get => parent;
            internal set
            {
                if (parent == value)
                    return;
                parent = value;
                OnPropertyChanged();
            }
        }

        public virtual LayoutRoot Root
        {
            get
            {
                ILayoutElement element = this;
                while (element.Parent != null)
                    element = element.Parent;
                return element as LayoutRoot;
            }
        }

        /// <summary>Size of this element beside its siblings in a LayoutPanel (star sizing).</summary>
        internal double DockSize { get; set; } = 1;

        /// <summary>All elements below this one, depth first.</summary>
        public IEnumerable<ILayoutElement> Descendents()
        {
            if (this is not ILayoutContainer container)
                yield break;
            foreach (var child in container.Children.ToList())
            {
                yield return child;
                if (child is LayoutElement element)
                    foreach (var descendent in element.Descendents())
                        yield return descendent;
            }
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>Children of a layout container: adding an element takes it away from its former container.</summary>
    public class LayoutElementCollection<T> : ObservableCollection<T> where T : class, ILayoutElement
    {
        private readonly LayoutElement owner;

        internal LayoutElementCollection(LayoutElement owner)
        {
            this.owner = owner;
        }

        protected override void InsertItem(int index, T item)
        {
            var container = (ILayoutContainer)owner;
            if (item.Parent == container)
            {
                var oldIndex = IndexOf(item);
                base.RemoveItem(oldIndex);
                if (oldIndex < index)
                    index--;
            }
            else
            {
                item.Parent?.RemoveChild(item);
                ((LayoutElement)(object)item).Parent = container;
            }
            base.InsertItem(index, item);
            owner.Root?.OnLayoutChanged();
        }

        protected override void RemoveItem(int index)
        {
            ((LayoutElement)(object)this[index]).Parent = null;
            base.RemoveItem(index);
            owner.Root?.OnLayoutChanged();
        }

        protected override void SetItem(int index, T item)
        {
            RemoveItem(index);
            InsertItem(index, item);
        }

        protected override void ClearItems()
        {
            foreach (var item in this)
                ((LayoutElement)(object)item).Parent = null;
            base.ClearItems();
            owner.Root?.OnLayoutChanged();
        }
    }

    public abstract class LayoutGroup<T> : LayoutElement, ILayoutContainer where T : class, ILayoutElement
    {
        protected LayoutGroup()
        {
            Children = new LayoutElementCollection<T>(this);
        }

        public LayoutElementCollection<T> Children { get; }

        IEnumerable<ILayoutElement> ILayoutContainer.Children => Children;

        public void RemoveChild(ILayoutElement element)
        {
            if (element is T child)
                Children.Remove(child);
        }
    }

    [System.Windows.Markup.ContentProperty(nameof(Children))]
    public class LayoutPanel : LayoutGroup<ILayoutPanelElement>, ILayoutPanelElement
    {
        private System.Windows.Controls.Orientation orientation;

        public System.Windows.Controls.Orientation Orientation
        {
            get => orientation;
            set
            {
                orientation = value;
                OnPropertyChanged();
                Root?.OnLayoutChanged();
            }
        }
    }

    [System.Windows.Markup.ContentProperty(nameof(Children))]
    public class LayoutDocumentPane : LayoutGroup<LayoutContent>, ILayoutPanelElement
    {
    }

    [System.Windows.Markup.ContentProperty(nameof(Children))]
    public class LayoutAnchorablePane : LayoutGroup<LayoutAnchorable>, ILayoutPanelElement
    {
        public LayoutAnchorablePane()
        {
            DockSize = 0.5;
        }
    }
}
