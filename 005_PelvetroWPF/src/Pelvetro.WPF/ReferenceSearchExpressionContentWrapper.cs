using System.Windows;
using System.Windows.Media;

namespace Pelvetro.WPF
{
    /// <summary>
    /// Math Expression View Model for Reference Search items that are expressions.
    /// </summary> 
    public class ReferenceSearchExpressionViewModel : MathExpressionViewModel
    {
        /// <summary>
        /// This is null if Content is not a ReferenceSearchExpressionContent. The constructor
        /// accepts only that type.
        /// </summary>
        private ReferenceSearchExpressionContent ItemContent
        {
            get { return Content as ReferenceSearchExpressionContent; }
        }

        /// <summary>
        /// Provides a member that indicates whether or not this expression is selected.
        /// </summary>
        public Brush Background
        {
            // A selected item shows a Beige background, and any other item shows Transparent.
            get { return ItemContent.Selected ? Brushes.Beige : Brushes.Transparent; }
        }

        /// <summary> 
        /// The index of this reference search item. 
        /// </summary> 
        public string Index
        {
            get { return ItemContent.Index; }
        }

        /// <summary>
        /// Constructs the Reference Search View Model.
        /// </summary>
        /// <param name="content">Math Compute Reference Search content.</param>
        public ReferenceSearchExpressionViewModel(ReferenceSearchExpressionContent content) : base(content)
        {
        }

        /// <summary>
        /// Connects the View Model with the UI Element.
        /// </summary>
        /// <param name="frameworkElement">The UI Element to connect to View Model.</param>
        public override void Connect(FrameworkElement frameworkElement)
        {
            base.Connect(frameworkElement);
            // Unlike the panel view model, this subscribes every element with no type check.
            // Disconnect must receive the same element for the handlers to be removed.
            frameworkElement.MouseLeftButtonDown += MouseLeftButtonDown;
            frameworkElement.MouseLeftButtonUp += MouseLeftButtonUp;
        }

        /// <summary>
        /// Disconnects the View Model from the UI Element.
        /// </summary>
        /// <param name="frameworkElement">The UI Element to disconnect from the View Model.</param>
        public override void Disconnect(FrameworkElement frameworkElement)
        {
            base.Disconnect(frameworkElement);
            frameworkElement.MouseLeftButtonDown -= MouseLeftButtonDown;
            frameworkElement.MouseLeftButtonUp -= MouseLeftButtonUp;
        }
    }
}
