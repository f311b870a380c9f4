/*
 * View model that exposes an ExpressionContainerContent's container visuals, tooltip and content
 * to a WPF element, and starts with the shared expression context menu. Connect and Disconnect add
 * and remove handlers for left-button down, left-button up and right-button down on top of the
 * base class wiring.
 */
using Zenlavik.VisualDisplay;

namespace Zenlavik.WPF
{
    public class ExpressionContainerViewModel : VisualViewModel
    {
        #region Member Variables

        private readonly ExpressionContainerContent container;

        #endregion
        #region Properties

        /// <summary>
        /// Read from the container on each access rather than cached here.
        /// </summary>
        public override System.Collections.Generic.IEnumerable<ViewModelVisual> Visuals => container.ExprContainer.Visuals;
        public override ContentBase Content => container;
        public string ToolTip => container.ToolTip;

        #endregion

        public ExpressionContainerViewModel(ExpressionContainerContent container)
        {
            this.container = container;
            CurrentMenu = ExpressionContextMenu.Menu;
        }

        #region Public Methods

        public override void Connect(System.Windows.FrameworkElement frameworkElement)
        {
            base.Connect(frameworkElement);
            frameworkElement.MouseLeftButtonDown += MouseLeftButtonDown;
            frameworkElement.MouseLeftButtonUp += MouseLeftButtonUp;
            frameworkElement.MouseRightButtonDown += MouseRightButtonDown;
        }

        /// <summary>
        /// The null check guards only the removal of the handlers; base.Disconnect receives the
        /// element whatever its value.
        /// </summary>
        public override void Disconnect(System.Windows.FrameworkElement frameworkElement)
        {
            base.Disconnect(frameworkElement);
            if (frameworkElement != null)
            {
                frameworkElement.MouseLeftButtonDown -= MouseLeftButtonDown;
                frameworkElement.MouseLeftButtonUp -= MouseLeftButtonUp;
                frameworkElement.MouseRightButtonDown -= MouseRightButtonDown;
            }
        }

        #endregion
    }
}
