/*
 * Starts drags from the rendering editor. It resolves the named rendering canvas inside the visual
 * source and turns the click position into expression coordinates. It then packages either the
 * highlighted display object, a connector or a bare point, depending on the editor mode. Clicks
 * that would begin such a drag are held back and can be replayed to the editor later. The data
 * formats produced here are the ones the rendering editor drop handler looks for.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Zenlavik.Core;
using Zenlavik.DataController;
using Zenlavik.VisualDisplay;

namespace Zenlavik.WPF
{
    public class RenderingEditorDragSource : DragSourceBase
    {
        public const string RenderingCanvasName = "renderingCanvas";
        private readonly RenderingEditorContent docData;

        /// <summary>
        /// The cast throws if the visual source is not a FrameworkElement. The lookup yields null
        /// if no element carries the canvas name.
        /// </summary>
        public override UIElement CoordinateElement
        {
            get
            {
                var element = (FrameworkElement) VisualSource;
                return element.FindName(RenderingCanvasName) as UIElement;
            }
        }

        public RenderingEditorDragSource(RenderingEditorContent docData)
        {
            this.docData = docData;
        }

        public override void SetError(Exception ex)
        {
            docData.SetError(ex);
        }

        public override DragType CanDrag(ClickInfo info)
        {
            return docData.CanDrag(info);
        }

        public override IDataObject GetData(ClickInfo info)
        {
            // The scrolled click position is converted into expression space, and then the editor
            // mode picks the payload. Connect mode and line mode have their own builders, and
            // every other mode drags the highlighted object.
            if (CoordinateElement is RenderingCanvas canvas)
            {
                var position = canvas.PositionInExpression(info.ScrolledPosition);
                switch (docData.Mode)
                {
                    case EditGraphicMode.eg_Connects:
                        return GetDataConnectMode(position);
                    case EditGraphicMode.eg_Line:
                        return GetDataLine(position);
                    default:
                        return GetDataNormalMode(position);
                }
            }
            else
            {
                throw new Exception("Invalid canvas");
            }
        }

        protected override ISuppressedClick GetClickSuppress(object sender, MouseButtonEventArgs e)
        {
            // A press is suppressed only while something is highlighted. It must also land on that
            // highlighted child or on one of its connect boxes. In every other case null is
            // returned and the click passes through unchanged.
            if (CoordinateElement is RenderingCanvas canvas)
            {
                var position = canvas.PositionInExpression(DragStartInfo.ScrolledPosition);
                if (docData.HighlightChild != null)
                {
                    if (docData.SelectedChild(position) == docData.HighlightChild)
                        return new SuppresssedClick(canvas, e);
                    if (docData.InConnectBox(position, out ConnectType dummy))
                        return new SuppresssedClick(canvas, e);
                }
                return null;
            }
            else
            {
                throw new Exception("Invalid canvas");
            }
        }

        protected override void ProcessSuppressedClick()
        {
            // The stored click is replayed to the editor's MouseDown and then cleared, so one
            // suppressed click is delivered at most once.
            if (clickSuppress != null)
            {
                docData.MouseDown(clickSuppress.Sender, clickSuppress.E);
                clickSuppress = null;
            }
        }

        public override void Dropped(DragDropEffects dragResult)
        {}

        private IDataObject GetDataNormalMode(Point position)
        {
            // Data is produced only when the child under the point is the one already highlighted.
            // Pressing on any other child, or on empty space, yields null.
            IDataObject result = null;
            MathDispObj highlight = docData.SelectedChild(position);
            if (highlight != null && docData.HighlightChild == highlight)
            {
                result = new DataObject(PelvetroClipboard.FormatName(PelvetroClipboardFormat.MyMathDispObj), docData.HighlightChild);
            }
            return result;
        }

        private IDataObject GetDataConnectMode(Point position)
        {
            IDataObject result;
            // A hit on a connect box carries the highlighted child under the MyConnect or
            // RefConnect format, as the box type decides. A miss falls back to moving the
            // highlighted object.
            if (docData.InConnectBox(position, out var connectType))
            {
                if (connectType == ConnectType.MyConnect)
                    result = new DataObject(PelvetroClipboard.FormatName(PelvetroClipboardFormat.MyConnect), docData.HighlightChild);
                else
                    result = new DataObject(PelvetroClipboard.FormatName(PelvetroClipboardFormat.RefConnect), docData.HighlightChild);
            }
            else
            {
                result = GetDataNormalMode(position);
            }
            return result;
        }

        private IDataObject GetDataLine(Point position)
        {
            // The payload is the press point itself, which the add-line drop processor later reads
            // back as the line's start.
            return new DataObject(PelvetroClipboard.FormatName(PelvetroClipboardFormat.AddLine), position);
        }
    }
}
