using System.Windows.Controls;

namespace Pelvetro.WPF
{
    //Interaction logic for UnitTestView.xaml
    public partial class UnitTestView : UserControlProperties
    {
        private readonly ModuleViewModelBase data;

        public UnitTestView(ModuleViewModelBase data)
        {
            this.data = data;

            // enable access to data via code behind
            DataContext = data;

            // initialize featues displayed in user control
            InitializeComponent();
            // mainGrid exists only after InitializeComponent has loaded the XAML, so this
            // assignment has to come after it.
            primaryGrid = mainGrid;
            // The zoom transform is applied to the items control only, not to the whole view.
            unitTestItemsControl.LayoutTransform = data.Zoom;
            data.Connect(this);
        }

        /// <summary>
        /// Both offsets are copied to the view model on every scroll change.
        /// </summary>
        private void UnitTestScrollViewer_ScrollChanged(object sender, System.Windows.Controls.ScrollChangedEventArgs e)
        {
            data.ScrollOffsetHorizontal = unitTestScrollViewer.HorizontalOffset;
            data.ScrollOffsetVertical = unitTestScrollViewer.VerticalOffset;
        }

        // each unit test item is joined to its view model (highlight, context menu)
        private void UnitTestItem_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            var element = (System.Windows.FrameworkElement)sender;
            // The View check stops a reloaded element from being connected again. Connecting again
            // would add every event handler a second time.
            if (element.DataContext is ViewModelBase viewModel && viewModel.View != element)
                viewModel.Connect(element);
        }

        // each expression takes the clicks on its own canvas (the place in the expression, the caret)
        private void ExpressionCanvas_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Same guard as for items: a canvas already joined to its expression is not connected
            // again.
            if (sender is ExpressionCanvas canvas && canvas.Expression is ViewModelBase expression && expression.View != canvas)
                expression.Connect(canvas);
        }
    }
}
