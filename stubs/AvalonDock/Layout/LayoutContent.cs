// Stand-in for AvalonDock's LayoutContent, LayoutDocument and LayoutAnchorable (Xceed.Wpf.AvalonDock.Layout),
// which are not served here: a document or tool pane of the layout, with its title, id and content,
// selection within its pane, activation within the layout, closing, and (for anchorables) floating.
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Markup;

namespace Xceed.Wpf.AvalonDock.Layout
{
    [ContentProperty(nameof(Content))]
    public abstract class LayoutContent : LayoutElement
    {
        private string title;
        private object content;
        private object toolTip;
        private bool isSelected;
        private bool isActive;
        private bool canClose = true;

        public event EventHandler<CancelEventArgs> Closing;
        public event EventHandler Closed;
        public event EventHandler IsActiveChanged;

        /// <summary>
        /// ContentId raises no property change in this stub, unlike AvalonDock's, whose setter
        /// does.
        /// </summary>
        public string ContentId { get; set; }

        public string Title
        {
            get => title;
            set { title = value; OnPropertyChanged(); }
        }

        public object Content
        {
            get => content;
            set { content = value; OnPropertyChanged(); }
        }

        public object ToolTip
        {
            get => toolTip;
            set { toolTip = value; OnPropertyChanged(); }
        }

        public bool CanClose
        {
            get => canClose;
            set { canClose = value; OnPropertyChanged(); }
        }

        /// <summary>The content shown in its pane; selecting one deselects the others of the pane.</summary>
        public bool IsSelected
        {
            get => isSelected;
            set
            {
                if (isSelected == value)
                    return;
                isSelected = value;
                if (value && Parent != null)
                    foreach (var sibling in Parent.Children.OfType<LayoutContent>().Where(c => c != this))
                        sibling.IsSelected = false;
                OnPropertyChanged();
            }
        }

        /// <summary>The one content of the layout that has the user's attention; activating selects it too.</summary>
        public bool IsActive
        {
            get => isActive;
            set
            {
                if (isActive == value)
                    return;
                isActive = value;
                var root = Root;
                if (value)
                {
                    IsSelected = true;
                    if (root != null)
                        root.ActiveContent = this;
                }
                else if (root != null && root.ActiveContent == this)
                {
                    root.ActiveContent = null;
                }
                OnPropertyChanged();
                IsActiveChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>Takes the content out of the layout, unless a Closing handler cancels.</summary>
        public void Close()
        {
            var args = new CancelEventArgs();
            Closing?.Invoke(this, args);
            if (args.Cancel)
                return;
            IsActive = false;
            Parent?.RemoveChild(this);
            Closed?.Invoke(this, EventArgs.Empty);
        }
    }

    public class LayoutDocument : LayoutContent
    {
    }

    public class LayoutAnchorable : LayoutContent
    {
        private ILayoutContainer hiddenFrom;

        public bool CanHide { get; set; } = true;

        public double FloatingLeft { get; set; }
        public double FloatingTop { get; set; }
        public double FloatingWidth { get; set; }
        public double FloatingHeight { get; set; }

        // auto-hide is not rebuilt: the sizes are kept for the caller only
        public double AutoHideWidth { get; set; }
        public double AutoHideHeight { get; set; }
        public double AutoHideMinWidth { get; set; }
        public double AutoHideMinHeight { get; set; }

        /// <summary>True when the anchorable sits in a pane of its own floating window.</summary>
        public bool IsFloating => Parent is LayoutAnchorablePane { Parent: LayoutRoot };

        /// <summary>Hiding takes the anchorable out of its pane without closing it; showing puts it back.</summary>
        public bool IsVisible
        {
            get => Parent != null;
            set
            {
                if (value && Parent == null && hiddenFrom is LayoutAnchorablePane { Root: not null } pane)
                    pane.Children.Add(this);
                else if (!value && Parent != null)
                {
                    hiddenFrom = Parent;
                    Parent.RemoveChild(this);
                }
                OnPropertyChanged();
            }
        }

        /// <summary>Moves the anchorable into a floating window placed at FloatingLeft/Top/Width/Height.</summary>
        public void Float()
        {
            var root = Root;
            if (root == null || IsFloating)
                return;
            var pane = new LayoutAnchorablePane();
            pane.Children.Add(this);
            root.FloatingPanes.Add(pane);
        }

        /// <summary>Adds the anchorable to the manager's first docked tool pane, or to a new pane at the side
        /// the strategy names (Left/Top: before the other panels, otherwise after them).</summary>
        public void AddToLayout(DockingManager manager, AnchorableShowStrategy strategy)
        {
            var root = manager.Layout;
            var pane = root.RootPanel.Descendents().OfType<LayoutAnchorablePane>().FirstOrDefault();
            if (pane == null)
            {
                pane = new LayoutAnchorablePane();
                if ((strategy & (AnchorableShowStrategy.Left | AnchorableShowStrategy.Top)) != 0)
                    root.RootPanel.Children.Insert(0, pane);
                else
                    root.RootPanel.Children.Add(pane);
            }
            pane.Children.Add(this);
        }
    }
}
