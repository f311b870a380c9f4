/*
 * Exposes a MathExpressionContent to WPF binding. Content, expression, leading brush, visuals and
 * tooltip are read through from the content on every get, so the view model holds no copies of
 * them. Mouse handlers are attached when the view model is connected to an element and detached
 * when it is disconnected.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using Pelvetro.VisualDisplay;

namespace Pelvetro.WPF
{
    public class MathExpressionViewModel : VisualViewModel
    {
        /// <summary>
        /// Content this view model reads from; every property goes through it.
        /// </summary>
        protected MathExpressionContent exprContent;

        public override ContentBase Content
        {
            get { return this.exprContent; }
        }

        public PelvetroExpression Expression
        {
            get { return this.exprContent.HighlightExpression; }
        }

        public Brush LeadingBox
        {
            get
            {
                return this.exprContent.LeadingBox;
            }
        }

        public override IEnumerable<ViewModelVisual> Visuals
        {
            get
            {
                return this.exprContent.HighlightExpression.Visuals;
            }
        }

        public string ToolTip
        {
            get
            {
                return this.exprContent.ToolTip;
            }
        }

        public MathExpressionViewModel(MathExpressionContent content)
        {
            this.exprContent = content;
            // Default menu; MathExpressionContent's expression constructor replaces it right after
            // construction.
            this.CurrentMenu = ExpressionContextMenu.Menu;
        }

        /// <summary>
        /// Attaches this view model's left-button and right-button handlers after the base
        /// connection.
        /// </summary>
        public override void Connect(FrameworkElement frameworkElement)
        {
            base.Connect(frameworkElement);
            frameworkElement.MouseLeftButtonDown += this.MouseLeftButtonDown;
            frameworkElement.MouseLeftButtonUp += this.MouseLeftButtonUp;
            frameworkElement.MouseRightButtonDown += this.MouseRightButtonDown;
        }

        /// <summary>
        /// Unlike Connect, this accepts a null element, in which case only the base disconnect
        /// runs.
        /// </summary>
        public override void Disconnect(FrameworkElement frameworkElement)
        {
            base.Disconnect(frameworkElement);
            if (frameworkElement != null)
            {
                frameworkElement.MouseLeftButtonDown -= this.MouseLeftButtonDown;
                frameworkElement.MouseLeftButtonUp -= this.MouseLeftButtonUp;
                frameworkElement.MouseRightButtonDown -= this.MouseRightButtonDown;
            }
        }
    }
}
