/*
 * dragInitialized and clickSuppress are the state carried from the press, through the moves, to
 * the release. Clear resets both. A press that may start a drag keeps them set until a move starts
 * the drag or the button comes up. Attach must run before any mouse events are handled, and
 * Shutdown unhooks the handlers and clears the state.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace Zenlavik.WPF
{
    /// <summary>
    /// Starts drags from a view: a left press asks CanDrag, a move past the system drag distance starts
    /// DragDrop.DoDragDrop with the data of GetData, and a release without a drag passes a held back click on.
    /// </summary>
    public abstract class DragSourceBase : IDragSource
    {
        protected DragType dragInitialized = DragType.None;
        protected ISuppressedClick clickSuppress;

        public ClickInfo DragStartInfo { get; protected set; }
        public IInputElement VisualSource { get; protected set; }
        /// <summary>
        /// Mouse positions for the start ClickInfo and for the drag distance are both measured
        /// against this element, so an override changes both.
        /// </summary>
        public virtual UIElement CoordinateElement => VisualSource as UIElement;

        public abstract DragType CanDrag(ClickInfo info);
        public abstract IDataObject GetData(ClickInfo info);
        public abstract void Dropped(DragDropEffects dragResult);
        public abstract void SetError(Exception ex);

        public void Attach(UIElement element)
        {
            VisualSource = element;
            // Preview (tunneling) events let the press be marked handled before child controls see
            // it.
            element.PreviewMouseLeftButtonDown += PreviewMouseLeftButtonDown;
            element.PreviewMouseMove += PreviewMouseMove;
            element.PreviewMouseLeftButtonUp += PreviewMouseLeftButtonUp;
        }

        public virtual void Shutdown()
        {
            if (VisualSource is UIElement element)
            {
                element.PreviewMouseLeftButtonDown -= PreviewMouseLeftButtonDown;
                element.PreviewMouseMove -= PreviewMouseMove;
                element.PreviewMouseLeftButtonUp -= PreviewMouseLeftButtonUp;
            }
            VisualSource = null;
            Clear();
        }

        public virtual void InitializeDrag(object sender, MouseButtonEventArgs e)
        {
            DragStartInfo = new ClickInfo(e, CoordinateElement, ClickDirection.Down);
            dragInitialized = CanDrag(DragStartInfo);
            // MouseDown means the press goes through as a plain mouse down. It is treated like
            // None here, so no move will start a drag from it.
            if (dragInitialized != DragType.None && dragInitialized != DragType.MouseDown)
                clickSuppress = GetClickSuppress(sender, e);
            else
                Clear();
        }

        /// <summary>
        /// Returning null holds nothing back, so the press is not marked handled and reaches the
        /// content as usual.
        /// </summary>
        protected virtual ISuppressedClick GetClickSuppress(object sender, MouseButtonEventArgs e)
        {
            return null;
        }

        /// <summary>
        /// Called on release when a press was held back and no drag ran. The base only forgets the
        /// held press.
        /// </summary>
        protected virtual void ProcessSuppressedClick()
        {
            clickSuppress = null;
        }

        protected void Clear()
        {
            dragInitialized = DragType.None;
            clickSuppress = null;
        }

        private void PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                InitializeDrag(sender, e);
                if (clickSuppress != null)
                    e.Handled = true;
            }
            catch (Exception ex)
            {
                // A failing CanDrag or GetClickSuppress leaves no half-started drag behind.
                Clear();
                SetError(ex);
            }
        }

        private void PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // Moves are ignored unless the press set a real drag kind and the left button is still
            // down.
            if (dragInitialized == DragType.None || dragInitialized == DragType.MouseDown || e.LeftButton != MouseButtonState.Pressed)
                return;
            Point position = e.GetPosition(CoordinateElement);
            Vector moved = position - DragStartInfo.ScrolledPosition;
            // The code waits only while both axes stay under their system minimums, so moving far
            // enough along X alone starts the drag.
            if (Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance && Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance)
                return;
            try
            {
                IDataObject data = GetData(DragStartInfo);
                if (data != null)
                {
                    // Copy allows only Copy, Object allows only Move, and DragDrop or CopyCut
                    // allow both.
                    DragDropEffects allowed = dragInitialized switch
                    {
                        DragType.Copy => DragDropEffects.Copy,
                        DragType.Object => DragDropEffects.Move,
                        _ => DragDropEffects.Copy | DragDropEffects.Move
                    };
                    // The held press is forgotten before the drag, so the release that ends the
                    // drag passes no click on.
                    clickSuppress = null;
                    // DoDragDrop blocks until the drag ends, and the effect it returns goes to
                    // Dropped.
                    Dropped(DragDrop.DoDragDrop((DependencyObject)VisualSource, data, allowed));
                }
            }
            catch (Exception ex)
            {
                SetError(ex);
            }
            // Reached after a drag, after null data and after an error, so one press starts at
            // most one drag.
            Clear();
        }

        private void PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // A held press that is still set here means no drag started between press and release.
            if (clickSuppress != null)
                ProcessSuppressedClick();
            Clear();
        }
    }
}
