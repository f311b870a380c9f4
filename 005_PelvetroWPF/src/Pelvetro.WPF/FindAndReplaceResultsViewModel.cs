/*
 * View model for the results pane: it exposes the content's item collection, shows the replace
 * button only in Replace mode, and tracks which tree node is selected. Connect and Disconnect act
 * on the element name; the outer view gets the base handling, and the tree view gets a selection
 * handler. That handler turns off the tree highlight on the previously active node and makes the
 * new node the content's ActiveItem, which the go-to commands then use.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Pelvetro.Engine;

namespace Pelvetro.WPF
{
	/// <summary>
	/// Defines the ViewModel for FindAndReplaceResultsContent.
	/// </summary>
	public class FindAndReplaceResultsViewModel : ViewModelBase
	{
		public override ContentBase Content
		{
			get
			{
				return content;
			}
		}

		private readonly FindAndReplaceResultsContent content;

		/// <summary>
		/// Clear command.
		/// </summary>
		public RoutedUICommand FindResultsClearCommand
		{
			get { return FindAndReplaceResultsContent.FindResultsClearCommand; }
		}

		public ObservableCollection<FindResultsDocumentViewModel> Items
		{
			get
			{
				return content?.Items;
			}
		}

		public Visibility ReplaceBtnVisibility
		{
			get
			{
				// Collapsed also when there is no content, so the binding never fails on null.
				if (content != null && content.Mode == FindReplaceMode.Replace)
				{
					return Visibility.Visible;
				}
				
				return Visibility.Collapsed;
			}			
		}

		public FindAndReplaceResultsViewModel(FindAndReplaceResultsContent content)
		{
			this.content = content;
		}

		public override void Connect(FrameworkElement frameworkElement)
		{
			if (frameworkElement.Name == "findResultsView")
			{
				base.Connect(frameworkElement);
			}
			else if (frameworkElement.Name == "findResultsTreeView")
			{
				TreeView tv = (TreeView)frameworkElement;

				tv.SelectedItemChanged += new RoutedPropertyChangedEventHandler<object>(SelectedItemChanged);				
			}
		}

		public override void Disconnect(FrameworkElement frameworkElement)
		{
			if (frameworkElement.Name == "findResultsView")
			{
				base.Disconnect(frameworkElement);
			}
			else if (frameworkElement.Name == "findResultsTreeView")
			{
				TreeView tv = (TreeView)frameworkElement;
				// Removal works with a new delegate instance because delegates with the same
				// target and method compare equal.
				tv.SelectedItemChanged -= new RoutedPropertyChangedEventHandler<object>(SelectedItemChanged);				
			}
		}

		private void SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			// The old node's Selected is cleared first, so at most one node shows the selected
			// background and highlight.
			if (content.ActiveItem != null)
			{
				content.ActiveItem.Selected = false;
			}

			if (e.NewValue is FindResultsItemViewModel viewModel)
			{
				content.ActiveItem = (FindResultsItemContent)viewModel.Content;
				content.ActiveItem.Selected = true;
			}
			else
			{
				content.ActiveItem = null;
			}
		}
	}
}
