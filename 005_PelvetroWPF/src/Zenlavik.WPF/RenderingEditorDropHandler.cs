/*
 * Handles drops on the rendering editor. The handler inspects the dragged data formats and creates
 * one processor per drag. Each processor finds the canvas named "renderingCanvas" under the sender
 * and adds a feedback adorner in its constructor. On drop, each processor applies its change to
 * the shared editor content: moving the highlighted object, retargeting a connector or adding a
 * line. The adorner pen thickness is the reciprocal of the content's DScale; for example, a DScale
 * of 2 gives a thickness of 0.5.
 */
using System;
using System.Windows;
using Zenlavik.Core;
using Zenlavik.DataController;
using Zenlavik.Engine;
using Zenlavik.VisualDisplay;

namespace Zenlavik.WPF
{
    public class MathDispObjDropProcessor : DropProcessorBase
    {
        /// <summary>
        /// The drag entry point in canvas coordinates, kept so that Drop can compute the move
        /// distance.
        /// </summary>
        private Point startPosition; 
        private readonly UIElement element;
        private readonly RenderingEditorContent data;
        private readonly bool isMoveable;
        private readonly RectangleDragAdorner adorner;

        public MathDispObjDropProcessor(UIElement element, DragEventArgs e, RenderingEditorContent data)
        {
            this.element = ((FrameworkElement) element).FindName("renderingCanvas") as UIElement;
            this.data = data;
            startPosition = e.GetPosition(this.element);
            var source = e.Data.GetData(PelvetroClipboard.FormatName(PelvetroClipboardFormat.MyMathDispObj)) as MathDispObj;
            Rect rect = source.GetDispRect();
            // Not moveable when the source has no offset object and is the only member of its
            // parent group without one. For example, in a group of three where only the source
            // lacks an offset object, moving is refused.
            isMoveable = !(HasSingleDisconnectedElement(source) && source.OffsetObj == null);
            if (isMoveable)
            {
                // The rectangle adorner is created only for moveable sources, so the adorner stays
                // null otherwise and DragOver never touches it.
                adorner = new RectangleDragAdorner(this.element, startPosition, rect, false)
                {
                    PenThickness = 1.0/data.DScale
                };

                adorners.Add(adorner);
            }
        }

        public override void DragOver(object sender, DragEventArgs e)
        {
            if (isMoveable)
            {
                // The raw pointer position passes through the adorner's GetCurrentPoint before
                // being stored as the rectangle's position.
                adorner.CurrentPosition = adorner.GetCurrentPoint(e.GetPosition(element));
            }
            base.DragOver(sender, e);
            // The effect is set after the base call, and for a fixed object it reports None on
            // every drag-over.
            e.Effects = isMoveable ? DragDropEffects.Move : DragDropEffects.None;
        }

        public override void Drop(object sender, DragEventArgs e)
        {
            Point movePoint = e.GetPosition(element);
            // The highlight is offset by the pointer delta. A start of (10,20) and a drop at
            // (15,18) give an offset of (5,-2).
            data.OffsetHighlight(movePoint.X - startPosition.X, movePoint.Y - startPosition.Y);

            base.Drop(sender, e);
            e.Effects = isMoveable ? DragDropEffects.Move : DragDropEffects.None;
        }

        // true when exactly one member of the parent group has no offset object.
        private bool HasSingleDisconnectedElement(MathDispObj mathDisplay)
        {
            if (mathDisplay.ParentObj is MathGroupObj parent)
            {
                int count = 0;
                foreach (MathDispObj disp in parent)
                {
                    if (disp.OffsetObj == null)
                    {
                        count++;
                    }
                }
                if (count == 1)
                    return true;
            }
            return false;
        }
    }

    public class MyConnectDropProcessor : DropProcessorBase
    {
        private readonly UIElement element;
        private readonly RenderingEditorContent data;
        public MyConnectDropProcessor(UIElement element, DragEventArgs e, RenderingEditorContent data)
        {
            this.element = ((FrameworkElement) element).FindName("renderingCanvas") as UIElement;
            this.data = data;
            var source = e.Data.GetData(PelvetroClipboard.FormatName(PelvetroClipboardFormat.MyConnect)) as MathDispObj;
            var offset = data.GetGroupOffset();
            // The line starts at the source's MyOffsetCorner, with its own X and Y offsets removed
            // and the group offset added.
            var startPt = new Point(source.GetCornerX(source.MyOffsetCorner)-source.XOffset + offset.X, source.GetCornerY(source.MyOffsetCorner)-source.YOffset + offset.Y);
            var endPt = e.GetPosition(this.element);
            // The end point gets the same group offset so that both ends share one space. Drop
            // passes the raw drop position, without that offset.
            endPt.X += offset.X;
            endPt.Y += offset.Y;
            var adorner = new LineDragConnectAdorner(this.element, startPt, endPt)
            {
                PenThickness = 1.0/data.DScale
            };
            adorners.Add(adorner);
        }

