using System.Windows.Controls;

namespace Pelvetro.WPF
{
    /// <summary>
    /// Interaction logic for ObjectModuleRenderingGroupView.xaml
    /// </summary>
    public partial class ObjectModuleRenderingGroupView : UserControl
    {
        public ObjectModuleRenderingGroupView()
        {
            InitializeComponent();
            // A null or non-ViewModelBase DataContext connects nothing.
            DataContextChanged += (sender, e) => (e.NewValue as ViewModelBase)?.Connect(this);
        }

        // each expression takes the clicks on its own canvas (the place in the expression, the caret)
        private void ExpressionCanvas_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Loaded can fire repeatedly; the View check prevents a second Connect to the same
            // canvas.
            if (sender is ExpressionCanvas canvas && canvas.Expression is ViewModelBase expression && expression.View != canvas)
                expression.Connect(canvas);
        }
    }
}
