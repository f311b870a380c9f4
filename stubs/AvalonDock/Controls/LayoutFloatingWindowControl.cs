// Stand-in for AvalonDock's LayoutFloatingWindowControl (Xceed.Wpf.AvalonDock.Controls), which is not served
// here: the window that shows a floating pane. Closing it closes the contents of its pane.
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Xceed.Wpf.AvalonDock.Layout;

namespace Xceed.Wpf.AvalonDock.Controls
{
    /// <summary>
    /// In AvalonDock this class is abstract and has a subclass for each kind of floating window;
    /// this stub is one concrete window that holds a single anchorable pane.
    /// </summary>
    public class LayoutFloatingWindowControl : Window
    {
        private readonly LayoutAnchorablePane pane;
        private bool closingByManager;

        internal LayoutFloatingWindowControl(LayoutAnchorablePane pane)
        {
            this.pane = pane;
            ShowInTaskbar = false;
            var first = pane.Children.First();
            Title = first.Title;
            Width = first.FloatingWidth > 0 ? first.FloatingWidth : 300;
            Height = first.FloatingHeight > 0 ? first.FloatingHeight : 300;
            if (first.FloatingLeft != 0 || first.FloatingTop != 0)
            {
                WindowStartupLocation = WindowStartupLocation.Manual;
                Left = first.FloatingLeft;
                Top = first.FloatingTop;
            }
            else
            {
                WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            LocationChanged += (s, e) => KeepPlacement();
            SizeChanged += (s, e) => KeepPlacement();
        }

        private void KeepPlacement()
        {
            foreach (var anchorable in pane.Children)
            {
                anchorable.FloatingLeft = Left;
                anchorable.FloatingTop = Top;
                anchorable.FloatingWidth = ActualWidth;
                anchorable.FloatingHeight = ActualHeight;
            }
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            if (closingByManager)
                return;
            // the manager closes the window once its pane is empty
            e.Cancel = true;
            foreach (var anchorable in pane.Children.ToList())
                anchorable.Close();
        }

        internal void CloseByManager()
        {
            closingByManager = true;
            Content = null;
            Close();
        }
    }
}
