/*
 * RenderingEditorDropHandler picks a drop processor by checking, in a fixed order, which Pelvetro
 * clipboard format the dragged data carries. The checks run MathDispObj, then Connect, RefConnect
 * and AddLine, and fall back to the base class otherwise. Each processor finds the canvas named
 * RenderingCanvasName inside the sender, measures positions against it, and adds an adorner to the
 * base class's adorners list for visual feedback. Pen thickness is set to 1 / DScale, so a DScale
 * of 2 gives 0.5. On Drop, each processor passes the final position to a RenderingEditorContent
 * method that applies the edit. Errors are forwarded to the content's DataProvider.
 */
using Pelvetro.DataController;
using System;
using System.Windows;
using Pelvetro.VisualDisplay;

namespace Pelvetro.WPF
{
    //----------------------------------------------------------------------------
    // Rendering editor `drop' handling classes.
    //----------------------------------------------------------------------------
    public class MathDispObjDropProcessor : DropProcessorBase
    {
        //------------------------------------------------------------------------
        // Fields.
        //------------------------------------------------------------------------
        private Point startPosition;
        /// <summary>
        /// This holds the named canvas found inside the sender, not the sender itself; start, drag
        /// and drop positions are all measured against it.
        /// </summary>
        private readonly UIElement element;
        private readonly RenderingEditorContent data;
        /// <summary>
        /// Decided once in the constructor; it controls both whether an adorner exists and which
        /// drag effect is reported.
        /// </summary>
        private readonly bool isMoveable;
        /// <summary>
        /// Stays null when the object is not moveable, which is why DragOver checks isMoveable
        /// before touching it.
        /// </summary>
        private readonly RectangleDragAdorner adorner;

        //------------------------------------------------------------------------
        // Constructor.
        //------------------------------------------------------------------------
        public MathDispObjDropProcessor(UIElement element, DragEventArgs e, RenderingEditorContent data)
        {
            // The as-casts yield null if the sender is not a FrameworkElement or the name does not
            // resolve to a UIElement.
            this.element = (element as FrameworkElement).FindName(RenderingEditorDragSource.RenderingCanvasName) as UIElement;
            this.data = data;

            // Saved so Drop can compute how far the pointer moved between the start of the drag
            // and the drop.
            startPosition = e.GetPosition(this.element);

            // The dragged object is read back under the same MathDispObj format key that selected
            // this processor in GenerateDropProcessor.
            MathDispObj mathDisplay = e.Data.GetData(PelvetroClipboard.FormatName(PelvetroClipboardFormat.MathDispObj)) as MathDispObj;
            // The object's display rectangle becomes the adorner's outline.
            Rect positionRect = mathDisplay.GetDispRect();

            // The object is not moveable only when it is the only child in its group without an
            // OffsetObj and it has no OffsetObj itself. For example, in a group of three where two
            // children have OffsetObj and this one does not, the count is 1 and OffsetObj is null,
            // so isMoveable is false. If this object had the OffsetObj instead, it would stay
            // moveable.
            isMoveable = !HasSingleDisconnectedElement(mathDisplay) || mathDisplay.OffsetObj != null;
            if (isMoveable)
            {

                // The rectangle adorner starts at the drag start point with the object's display
                // rectangle. The 1 / DScale pen keeps the outline thickness inversely tied to the
                // editor scale.
                adorner = new RectangleDragAdorner(this.element, startPosition, positionRect, false)
                {
                    PenThickness = 1.0 / data.DScale
                };
                // Adding the adorner to the base class's list is what makes it shown and later
                // removed by the base drag handling.
                adorners.Add(adorner);
            }
        }

        //------------------------------------------------------------------------
        // Public methods.
        //------------------------------------------------------------------------
        public override void DragOver(object sender, DragEventArgs e)
        {
            // Moves the rectangle outline to follow the pointer, converted through the adorner's
            // own GetCurrentPoint.
            if (isMoveable)
                adorner.CurrentPosition = adorner.GetCurrentPoint(e.GetPosition(element));

            base.DragOver(sender, e);
            // Assigned after the base call, so this is the effect left on e. A non-moveable object
            // reports None while dragging.
            e.Effects = isMoveable ? DragDropEffects.Move : DragDropEffects.None;
        }

        public override void Drop(object sender, DragEventArgs e)
        {
            Point dropPosition = e.GetPosition(element);
            // Passes the pointer's displacement in canvas coordinates. For example, a start at
            // (10,20) and a drop at (35,15) gives OffsetHighlight(25, -5).
            data.OffsetHighlight(dropPosition.X - startPosition.X, dropPosition.Y - startPosition.Y);
            base.Drop(sender, e);

            e.Effects = isMoveable ? DragDropEffects.Move : DragDropEffects.None;
        }

