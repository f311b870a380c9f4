using Pelvetro;
using System;
using Pelvetro.DataController;
using Pelvetro.VisualDisplay;
using System.Windows;

namespace Pelvetro.WPF
{
    //----------------------------------------------------------------------------
    // Drag and drop `drag source' class for the rendering panel.
    //----------------------------------------------------------------------------
    public class RenderingEditorDragSource : DragSourceBase
    {
        //------------------------------------------------------------------------
        // Constants.
        //------------------------------------------------------------------------
        /// <summary>
        /// At the moment the name of the control in the WPF content that will be
        /// used as the coordinate element in the rendering panel. This name will 
        /// eventually be replaced with the editing panel dyanmically.
        /// </summary>
        public const string RenderingCanvasName = "renderingCanvas";

        //------------------------------------------------------------------------
        // Fields.
        //------------------------------------------------------------------------
        private readonly RenderingEditorContent docData;

        //------------------------------------------------------------------------
        // Properites.
        //------------------------------------------------------------------------
        public override UIElement CoordinateElement => ((FrameworkElement)(object)VisualSource).FindName(RenderingCanvasName) as UIElement;

        //------------------------------------------------------------------------
        // Constructor.
        //------------------------------------------------------------------------
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="docData">The document data behind the dragged item.</param>
        public RenderingEditorDragSource(RenderingEditorContent docData)
        {
            this.docData = docData;
        }

        //------------------------------------------------------------------------
        // Public methods.
        //------------------------------------------------------------------------
        /// <summary>
        /// Report an error condition.
        /// </summary>
        /// <param name="ex">The exception that was detected.</param>
        public override void SetError(Exception ex)
        {
            docData.SetError(ex);
        }

        /// <summary>
        /// Called to determine if a drag should begin. 
        /// </summary>
        /// <param name="info">The mouse information.</param>
        /// <returns>Drag type.</returns>
        public override DragType CanDrag(ClickInfo info)
        {
            return docData.CanDrag(info);
        }

        /// <summary>
        /// Gets the data that will be dragged.
        /// </summary>
        /// <param name="info">The mouse information.</param>
        /// <returns>The data that will be dragged.</returns>
        public override System.Windows.IDataObject GetData(ClickInfo info)
        {
            // CoordinateElement is looked up by name on each access; if it is not a
            // RenderingCanvas, the drag fails with an exception instead of using unconverted
            // coordinates.
            if (!(CoordinateElement is RenderingCanvas canvas))
                throw new Exception("Invalid canvas");
            // Every docData hit test below receives this converted point, not the scrolled panel
            // position.
            var convertedPosition = canvas.PositionInExpression(info.ScrolledPosition);

            // The mode picks the clipboard format, and the drop handler picks its drop processor
            // from that format.
            switch (docData.Mode)
            {
                case EditGraphicMode.eg_Connects:
                    return GetDataConnectMode(convertedPosition);

                case EditGraphicMode.eg_Line:
                    return GetDataLine(convertedPosition);

                default:
                    // Any mode other than connects or line moves the highlighted object; a null
                    // result means nothing is dragged.
                    return GetDataNormalMode(convertedPosition);
            }
        }

        /// <summary>
        /// Determines if the click being used to start the drag operation should
        /// be suppressed.
        /// </summary>
        /// <param name="sender">The control that is being clicked.</param>
        /// <param name="e">The event parameteres for the click.</param>
        /// <returns>The suppression information.</returns>
        protected override ISuppressedClick GetClickSuppress(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (!(CoordinateElement is RenderingCanvas canvas))
                throw new Exception("Invalid canvas");
            // This uses the position recorded when the drag started, not the position of this
            // mouse event.
            var convertedPosition = canvas.PositionInExpression(DragStartInfo.ScrolledPosition);

            // A click is suppressed only when something is already highlighted and the click lands
            // on that object or on a connect box; null means no suppression.
            if (docData.HighlightChild != null)
            {
                if (docData.SelectedChild(convertedPosition) == docData.HighlightChild)
                    return new SuppresssedClick(canvas, e);
                if (docData.InConnectBox(convertedPosition, out var _))
                    return new SuppresssedClick(canvas, e);
            }
            return null;
        }

        /// <summary>
        /// Process a suppressed click.
        /// </summary>
        protected override void ProcessSuppressedClick()
        {
            // The stored click is replayed once to MouseDown and then cleared, so it is never
            // delivered twice.
            if (clickSuppress != null)
            {
                docData.MouseDown(clickSuppress.Sender, clickSuppress.E);
                clickSuppress = null;
            }
        }
        /// <summary>
        /// Unused. Can later be used to report on the drop operation to clean
        /// up state afterwards.
        /// </summary>
        /// <param name="dragResult"></param>
        public override void Dropped(System.Windows.DragDropEffects dragResult)
        {
            // Currently unused.
        }

        //------------------------------------------------------------------------
        // Private methods.
        //------------------------------------------------------------------------
        private System.Windows.IDataObject GetDataNormalMode(Point position)
        {
            System.Windows.IDataObject retval = null;

            MathDispObj sel = docData.SelectedChild(position);
            // Only an object that is both under the point and already highlighted can be dragged,
            // and the payload is HighlightChild.
            if (sel != null && docData.HighlightChild == sel)
                retval = new System.Windows.DataObject(PelvetroClipboard.FormatName(PelvetroClipboardFormat.MathDispObj), docData.HighlightChild);
            return retval;
        }
        private System.Windows.IDataObject GetDataConnectMode(Point position)
        {
            // Inside a connect box, MyConnect produces the Connect format and any other connect
            // type produces RefConnect; outside a box this falls back to normal mode.
            if (docData.InConnectBox(position, out var connectType))
                if (connectType == ConnectType.MyConnect)
                    return new System.Windows.DataObject(PelvetroClipboard.FormatName(PelvetroClipboardFormat.Connect), docData.HighlightChild);
                else
                    return new System.Windows.DataObject(PelvetroClipboard.FormatName(PelvetroClipboardFormat.RefConnect), docData.HighlightChild);
            return GetDataNormalMode(position);
        }
        private System.Windows.IDataObject GetDataLine(Point position)
        {
            // Line mode always starts a drag, and the payload is the start point as a Point value,
            // which AddLineDropProcessor unboxes on drop.
            return new System.Windows.DataObject(PelvetroClipboard.FormatName(PelvetroClipboardFormat.AddLine), position);
        }
    }
}
