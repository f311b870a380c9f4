/*
 * Routes the drag events of one attached element to a single IDropProcessor per drag, kept in a
 * field across DragEnter, DragOver, DragLeave and Drop. The processor is made on entry, or later
 * when a DragOver or Drop arrives without one. It is discarded on leave, on drop, on failure and
 * on Shutdown. An exception in DragEnter, DragOver or Drop is caught and passed to SetError
 * instead of escaping the drag.
 */
using System;
using System.Windows;

namespace Zenlavik.WPF
{
    /// <summary>
    /// Takes the drag events of a view and hands each drag to the drop processor that GenerateDropProcessor
    /// makes for its data.
    /// </summary>
    public abstract class DropHandlerBase : IDropHandler
    {
        private UIElement element;
        private IDropProcessor processor;

        public abstract void SetError(Exception ex);

        public void Attach(UIElement element)
        {
            this.element = element;
            // Without AllowDrop the element raises no drag events at all.
            element.AllowDrop = true;
            element.DragEnter += DragEnter;
            element.DragOver += DragOver;
            element.DragLeave += DragLeave;
            element.Drop += Drop;
        }

        public virtual void Shutdown()
        {
            if (element != null)
            {
                element.DragEnter -= DragEnter;
                element.DragOver -= DragOver;
                element.DragLeave -= DragLeave;
                element.Drop -= Drop;
                element = null;
            }
            processor = null;
        }

        protected virtual IDropProcessor GenerateDropProcessor(object sender, DragEventArgs e)
        {
            return new DoNothingDropProcessor();
        }

        public virtual void DragEnter(object sender, DragEventArgs e)
        {
            try
            {
                // A processor left from an earlier drag that never got a DragLeave is closed
                // first, so its adorners are removed.
                processor?.DragLeave(sender, e);
                processor = GenerateDropProcessor(sender, e);
                processor.DragOver(sender, e);
            }
            catch (Exception ex)
            {
                processor = null;
                SetError(ex);
            }
            // Marking the event handled stops it from bubbling to outer elements that could handle
            // the same drag again.
            e.Handled = true;
        }

        public virtual void DragOver(object sender, DragEventArgs e)
        {
            try
            {
                // A missing or failed processor is rebuilt on the next DragOver, so one error does
                // not end handling of the rest of the drag.
                processor ??= GenerateDropProcessor(sender, e);
                processor.DragOver(sender, e);
            }
            catch (Exception ex)
            {
                processor = null;
                SetError(ex);
            }
            e.Handled = true;
        }

        public virtual void DragLeave(object sender, DragEventArgs e)
        {
            processor?.DragLeave(sender, e);
            processor = null;
        }

        public virtual void Drop(object sender, DragEventArgs e)
        {
            try
            {
                (processor ?? GenerateDropProcessor(sender, e)).Drop(sender, e);
            }
            catch (Exception ex)
            {
                SetError(ex);
            }
            // Cleared even after an error, so the next drag starts with a new processor.
            processor = null;
            e.Handled = true;
        }
    }
}