        //------------------------------------------------------------------------
        // Private methods.
        //------------------------------------------------------------------------
        private bool HasSingleDisconnectedElement(MathDispObj mathDisplay)
        {
            // The is-pattern is false when the parent is null or not a MathGroupObj, so the method
            // returns false in that case.
            if (mathDisplay.ParentObj is MathGroupObj parentGroup)
            {
                int disconnectedCount = 0;
                // Counts every child of the parent group, including the dragged object, whose
                // OffsetObj is null.
                foreach (MathDispObj child in parentGroup)
                    if (child.OffsetObj == null)
                        disconnectedCount++;
                // Returns true only for an exact count of 1; zero, or two or more, returns false.
                if (disconnectedCount == 1)
                    return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Handles dragging an object's own connect point. It draws a line from the object's offset
    /// corner, shifted back by its XOffset and YOffset, to the pointer.
    /// </summary>
    public class MyConnectDropProcessor : DropProcessorBase
    {
        //------------------------------------------------------------------------
        // Fields.
        //------------------------------------------------------------------------
        private readonly UIElement element;
        private readonly RenderingEditorContent data;

        //------------------------------------------------------------------------
        // Constructors.
        //------------------------------------------------------------------------
        public MyConnectDropProcessor(UIElement element, DragEventArgs e, RenderingEditorContent data)
        {
            this.element = (element as FrameworkElement).FindName(RenderingEditorDragSource.RenderingCanvasName) as UIElement;
            this.data = data;

            MathDispObj mathDisplayObj = e.Data.GetData(PelvetroClipboard.FormatName(PelvetroClipboardFormat.Connect)) as MathDispObj;
            Point groupOffset = data.GetGroupOffset();
            // The start point is the corner position minus the object's offset plus the group
            // offset. For example, a corner X of 50, XOffset of 10 and group offset X of 5 gives
            // 45.
            Point startPoint = new Point
            {
                X = mathDisplayObj.GetCornerX(mathDisplayObj.MyOffsetCorner) - mathDisplayObj.XOffset + groupOffset.X,
                Y = mathDisplayObj.GetCornerY(mathDisplayObj.MyOffsetCorner) - mathDisplayObj.YOffset + groupOffset.Y
            };
            Point currentPoint = e.GetPosition(this.element);
            // The pointer gets the same group offset as the start point, so both ends of the line
            // are in one frame.
            currentPoint.X += groupOffset.X;
            currentPoint.Y += groupOffset.Y;
            var adorner = new LineDragConnectAdorner(this.element, startPoint, currentPoint)
            {
                PenThickness = 1.0 / data.DScale
            };
            adorners.Add(adorner);
        }

        //------------------------------------------------------------------------
        // Public methods.
        //------------------------------------------------------------------------
        public override void Drop(object sender, DragEventArgs e)
        {
            Point dropPosition = e.GetPosition(element);
            // The drop point goes to UpdateMyConnect in canvas coordinates, without the group
            // offset that was added for the adorner.
            data.UpdateMyConnect(dropPosition);
            base.Drop(sender, e);

            // This processor always reports Move on drop.
            e.Effects = DragDropEffects.Move;
        }
    }
    /// <summary>
    /// Handles dragging a reference connect point. It matches MyConnectDropProcessor except that
    /// the line's start point does not subtract XOffset and YOffset.
    /// </summary>
    public class RefConnectDropProcessor : DropProcessorBase
    {
        //------------------------------------------------------------------------
        // Fields.
        //------------------------------------------------------------------------
        private readonly UIElement element;
        private readonly RenderingEditorContent data;

        //------------------------------------------------------------------------
        // Constructors.
        //------------------------------------------------------------------------
        public RefConnectDropProcessor(UIElement element, DragEventArgs e, RenderingEditorContent data)
        {
            this.element = (element as FrameworkElement).FindName(RenderingEditorDragSource.RenderingCanvasName) as UIElement;
            this.data = data;

            MathDispObj mathDisplayObj = e.Data.GetData(PelvetroClipboard.FormatName(PelvetroClipboardFormat.RefConnect)) as MathDispObj;
            Point groupOffset = data.GetGroupOffset();
            // For example, a corner X of 50 and a group offset X of 5 gives a start X of 55.
            Point startPoint = new Point
            {
                X = mathDisplayObj.GetCornerX(mathDisplayObj.MyOffsetCorner) + groupOffset.X,
                Y = mathDisplayObj.GetCornerY(mathDisplayObj.MyOffsetCorner) + groupOffset.Y
            };
            Point currentPoint = e.GetPosition(this.element);
            currentPoint.X += groupOffset.X;
            currentPoint.Y += groupOffset.Y;
            var adorner = new LineDragConnectAdorner(this.element, startPoint, currentPoint)
            {
                PenThickness = 1.0 / data.DScale
            };
            adorners.Add(adorner);
        }

        //------------------------------------------------------------------------
        // Public methods.
        //------------------------------------------------------------------------
        public override void Drop(object sender, DragEventArgs e)
        {
            Point dropPosition = e.GetPosition(element);
            // UpdateRefConnect receives the raw canvas drop position, as UpdateMyConnect does in
            // the previous processor.
            data.UpdateRefConnect(dropPosition);
            base.Drop(sender, e);

            e.Effects = DragDropEffects.Move;
        }
    }
    /// <summary>
    /// Handles drawing a new line. The adorner starts as a zero-length line at the pointer's
    /// position on the canvas when the processor is created.
    /// </summary>
    public class AddLineDropProcessor : DropProcessorBase
    {
        //------------------------------------------------------------------------
        // Fields.
        //------------------------------------------------------------------------
        private readonly UIElement canvasElement;
        readonly RenderingEditorContent data;

        //------------------------------------------------------------------------
        // Constructor.
        //------------------------------------------------------------------------
        public AddLineDropProcessor(UIElement element, DragEventArgs e, RenderingEditorContent data)
        {
            this.canvasElement = (element as FrameworkElement).FindName(RenderingEditorDragSource.RenderingCanvasName) as UIElement;
            this.data = data;

            Point startPoint = e.GetPosition(canvasElement);
            var adorner = new LineDragConnectAdorner(canvasElement, startPoint, startPoint)
            {
                PenThickness = 1.0 / data.DScale
            };
            adorners.Add(adorner);
        }

        //------------------------------------------------------------------------
        // Public methods.
        //------------------------------------------------------------------------
        public override void Drop(object sender, DragEventArgs e)
        {
            // The start point is read from the data object, not from startPoint in the
            // constructor. The unboxing cast throws unless the stored value is a Point.
            Point start = (Point)e.Data.GetData(PelvetroClipboard.FormatName(PelvetroClipboardFormat.AddLine));
            Point dropPosition = e.GetPosition(canvasElement);
            // Here base.Drop runs before the content is changed, whereas the other processors
            // update the content first.
            base.Drop(sender, e);

            // The new line runs from the stored start point to the drop position on the canvas.
            data.AddLine(start, dropPosition);
        }
    }

    //----------------------------------------------------------------------------
    // Drop handler for getting data from the drag & drop operation.
    //----------------------------------------------------------------------------
    public class RenderingEditorDropHandler : DropHandlerBase
    {
        //------------------------------------------------------------------------
        // Fields.
        //------------------------------------------------------------------------
        private RenderingEditorContent data;

        //------------------------------------------------------------------------
        // Constructor.
        //------------------------------------------------------------------------
        public RenderingEditorDropHandler(RenderingEditorContent data)
        {
            // This content object is passed to every processor the handler creates.
            this.data = data;
        }

        //------------------------------------------------------------------------
        // Public methods.
        //------------------------------------------------------------------------
        public override void Shutdown()
        {
            // Clearing the reference means processors created after Shutdown receive a null
            // content object.
            data = null;
            base.Shutdown();
        }

        /// <summary>
        /// The first matching format wins. For example, data carrying both MathDispObj and Connect
        /// formats is handled as a move, not a connect. The casts of sender to UIElement throw if
        /// the sender is of another type.
        /// </summary>
        protected override IDropProcessor GenerateDropProcessor(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(PelvetroClipboard.FormatName(PelvetroClipboardFormat.MathDispObj)))
                return new MathDispObjDropProcessor((UIElement)sender, e, data);
            else if (e.Data.GetDataPresent(PelvetroClipboard.FormatName(PelvetroClipboardFormat.Connect)))
                return new MyConnectDropProcessor((UIElement)sender, e, data);
            else if (e.Data.GetDataPresent(PelvetroClipboard.FormatName(PelvetroClipboardFormat.RefConnect)))
                return new RefConnectDropProcessor((UIElement)sender, e, data);
            else if (e.Data.GetDataPresent(PelvetroClipboard.FormatName(PelvetroClipboardFormat.AddLine)))
                return new AddLineDropProcessor((UIElement)sender, e, data);
            else
                return base.GenerateDropProcessor(sender, e);
        }

        public override void SetError(Exception ex)
        {
            // Errors go to the content's data provider rather than being thrown back into the
            // drag-and-drop handling.
            data.DataProvider.SubmitException(ex);
        }
    }
}
