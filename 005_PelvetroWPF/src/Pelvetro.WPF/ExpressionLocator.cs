/*
 * Places the autocomplete popup for a sub-expression inside a math expression. The target choice
 * and coordinate steps are the same as for a container. The stored location is resolved against
 * the current highlight expression every time the rectangle is requested, so placement follows the
 * current layout.
 */
using System.Windows;
using Pelvetro.Engine ;
using Pelvetro.VisualDisplay ;

namespace Pelvetro.WPF
{
    internal class ExpressionLocator : ILocator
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

        public ExpressionLocator(MathExpressionContent exprContent, MathLocation location, EditableContentBase docContent)
        {
            this.exprContent = exprContent;
            this.location = location;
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
        /// Resolves the location to a math object and then finds its displayed expression; if none
        /// is found, the bounds of the whole expression content are used.
        /// </summary>
        private Rect GetPlacementRect()
        {
            MathOnlyObj highlightObj = location.Get(exprContent.HighlightExpression.MathExpr);
            SymExpression highlightExpr = exprContent.HighlightExpression.Find(highlightObj);

            Rect exprBounds;
            if (highlightExpr != null)
            {
                Point topLeft = new Point(highlightExpr.AbsX, highlightExpr.AbsY);
                Rect highlightRect = highlightExpr.GetDispRect();
                exprBounds = new Rect(topLeft.X, topLeft.Y, highlightRect.Width, highlightRect.Height);
            }
            else
            {
                exprBounds = exprContent.GetDispRect();
            }

            // apply document zoom factor
            ModuleContentBase moduleContent = docContent as ModuleContentBase;
            // The zoom scales position and size together; for example, 2.0 turns (10, 20) with
            // size 30×5 into (20, 40) with size 60×10.
            if (moduleContent != null)
            {
                exprBounds.Scale(moduleContent.Zoom.ScaleX, moduleContent.Zoom.ScaleY);
            }

            // Calculate the expr bounds for the Editing local document view
            if (!(docContent is DocumentModuleContent))
            {
                // Show the autocomplete for Inserted ShowList
                // exprBounds to local inserted ShowListEditor 
                Point offsetPoint = exprContent.View.TranslatePoint(new Point(0, 0), docContent.View);
                // Outside a document module the bounds are moved by where the expression's view
                // sits inside the document view, and the scroll offsets are not applied.
                exprBounds.Offset(offsetPoint.X, offsetPoint.Y);
            }
            else
            {
                // Inside a document module the target is the scroll viewer, so the scroll offsets
                // are subtracted.
                exprBounds.Offset(-docContent.ScrollOffsetHorizontal, -docContent.ScrollOffsetVertical);
            }

            return exprBounds;
        }

        #endregion

        #region Private Fields

        private readonly MathExpressionContent exprContent;
        /// <summary>
        /// Stored as a location rather than an object, and resolved again on each placement
        /// request.
        /// </summary>
        private readonly MathLocation location ;
        private readonly EditableContentBase docContent;

        #endregion
    }

}
