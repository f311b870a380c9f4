/*
 * Connects the document explorer content to its WPF tree view. It exposes the content's items and
 * build-progress view model for binding, and sets up the drag source, the drop handler and the
 * explorer context menu. Tree selection changes are written back into the content's ActiveItem,
 * which command handlers use when no node is passed.
 */
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows;
using Pelvetro.DataController;

namespace Pelvetro.WPF
{
    public class DocumentExplorerViewModel : KeyViewModelBase
    {
        public ExplorerTreeItemViewModel Root;
        private DocumentExplorerContent content;
        private ExplorerTreeView explorerTree;

        public DocumentExplorerViewModel(DocumentExplorerContent content)
        {
            this.content = content;
            this.content.ViewModel = this;
            this.DragSource = new ExplorerTreeDragSource(content.DataProvider);
            this.DropHandler = new ExplorerTreeDropHandler(content);
            this.CurrentMenu = DocumentExplorerContextMenu.Menu;

        }

        public ViewModelBase BuildProgress
        {
            get { return content.BuildProgress?.ViewModel; }
        }

        public ObservableCollection<ExplorerTreeItemViewModel> Items
        {
            get { return content.Items; }
        }

        public override ContentBase Content
        {
            get { return content; }
        }

        public override FrameworkElement KeyboardFocusedControl
        {
            get { return explorerTree?.explorerTreeView; }
        }

        /// <summary>
        /// Clears the tree control's DataContext so the view no longer binds to this view model
        /// after shutdown.
        /// </summary>
        public override void Shutdown()
        {
            Root = null;
            content = null;
            if (explorerTree != null)
            {
                explorerTree.DataContext = null;
                explorerTree = null;
            }
            
            base.Shutdown();
        }

        /// <summary>
        /// The ExplorerTreeView user control goes to the base and is kept so KeyboardFocusedControl
        /// can reach its inner tree. The inner TreeView named "explorerTreeView" gets the selection
        /// handler and the drag source.
        /// </summary>
        public override void Connect(FrameworkElement frameworkElement)
        {
            if (frameworkElement is ExplorerTreeView)
            {
                base.Connect(frameworkElement);
                explorerTree = (ExplorerTreeView)frameworkElement;
            }
            if (frameworkElement.Name == "explorerTreeView")
            {
                ((TreeView)frameworkElement).SelectedItemChanged += SelectedItemChanged;
                DragSource?.Attach(frameworkElement);   // drags start from the tree's items
            }
        }

        public override void Disconnect(FrameworkElement frameworkElement)
        {
            // Only the control named "explorerUserControl" is passed to the base, while Connect
            // passes any ExplorerTreeView; the inner tree just loses its selection handler.
            if (frameworkElement.Name == "explorerUserControl")
            {
                base.Disconnect(frameworkElement);
            }
            if (frameworkElement.Name == "explorerTreeView")
            {
                ((TreeView)frameworkElement).SelectedItemChanged -= SelectedItemChanged;
            }
        }

        private void SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e) 
        { 
            // A null selection, or one that is not an explorer item, sets ActiveItem to null.
            content.ActiveItem = (ExplorerTreeItemContent)(e.NewValue as ExplorerTreeItemViewModel)?.Content;
        }
    }
}
