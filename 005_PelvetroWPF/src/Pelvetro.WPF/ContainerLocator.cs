/*
 * Computes where the autocomplete popup goes for an expression container. The placement target is
 * the document's scroll viewer when the view is a MathDocument, and otherwise the view itself. The
 * rectangle is the container's display bounds in that target's coordinates.
 */
using System.Windows;
using Pelvetro.Engine ;

namespace Pelvetro.WPF
{
    internal class ContainerLocator : ILocator
    {
        public Rect PlacementRect
        {
            get { return GetPlacementRect(); }
        }

        public UIElement PlacementTarget
        {
            get { return GetPlacementTarget(); }
        }

        #region Constructor

        public ContainerLocator(ExpressionContainerContent containerContent, EditableContentBase docContent)
        {
            this.containerContent = containerContent;
            this.docContent = docContent;
        }

        #endregion

        #region Get Autocomplete Details

        private UIElement GetPlacementTarget()
        {
            MathDocument doc = docContent.View as MathDocument;
            if (doc == null)
            {
                return docContent.View;
            }
            else
            {
                return doc.mathDocScrollViewer;
            }
        }

        /// <summary>
        /// Position comes from the positioned object's absolute coordinates and size from its
        /// display rect, and the zoom scales both. For example, (100, 40) with size 50×20 at zoom
        /// 1.5 becomes (150, 60) with size 75×30, and a vertical scroll of 30 then moves it to y
        /// 30.
        /// </summary>
        private Rect GetPlacementRect()
        {
            Point topLeft = new Point(containerContent.PositionedObject.AbsX, containerContent.PositionedObject.AbsY);
            Rect highlightRect = containerContent.GetDispRect();
            Rect exprBounds = new Rect(topLeft.X, topLeft.Y, highlightRect.Width, highlightRect.Height);

            // apply document zoom factor
            ModuleContentBase moduleContent = docContent as ModuleContentBase;
            if (moduleContent != null)
            {
                exprBounds.Scale(moduleContent.Zoom.ScaleX, moduleContent.Zoom.ScaleY);
            }

            // Calculate the expr bounds for the Editing local document view
            if (docContent is DocumentModuleContent)
            {
                // In a document module the target is the scroll viewer, so the scroll offsets are
                // subtracted.
                exprBounds.Offset(-docContent.ScrollOffsetHorizontal, -docContent.ScrollOffsetVertical);
            }
            else
            {
                // Show the autocomplete for Inserted ShowList
                // exprBounds to local inserted ShowListEditor 
                Point offsetPoint = containerContent.View.TranslatePoint(new Point(0, 0), docContent.View);
                // Other editors translate from the container view's origin into the document view
                // instead of using the scroll offsets.
                exprBounds.Offset(offsetPoint.X, offsetPoint.Y);
            }
            return exprBounds;
        }


        #endregion

        #region Private Fields

        private readonly ExpressionContainerContent containerContent;
        private readonly EditableContentBase docContent;

        #endregion
    }
}
