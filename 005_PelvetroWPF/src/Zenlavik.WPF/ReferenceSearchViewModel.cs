/*
 * Binding surface for the reference search view. Almost every property passes straight through to
 * ReferenceSearchContent, which holds the state and raises the change notifications for these
 * property names. Commands are the content's static instances, so the view can bind to them.
 * Connect stores the ReferenceSearch view, which supplies the keyboard focus target, and attaches
 * mouse handlers. The tab-change handler calls back into the content to re-query.
 */
using Zenlavik.Engine;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Input;

namespace Zenlavik.WPF
{
	internal class ReferenceSearchViewModel : KeyViewModelBase
	{
		ReferenceSearch view;

		private readonly ReferenceSearchContent referenceSearchContent;

		public override ContentBase Content
		{
			get => referenceSearchContent;
		}

		/// <summary>
		/// Stays null until Connect receives a ReferenceSearch element.
		/// </summary>
		public override FrameworkElement KeyboardFocusedControl
		{
			get => view?.referencesScrollViewer as FrameworkElement;
		}

		public ObservableCollection<ReferenceSearchExpressionViewModel> ReferenceItems
		{
			get
			{
				return referenceSearchContent.ReferenceItems;
			}
		}

		public ObservableCollection<ReferenceSearchExpressionViewModel> CitationItems
		{
			get
			{
				return referenceSearchContent.CitationItems;
			}

		}

		public ObservableCollection<ReferenceSearchExpressionViewModel> FullTextItems
		{
			get
			{
				return referenceSearchContent.FullTextItems;
			}

		}

		public string FullTextSearchString
		{
			get { return referenceSearchContent.FullTextSearchString; }
			set { referenceSearchContent.FullTextSearchString = value; }
		}
		public string ReferenceSearchString
		{
			get { return referenceSearchContent.ReferenceSearchString; }
			set { referenceSearchContent.ReferenceSearchString = value; }
		}

		public int SelectedSearchIndex
		{
			get { return referenceSearchContent.SelectedSearchIndex; } 
			set { referenceSearchContent.SelectedSearchIndex = value; }
		}

		/// <summary>
		/// Null until the first reference search. The content raises "ReferenceExpression" once the
		/// background fetch has replaced the header expression.
		/// </summary>
		public ReferenceSearchExpressionViewModel ReferenceExpression
        {
			get { return referenceSearchContent.ReferenceExpression; }
        }

		public int SearchTab
		{
			get { return referenceSearchContent.SearchTab; }
			set { referenceSearchContent.SearchTab = value; }
		}

		public int RefCitTab
		{
			get { return referenceSearchContent.RefCitTab; }
			set { referenceSearchContent.RefCitTab = value; }

		}

		/// <summary>
		/// Read-only here: pages change only through the page commands, and the content raises the
		/// notifications.
		/// </summary>
		public int CurrentPage
		{
			get { return referenceSearchContent.CurrentPage; }
		}

		public int TotalPages
		{
			get { return referenceSearchContent.TotalPages; }
		}

		public RoutedUICommand CopyCommand
		{
			get { return ReferenceSearchContent.CopyCommand; }
		}

		public RoutedUICommand FirstCommand
		{
			get { return ReferenceSearchContent.FirstCommand; }
		}

		public RoutedUICommand PreviousCommand
		{
			get { return ReferenceSearchContent.PreviousCommand; }

		}
		public RoutedUICommand NextCommand
		{
			get { return ReferenceSearchContent.NextCommand; }

		}
		public RoutedUICommand LastCommand
		{
			get { return ReferenceSearchContent.LastCommand; }

		}

		public RoutedUICommand ReferenceSearchCommand
		{
			get { return ReferenceSearchContent.ReferenceSearchCommand; }
		}

		public RoutedUICommand FullTextSearchCommand
		{
			get { return ReferenceSearchContent.FullTextSearchCommand; }
		}

		public RoutedUICommand ClearHighlightsCommand
		{
			get { return ReferenceSearchContent.ClearHighlightsCommand; }
		}

		/// <summary>
		/// The content's constructor also assigns ViewModel, so both assignments store this same
		/// object.
		/// </summary>
		public ReferenceSearchViewModel(ReferenceSearchContent content)
		{
			referenceSearchContent = content;
			referenceSearchContent.ViewModel = this;
		}


		public override void Connect(FrameworkElement frameworkElement)
		{
			base.Connect(frameworkElement);

			if (frameworkElement is ReferenceSearch x)
			{
				view = x;
				x.MouseLeftButtonDown += MouseLeftButtonDown;
				x.MouseLeftButtonUp += MouseLeftButtonUp;
			}
		}

		public override void Disconnect(FrameworkElement frameworkElement)
		{
			base.Disconnect(frameworkElement);

			if (frameworkElement is ReferenceSearch x)
			{
				x.MouseLeftButtonDown -= MouseLeftButtonDown;
				x.MouseLeftButtonUp -= MouseLeftButtonUp;
			}
		}

		/// <summary>
		/// Event handler for the view's tab selection; re-queries the newly active tab.
		/// </summary>
		public void SelectedChanged(object sender, System.EventArgs e)
        {
			referenceSearchContent?.SelectedTabChanged();
		}
	}
}
