using Zenlavik.Core;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Zenlavik.WPF
{
	//This class defines the display of ModuleSet Explorer panel and its events.
	public class DocumentExplorerViewModel : KeyViewModelBase
	{
		private DocumentExplorerContent content;
		//The Root of the document explorer tree
		public ExplorerTreeItemViewModel Root;

		private ExplorerTreeView explorerTree;

		public DocumentExplorerViewModel(DocumentExplorerContent content)
		{
			this.content = content;
			// Back-reference so the content can reach this view model.
			this.content.ViewModel = this;

			//Event Handlers
			DragSource = new ExplorerTreeDragSource(content.DataProvider);
			DropHandler = new ExplorerTreeDropHandler(content);
		}
		//the build progress of the connected module
		public ViewModelBase BuildProgress => content.BuildProgress?.ViewModel;

		//Properties
		public ObservableCollection<ExplorerTreeItemViewModel> Items => content.Items;

		//the content of the document explorer
		public override ContentBase Content => content;

		//returns the explorer tree view control
		public override FrameworkElement KeyboardFocusedControl => explorerTree?.explorerTreeView;


		// shuts down the explorer, by resetting explorer tree view and setting data context to null.
		public override void Shutdown()
		{
			Root = null;
			content = null;
			if (explorerTree != null)

			{
				// Clearing DataContext stops the control's bindings from reaching this view model.
				explorerTree.DataContext = null;
				explorerTree = null;
			}

			base.Shutdown();
		}

		//initializes new Explorer Tree View
		public override void Connect(FrameworkElement frameworkElement)
		{
			if (frameworkElement is ExplorerTreeView explorerUserControl)
			{
				base.Connect(frameworkElement);
				explorerTree = explorerUserControl;
			}
			// The inner tree view arrives in its own call and is matched by name. Only it gets the
			// selection handler, which Disconnect removes under the same name.
			if (frameworkElement.Name == "explorerTreeView")
			{
				(frameworkElement as TreeView).SelectedItemChanged += SelectedItemChanged;
			}
		}


		//disconnects the controls from the document explorer
		public override void Disconnect(FrameworkElement frameworkElement)
		{
			if (frameworkElement.Name == "explorerUserControl")
			{
				base.Disconnect(frameworkElement);
			}
			if (frameworkElement.Name == "explorerTreeView")
			{
				(frameworkElement as TreeView).SelectedItemChanged -= SelectedItemChanged;
			}
		}
		//event handling if a different item is activated in the tree view
		private void SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			// A new selection that is not an ExplorerTreeItemViewModel, including no selection,
			// clears the active item. Its Content must be an ExplorerTreeItemContent, or the cast
			// throws.
			content.ActiveItem = e.NewValue is ExplorerTreeItemViewModel tree ? (ExplorerTreeItemContent)tree.Content : null;
		}
	}
}
