/*
 * View model for the locations TreeView: it exposes the root location items and, while connected,
 * copies the TreeView selection into LocationsTreeContent.ActiveItem, which the command handlers
 * read. A right click selects the node under the mouse before its menu opens.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Pelvetro.WPF
{
    internal class LocationsTreeViewModel : ViewModelBase
    {
        private readonly LocationsTreeContent content;

        public override ContentBase Content => content;

        /// <summary>
        /// Fixed at false, as is IsEnabledRemove below.
        /// </summary>
        public bool IsEnabledEdit => false;

        public bool IsEnabledRemove => false;

        public ObservableCollection<LibraryLocationsItemViewModel> Items => content.Items;

        public LocationsTreeViewModel(LocationsTreeContent content)
        {
            this.content = content;
        }

        public override void Connect(FrameworkElement frameworkElement)
        {
            // The handler is attached only to a TreeView, and Disconnect must detach it the same
            // way so the view stops writing into this content.
            if (frameworkElement is TreeView view)
                view.SelectedItemChanged += SelectedItemChanged;
            base.Connect(frameworkElement);
        }

        public override void Disconnect(FrameworkElement frameworkElement)
        {
            if (frameworkElement is TreeView view)
                view.SelectedItemChanged -= SelectedItemChanged;
            base.Disconnect(frameworkElement);
        }

        // a right click selects the node under the mouse, so that its menu opens and its commands act on it
        protected override void PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            if ((e.OriginalSource as FrameworkElement)?.DataContext is LocationTreeItemViewModel item)
                item.IsSelected = true;
        }

        private void SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Any selection that is not a tree item view model, including a cleared selection,
            // sets ActiveItem to null.
            content.ActiveItem =
                e.NewValue is LocationTreeItemViewModel viewModel ? (LocationTreeItemContent)viewModel.Content : null;
        }
    }
}
