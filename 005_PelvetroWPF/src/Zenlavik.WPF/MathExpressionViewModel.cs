using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using Zenlavik.VisualDisplay;

namespace Zenlavik.WPF
{
    /// <summary>
    /// The WPF view model the document content item representing a mathematical expression.
    /// </summary>
    public class MathExpressionViewModel : VisualViewModel
    {
        protected MathExpressionContent exprContent;

        public override ContentBase Content
        {
            get { return exprContent; }
        }

        public SymExpression Expression
        {
            get { return exprContent.HighlightExpression; }
        }

        public Brush LeadingBox
        {
            get { return exprContent.LeadingBox; }
        }

        public override IEnumerable<ViewModelVisual> Visuals
        {
            // Read on each get, so it follows whatever HighlightExpression currently holds.
            get { return exprContent.HighlightExpression.Visuals; }
        }

        public string ToolTip
        {
            get { return exprContent.ToolTip; }
        }

        /// <summary>
        /// The constructor.
        /// </summary>
        /// <param name="content">The content the view model uses for a model.</param>
        public MathExpressionViewModel(MathExpressionContent content)
        {
            // Content is stored without a null check, and every getter reads through it, so it
            // must be set.
            exprContent = content;
            CurrentMenu = ExpressionContextMenu.Menu;
        }

        /// <summary>
        /// Connect to the view's events.
        /// </summary>
        /// <param name="frameworkElement">The view to connect to the view model.</param>
        public override void Connect(FrameworkElement frameworkElement)
        {
            base.Connect(frameworkElement);
            // Event += is not idempotent: calling Connect twice without Disconnect adds each
            // handler again, so one click runs it twice.
            frameworkElement.MouseLeftButtonDown += MouseLeftButtonDown;
            frameworkElement.MouseLeftButtonUp += MouseLeftButtonUp;
            frameworkElement.MouseRightButtonDown += MouseRightButtonDown;

        }

        /// <summary>
        /// Remove connections from to the view's events.
        /// </summary>
        /// <param name="frameworkElement">The view to disconnect from the view model.</param>
        public override void Disconnect(FrameworkElement frameworkElement)
        {
            base.Disconnect(frameworkElement);
            if (frameworkElement != null)
            {
                // Removes exactly the three handlers Connect added; one left attached would keep
                // this view model reachable from the element and still handling its clicks.
                frameworkElement.MouseLeftButtonDown -= MouseLeftButtonDown;
                frameworkElement.MouseLeftButtonUp -= MouseLeftButtonUp;
                frameworkElement.MouseRightButtonDown -= MouseRightButtonDown;
            }
        }
    }
}
