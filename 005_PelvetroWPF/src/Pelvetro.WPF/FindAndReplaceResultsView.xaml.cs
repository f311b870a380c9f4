using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Pelvetro.WPF
{
    /// <summary>
    /// Interaction logic for FindAndReplaceResultsView.xaml
    /// </summary>
    public partial class FindAndReplaceResultsView : UserControl
    {
        public FindAndReplaceResultsView()
        {
            InitializeComponent();
            DataContextChanged += FindAndReplaceResultsView_DataContextChanged;
        }

        // the results view model handles the view (its commands) and the selection of the tree
        private void FindAndReplaceResultsView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue is FindAndReplaceResultsViewModel oldViewModel)
            {
                oldViewModel.Disconnect(this);
                oldViewModel.Disconnect(findResultsTreeView);
            }
            if (e.NewValue is FindAndReplaceResultsViewModel newViewModel)
            {
                newViewModel.Connect(this);
                newViewModel.Connect(findResultsTreeView);
            }
        }
    }
}
