using System.Windows;

namespace Zenlavik.WPF
{
    /// <summary>
    /// A view model's handler of drops; it is attached to its view when the view model connects.
    /// </summary>
    public interface IDropHandler
    {
        /// <summary>
        /// Called with the view's element when the view model connects; Shutdown is the matching
        /// call when it no longer handles drops.
        /// </summary>
        void Attach(UIElement element);
        void Shutdown();
    }

    /// <summary>
    /// Handles one drag over a view, from the moment it enters until it is dropped or leaves.
    /// </summary>
    public interface IDropProcessor
    {
        void DragOver(object sender, DragEventArgs e);
        void DragLeave(object sender, DragEventArgs e);
        void Drop(object sender, DragEventArgs e);
    }
}
