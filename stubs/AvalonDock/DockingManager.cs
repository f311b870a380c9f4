// Stand-in for AvalonDock's DockingManager (Xceed.Wpf.AvalonDock), which is not served here. It shows its
// LayoutRoot plainly: each LayoutPanel as a grid of its children with splitters between them, each pane as a
// tab control of its documents or anchorables (with a close button), floating panes in windows of their own.
// Docking by drag and drop and auto-hide are not rebuilt.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using Xceed.Wpf.AvalonDock.Controls;
using Xceed.Wpf.AvalonDock.Layout;

namespace Xceed.Wpf.AvalonDock
{
    /// <summary>
    /// This stub lacks the Most and Right members that AvalonDock's AnchorableShowStrategy has.
    /// </summary>
    [Flags]
    public enum AnchorableShowStrategy
    {
        Left = 0x02,
        Top = 0x10,
        Bottom = 0x20
    }

    public class DocumentClosingEventArgs : CancelEventArgs
    {
        public DocumentClosingEventArgs(LayoutDocument document)
        {
            Document = document;
        }

        public LayoutDocument Document { get; }
    }

    [ContentProperty(nameof(Layout))]
    public class DockingManager : ContentControl
    {
        private static readonly BooleanToVisibilityConverter visibilityConverter = new BooleanToVisibilityConverter();
        private readonly Dictionary<ILayoutContainer, TabControl> paneViews = new Dictionary<ILayoutContainer, TabControl>();
        private readonly Dictionary<LayoutContent, TabItem> tabs = new Dictionary<LayoutContent, TabItem>();
        private readonly Dictionary<LayoutAnchorablePane, LayoutFloatingWindowControl> floatingWindows =
            new Dictionary<LayoutAnchorablePane, LayoutFloatingWindowControl>();
        private LayoutRoot layout;
        private bool refreshing;
        private bool refreshPending;

        public DockingManager()
        {
            Layout = new LayoutRoot();
        }

        /// <summary>
        /// AvalonDock also raises DocumentClosed after a document has closed; this stub has no such
        /// event.
        /// </summary>
        public event EventHandler<DocumentClosingEventArgs> DocumentClosing;

        public LayoutRoot Layout
        {
            get => layout;
            set
            {
                if (layout != null)
                    layout.Manager = null;
                layout = value ?? new LayoutRoot();
                layout.Manager = this;
                Refresh();
            }
        }

        public IEnumerable<LayoutFloatingWindowControl> FloatingWindows => floatingWindows.Values.ToList();

        /// <summary>Shows the layout anew after a change of its structure, keeping the views of what stays.</summary>
        internal void Refresh()
        {
            if (refreshing)
            {
                refreshPending = true;
                return;
            }
            refreshing = true;
            try
            {
                do
                {
                    refreshPending = false;
                    var elements = new HashSet<ILayoutElement>(layout.Descendents());
                    foreach (var content in tabs.Keys.Where(c => !elements.Contains(c)).ToList())
                        DropTab(content);
                    foreach (var pane in paneViews.Keys.Where(p => !elements.Contains(p)).ToList())
                    {
                        Detach(paneViews[pane]);
                        paneViews.Remove(pane);
                    }
                    foreach (var pane in floatingWindows.Keys.Where(p => !elements.Contains(p) || !p.Children.Any()).ToList())
                    {
                        floatingWindows[pane].CloseByManager();
                        floatingWindows.Remove(pane);
                    }
                    Content = BuildPanel(layout.RootPanel);
                    foreach (var pane in layout.FloatingPanes.ToList())
                        ShowFloating(pane);
                }
                while (refreshPending);
            }
            finally
            {
                refreshing = false;
            }
        }

        private FrameworkElement BuildPanel(LayoutPanel panel)
        {
            var grid = new Grid();
            var horizontal = panel.Orientation == Orientation.Horizontal;
            // an empty tool pane takes no room
            var children = panel.Children.Where(c => c is not LayoutAnchorablePane { Children.Count: 0 }).ToList();
            for (var i = 0; i < children.Count; i++)
            {
                if (i > 0)
                {
                    var splitter = new GridSplitter
                    {
                        HorizontalAlignment = HorizontalAlignment.Stretch,
                        VerticalAlignment = VerticalAlignment.Stretch,
                        ResizeBehavior = GridResizeBehavior.PreviousAndNext
                    };
                    splitter.DragCompleted += (s, e) => KeepSizes(grid, children);
                    AddToGrid(grid, splitter, GridLength.Auto, horizontal);
                    if (horizontal)
                        splitter.Width = 5;
                    else
                        splitter.Height = 5;
                }
                var child = (LayoutElement)children[i];
                var view = child is LayoutPanel childPanel ? BuildPanel(childPanel) : PaneView((ILayoutContainer)child);
                Detach(view);
                AddToGrid(grid, view, new GridLength(child.DockSize, GridUnitType.Star), horizontal);
            }
            return grid;
        }

