using System.Windows.Controls;

namespace Pelvetro.WPF
{
    /// <summary>
    /// Interaction logic for ObjectModuleItemView.xaml
    /// </summary>
    public partial class ObjectModuleItemView : UserControl
    {
        public ObjectModuleItemView()
        {
            InitializeComponent();
            // the item takes its clicks and the end of an edit of its name or description
            DataContextChanged += (sender, e) =>
            {
                if (e.NewValue is ViewModelBase item)
                {
                    item.Connect(this);
                    item.Connect(nameEditBox);
                    item.Connect(descriptionEditBox);
                }
            };
        }

        // each expression takes the clicks on its own canvas (the place in the expression, the caret)
        private void ExpressionCanvas_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Loaded fires again whenever the canvas re-enters the visual tree; the View check
            // keeps an expression from being connected twice to the same canvas.
            if (sender is ExpressionCanvas canvas && canvas.Expression is ViewModelBase expression && expression.View != canvas)
                expression.Connect(canvas);
        }
    }
}