        public override void Drop(object sender, DragEventArgs e)
        {
            Point dropPosition = e.GetPosition(element);
            data.UpdateMyConnect(dropPosition);
            base.Drop(sender, e);
            e.Effects = DragDropEffects.Move;
        }
    }

    public class RefConnectDropProcessor : DropProcessorBase
    {
        private readonly UIElement element;
        private readonly RenderingEditorContent data;
        public RefConnectDropProcessor(UIElement element, DragEventArgs e, RenderingEditorContent data)
        {
            this.element = ((FrameworkElement) element).FindName("renderingCanvas") as UIElement;
            this.data = data;
            var source = e.Data.GetData(PelvetroClipboard.FormatName(PelvetroClipboardFormat.RefConnect)) as MathDispObj;
            var offset = data.GetGroupOffset();
            // Unlike MyConnect, the start is the corner itself plus the group offset; the source's
            // own offsets are not subtracted.
            var startPt = new Point(source.GetCornerX(source.MyOffsetCorner) + offset.X, source.GetCornerY(source.MyOffsetCorner) + offset.Y);
            var endPt = e.GetPosition(this.element);
            endPt.X += offset.X;
            endPt.Y += offset.Y;
            var adorner = new LineDragConnectAdorner(this.element, startPt, endPt)
            {
                PenThickness = 1.0/data.DScale,
            };
            adorners.Add(adorner);
        }

        public override void Drop(object sender, DragEventArgs e)
        {
            Point dropPosition = e.GetPosition(element);
            data.UpdateRefConnect(dropPosition);
            base.Drop(sender, e);
            e.Effects = DragDropEffects.Move;
        }
    }

    public class AddLineDropProcessor : DropProcessorBase
    {
        private readonly UIElement canvasElement;
        private readonly RenderingEditorContent data;
        public AddLineDropProcessor(UIElement element, DragEventArgs e, RenderingEditorContent data)
        {
            canvasElement = ((FrameworkElement) element).FindName("renderingCanvas") as UIElement;
            this.data = data;
            var start = e.GetPosition(canvasElement);

            // Start and end are the same point, so the line begins with zero length at the drag
            // entry point.
            var adorner = new LineDragConnectAdorner(canvasElement, start, start)
            {
                PenThickness = 1.0/data.DScale
            };
            adorners.Add(adorner);
        }

        public override void Drop(object sender, DragEventArgs e)
        {
            // The line's start comes from the dragged data placed by the drag source. It is not
            // the point where the drag entered this canvas.
            var startPosition = (Point) e.Data.GetData(PelvetroClipboard.FormatName(PelvetroClipboardFormat.AddLine));
            var dropPosition = e.GetPosition(canvasElement);

            // The base drop runs before the line is added, the reverse of the order used by the
            // other processors.
            base.Drop(sender, e);
            data.AddLine(startPosition, dropPosition);
        }
    }

    public class RenderingEditorDropHandler : DropHandlerBase
    {
        RenderingEditorContent data;

        public RenderingEditorDropHandler(RenderingEditorContent data)
        {
            this.data = data;
        }

        public override void Shutdown()
        {
            data = null;
            base.Shutdown();
        }

        protected override IDropProcessor GenerateDropProcessor(object sender, DragEventArgs e)
        {
            // Formats are checked in a fixed order and the first one present wins. Data with none
            // of the four formats goes to the base handler.
            if (e.Data.GetDataPresent(PelvetroClipboard.FormatName(PelvetroClipboardFormat.MyMathDispObj)))
            {
                return new MathDispObjDropProcessor((UIElement) sender, e, data);
            }
            else if (e.Data.GetDataPresent(PelvetroClipboard.FormatName(PelvetroClipboardFormat.MyConnect)))
            {
                return new MyConnectDropProcessor((UIElement) sender, e, data);
            }
            else if (e.Data.GetDataPresent(PelvetroClipboard.FormatName(PelvetroClipboardFormat.RefConnect)))
            {
                return new RefConnectDropProcessor((UIElement) sender, e, data);
            }
            else if (e.Data.GetDataPresent(PelvetroClipboard.FormatName(PelvetroClipboardFormat.AddLine)))
            {
                return new AddLineDropProcessor((UIElement) sender, e, data);
            }

            return base.GenerateDropProcessor(sender, e);
        }

        /// <summary>
        /// Errors are passed to the content's data provider, which must implement
        /// IObjectDataProvider for the cast to succeed.
        /// </summary>
        public override void SetError(Exception ex)
        {
            ((IObjectDataProvider) data.DataProvider).SubmitException(ex);
        }
    }
}