        private static void AddToGrid(Grid grid, FrameworkElement view, GridLength size, bool horizontal)
        {
            if (horizontal)
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = size });
                Grid.SetColumn(view, grid.ColumnDefinitions.Count - 1);
            }
            else
            {
                grid.RowDefinitions.Add(new RowDefinition { Height = size });
                Grid.SetRow(view, grid.RowDefinitions.Count - 1);
            }
            grid.Children.Add(view);
        }

        private static void KeepSizes(Grid grid, List<ILayoutPanelElement> children)
        {
            for (var i = 0; i < children.Count; i++)
                ((LayoutElement)children[i]).DockSize = grid.ColumnDefinitions.Count > 0
                    ? grid.ColumnDefinitions[2 * i].ActualWidth
                    : grid.RowDefinitions[2 * i].ActualHeight;
        }

        private TabControl PaneView(ILayoutContainer pane)
        {
            if (!paneViews.TryGetValue(pane, out var tabControl))
            {
                tabControl = new TabControl();
                if (pane is LayoutAnchorablePane)
                    tabControl.TabStripPlacement = Dock.Bottom;
                tabControl.GotKeyboardFocus += (s, e) => ActivateSelected(tabControl);
                tabControl.PreviewMouseLeftButtonDown += (s, e) => ActivateSelected(tabControl);
                paneViews[pane] = tabControl;
            }
            var contents = pane.Children.OfType<LayoutContent>().ToList();
            for (var i = 0; i < contents.Count; i++)
            {
                var tab = Tab(contents[i]);
                if (tabControl.Items.IndexOf(tab) == i)
                    continue;
                (tab.Parent as ItemsControl)?.Items.Remove(tab);
                tabControl.Items.Insert(i, tab);
            }
            while (tabControl.Items.Count > contents.Count)
                tabControl.Items.RemoveAt(contents.Count);
            return tabControl;
        }

        // a pick or the keyboard inside a pane activates its document; a tool pane is activated by its tab or by the
        // program, so a pick in it (a clipboard item, a command) leaves the document that is being edited the active one
        private void ActivateSelected(TabControl tabControl)
        {
            if (!refreshing && tabControl.SelectedItem is TabItem { Tag: LayoutDocument content })
                content.IsActive = true;
        }

        private TabItem Tab(LayoutContent content)
        {
            if (tabs.TryGetValue(content, out var tab))
                return tab;
            var title = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
            title.SetBinding(TextBlock.TextProperty, new Binding(nameof(LayoutContent.Title)) { Source = content });
            var closeButton = new Button
            {
                Content = "\u00D7",
                Margin = new Thickness(4, 0, 0, 0),
                Padding = new Thickness(2, 0, 2, 0),
                BorderThickness = new Thickness(0),
                Background = null,
                Focusable = false
            };
            closeButton.SetBinding(VisibilityProperty,
                new Binding(nameof(LayoutContent.CanClose)) { Source = content, Converter = visibilityConverter });
            closeButton.Click += (s, e) => CloseByUser(content);
            var header = new StackPanel { Orientation = Orientation.Horizontal };
            header.Children.Add(title);
            header.Children.Add(closeButton);
            tab = new TabItem { Header = header, Tag = content };
            tab.PreviewMouseLeftButtonDown += (s, e) => content.IsActive = true;
            tab.SetBinding(ContentProperty, new Binding(nameof(LayoutContent.Content)) { Source = content });
            tab.SetBinding(ToolTipProperty, new Binding(nameof(LayoutContent.ToolTip)) { Source = content });
            tab.SetBinding(TabItem.IsSelectedProperty,
                new Binding(nameof(LayoutContent.IsSelected)) { Source = content, Mode = BindingMode.TwoWay });
            tabs[content] = tab;
            return tab;
        }

        private void DropTab(LayoutContent content)
        {
            var tab = tabs[content];
            BindingOperations.ClearAllBindings(tab);
            tab.Content = null;
            (tab.Parent as ItemsControl)?.Items.Remove(tab);
            tabs.Remove(content);
        }

        private void CloseByUser(LayoutContent content)
        {
            if (content is LayoutDocument document)
            {
                var args = new DocumentClosingEventArgs(document);
                DocumentClosing?.Invoke(this, args);
                if (args.Cancel)
                    return;
            }
            content.Close();
        }

        private void ShowFloating(LayoutAnchorablePane pane)
        {
            if (!pane.Children.Any())
            {
                layout.FloatingPanes.Remove(pane);
                return;
            }
            var view = PaneView(pane);
            if (!floatingWindows.TryGetValue(pane, out var window))
            {
                window = new LayoutFloatingWindowControl(pane);
                var owner = Window.GetWindow(this);
                if (owner != null && owner.IsVisible)
                    window.Owner = owner;
                floatingWindows[pane] = window;
            }
            if (window.Content != view)
            {
                Detach(view);
                window.Content = view;
            }
            if (!window.IsVisible)
                window.Show();
        }

        private static void Detach(FrameworkElement view)
        {
            switch (view.Parent)
            {
                case Panel panel:
                    panel.Children.Remove(view);
                    break;
                case ContentControl control:
                    control.Content = null;
                    break;
            }
        }
    }
}
