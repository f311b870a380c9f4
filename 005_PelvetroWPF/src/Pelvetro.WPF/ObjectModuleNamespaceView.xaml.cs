using System.Windows.Controls;

namespace Pelvetro.WPF
{
    /// <summary>
    /// This view is present to expose a namespace containing a collection of modules.
    /// </summary>
    public partial class ObjectModuleNamespaceView : UserControl
    {
        public ObjectModuleNamespaceView()
        {
            InitializeComponent();
            // A cleared DataContext (null), or one that is not a ViewModelBase, connects nothing.
            DataContextChanged += (sender, e) => (e.NewValue as ViewModelBase)?.Connect(this);
        }

        // each expression takes the clicks on its own canvas (the place in the expression, the caret)
        private void ExpressionCanvas_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Loaded can fire more than once for one canvas; the View check keeps the expression
            // from being connected to it again.
            if (sender is ExpressionCanvas canvas && canvas.Expression is ViewModelBase expression && expression.View != canvas)
                expression.Connect(canvas);
        }
    }
}
