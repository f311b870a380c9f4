namespace Pelvetro.WPF
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    /// <summary>
    /// Interaction logic for ExecutionDetailsView.xaml
    /// </summary>
    public partial class ExecutionDetailsView : UserControl
    {
        public ExecutionDetailsView()
        {
            this.InitializeComponent();
        }

        // On expand, the children of the expanded node are brought into view
        private void TreeViewItem_Expanded(object sender, RoutedEventArgs e)
        {
            // Uses OriginalSource because sender may be an ancestor the event bubbled through; the
            // item's DataContext must be an ExecutionDetailsItemViewModel, or the cast throws.
            if (e.OriginalSource is TreeViewItem item)
            {
                // Bring each visual child of the expanded TreeViewItem into view.
                for (int i = VisualTreeHelper.GetChildrenCount(item) - 1; i >= 0; i--)
                {
                    ((FrameworkElement)VisualTreeHelper.GetChild(item, i)).BringIntoView();
                }

                ((ExecutionDetailsItemViewModel)item.DataContext).Expanding();

                // Expanded bubbles, so marking it handled stops ancestor items from handling the
                // same expansion again.
                e.Handled = true;
            }
        }
    }
}
