using System.Windows;
using System.Windows.Input;

namespace Zenlavik.WPF
{
    /// <summary>
    /// A view model's source of drag operations; it is attached to its view when the view model connects.
    /// </summary>
    public interface IDragSource
    {
        void Attach(UIElement element);
        void Shutdown();
    }

    /// <summary>
    /// A mouse press held back while a drag may start; it is passed on when the mouse comes up without a drag.
    /// </summary>
    public interface ISuppressedClick
    {
        object Sender { get; }
        MouseButtonEventArgs E { get; }
    }

    /// <summary>
    /// Sender and args are set only by the constructor, so the held press stays unchanged until it
    /// is passed on.
    /// </summary>
    public class SuppresssedClick : ISuppressedClick
    {
        public object Sender { get; private set; }
        public MouseButtonEventArgs E { get; private set; }

        public SuppresssedClick(object sender, MouseButtonEventArgs e)
        {
            Sender = sender;
            E = e;
        }
    }

    /// <summary>
    /// A tree item that can be dragged.
    /// </summary>
    public interface IDraggable
    {
        bool CanDrag(Point point);
        IDataObject GetData();
    }

    /// <summary>
    /// A tree item that can take dropped data at a relative position and index.
    /// </summary>
    public interface IDropTarget
    {
        /// <summary>
        /// Asked with the exact position and index a drop would use, so a target can refuse one
        /// position while accepting another.
        /// </summary>
        bool CanAccept(IDataObject data, RelativeInsertPosition relativeInsertPosition, int insertIndex);
    }

    /// <summary>
    /// Where a drop lands relative to the tree item under the mouse.
    /// </summary>
    public enum RelativeInsertPosition
    {
        BeforeTargetItem,
        AfterTargetItem,
        TargetItemCenter
    }
}
