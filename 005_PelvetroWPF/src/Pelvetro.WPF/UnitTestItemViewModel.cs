/*
 * Exposes one unit test item to WPF bindings. Each property reads straight from the paired
 * UnitTestItemContent, which raises the change notices when its state changes. The constructor
 * links the content and the view model both ways and starts with the item context menu. Connect
 * and Disconnect attach and detach the same three mouse handlers. A right-click picks the item
 * menu or the module-level menu depending on whether the expression is highlighted.
 */
using System.Windows.Input;
using Pelvetro.Engine;
using Exceptionless;

namespace Pelvetro.WPF
{
    class UnitTestItemViewModel : ViewModelBase
    {
        readonly UnitTestItemContent itemContent;

        public UnitTestInfo TestInfo { get { return itemContent.TestInfo; } }
        public string ImageSource
        {
            get
            {
                return itemContent.ImageSource;
            }
        }
        public string DisabledImageSource
        {
            get
            {
                return itemContent.DisabledImageSource;
            }
        }
        public MathExpressionViewModel UnitTestExpression
        {
            get
            {
                return (MathExpressionViewModel)itemContent.Expression.ViewModel;
            }
        }
        public MathExpressionViewModel ActualResult
        {
            get
            {
                // Null when the content holds no actual result. Otherwise the result's view model
                // is cast to MathExpressionViewModel.
                if (itemContent.ActualResult == null) return null;
                return (MathExpressionViewModel)itemContent.ActualResult.ViewModel;
            }
        }

        public string ErrorMessage { get { return itemContent.ErrorMessage; } }

        public override ContentBase Content
        {
            get { return itemContent; }
        }

        public UnitTestItemViewModel(UnitTestItemContent itemContent)
        {
            this.itemContent = itemContent;
            // Setting the content's ViewModel here means that constructing the view model is
            // enough to pair the two.
            this.itemContent.ViewModel = this;

            this.CurrentMenu = UnitTestItemContextMenu.Menu;
        }

        public override void Connect(System.Windows.FrameworkElement frameworkElement)
        {
            base.Connect(frameworkElement);
            // These handlers must stay in step with the ones removed in Disconnect.
            frameworkElement.MouseLeftButtonDown += MouseLeftButtonDown;
            frameworkElement.MouseWheel += MouseWheel;
            frameworkElement.MouseMove += MouseMove;
        }

        public override void Disconnect(System.Windows.FrameworkElement frameworkElement)
        {
            base.Disconnect(frameworkElement);
            frameworkElement.MouseLeftButtonDown -= MouseLeftButtonDown;
            frameworkElement.MouseWheel -= MouseWheel;
            frameworkElement.MouseMove -= MouseMove;
        }

        protected override void PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The menu is chosen before the base handler runs, so the menu this click opens
            // matches the current highlight: the item menu when the expression is highlighted, the
            // module's menu otherwise.
            if (this.Content.HighlightedContent != null && this.Content.HighlightedContent.HasHighlight())
                CurrentMenu = UnitTestItemContextMenu.Menu;
            else
                CurrentMenu = UnitTestContextMenu.Menu;
            base.PreviewMouseRightButtonDown(sender, e);
        }
    }
}
