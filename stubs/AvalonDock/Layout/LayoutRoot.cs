// Stand-in for AvalonDock's LayoutRoot (Xceed.Wpf.AvalonDock.Layout), which is not served here: the top of a
// layout, holding the docked panels (RootPanel) and the panes that float in windows of their own, and
// knowing which content is active.
using System.Collections.Generic;
using System.Linq;
using System.Windows.Markup;

namespace Xceed.Wpf.AvalonDock.Layout
{
    [ContentProperty(nameof(RootPanel))]
    public class LayoutRoot : LayoutElement, ILayoutContainer
    {
        private LayoutPanel rootPanel;
        private LayoutContent activeContent;

        public LayoutRoot()
        {
            FloatingPanes = new LayoutElementCollection<LayoutAnchorablePane>(this);
            // This stub starts with an empty LayoutPanel, and a null RootPanel is likewise
            // replaced by an empty one; AvalonDock's LayoutRoot uses a panel that holds one
            // LayoutDocumentPane.
            RootPanel = new LayoutPanel();
        }

        public override LayoutRoot Root => this;

        public LayoutPanel RootPanel
        {
            get => rootPanel;
            set
            {
                if (value != null && value == rootPanel)
                    return;
                value ??= new LayoutPanel();
                value.Parent?.RemoveChild(value);
                if (rootPanel != null)
                    rootPanel.Parent = null;
                rootPanel = value;
                rootPanel.Parent = this;
                OnPropertyChanged();
                OnLayoutChanged();
            }
        }

        /// <summary>Panes shown in floating windows.</summary>
        public LayoutElementCollection<LayoutAnchorablePane> FloatingPanes { get; }

        public LayoutContent ActiveContent
        {
            get => activeContent;
            internal set
            {
                if (activeContent == value)
                    return;
                var previous = activeContent;
                activeContent = value;
                if (previous != null)
                    previous.IsActive = false;
                OnPropertyChanged();
            }
        }

        public IEnumerable<ILayoutElement> Children => new ILayoutElement[] { RootPanel }.Concat(FloatingPanes);

        public void RemoveChild(ILayoutElement element)
        {
            if (element == RootPanel)
                RootPanel = null;
            else if (element is LayoutAnchorablePane pane)
                FloatingPanes.Remove(pane);
        }

        internal DockingManager Manager { get; set; }

        internal void OnLayoutChanged()
        {
            Manager?.Refresh();
        }
    }
}
