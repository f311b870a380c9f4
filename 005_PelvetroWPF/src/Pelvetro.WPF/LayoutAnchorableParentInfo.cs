using Xceed.Wpf.AvalonDock.Layout;

namespace Pelvetro.WPF
{
    /// <summary>
    /// Where a tool window was when it closed (its pane, or its floating bounds), so it reopens in the same place.
    /// </summary>
    public class LayoutAnchorableParentInfo
    {
        public ILayoutContainer ParentPane { get; }
        public bool IsFloating { get; }
        public double FloatingTop { get; }
        public double FloatingLeft { get; }
        public double FloatingWidth { get; }
        public double FloatingHeight { get; }

        public LayoutAnchorableParentInfo(LayoutAnchorable anchorable)
        {
            ParentPane = anchorable.Parent;
            IsFloating = anchorable.IsFloating;
            FloatingTop = anchorable.FloatingTop;
            FloatingLeft = anchorable.FloatingLeft;
            FloatingWidth = anchorable.FloatingWidth;
            FloatingHeight = anchorable.FloatingHeight;
        }
    }
}
