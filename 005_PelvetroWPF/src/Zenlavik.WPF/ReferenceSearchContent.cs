/*
 * Drives the reference search panel. It owns three search helpers (full text, references and
 * citations) built over one data provider, exposes their result collections to the view model, and
 * routes the panel's routed commands to them. RefCitTab picks the target for paging, copy,
 * highlighting and rendering: 0 sends them to the references helper and any other value to the
 * citations helper. A reference search builds a header line for the queried paper, starts a
 * background SemanticScholarAPI fetch that fills page totals and replaces the line's expression on
 * the UI thread, then resets both helpers to page 1 and re-queries the active one. Page commands
 * change CurrentPage and then call Update, which scrolls to the top, re-queries and raises change
 * notifications.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;

using Zenlavik.Engine;
using Zenlavik.DataController;
using Zenlavik.Core;
using System.Windows;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using Zenlavik.VisualDisplay;
using System.Threading.Tasks;

namespace Zenlavik.WPF
{
    internal class ReferenceSearchContent : ContentBase
	{
		readonly IDataProvider dataProvider;
		/// <summary>
		/// The commands are static, so every instance and every result line's context menu share
		/// the same command objects, each owned by CommandList.
		/// </summary>
		private static readonly RoutedUICommand copyCommand = new RoutedUICommand("Copy", "CopyCmd", typeof(CommandList));
		private static readonly RoutedUICommand firstCommand = new RoutedUICommand("First", "FirstCmd", typeof(CommandList));
		private static readonly RoutedUICommand previousCommand = new RoutedUICommand("Previous", "PreviousCmd", typeof(CommandList));
		private static readonly RoutedUICommand nextCommand = new RoutedUICommand("Next", "NextCmd", typeof(CommandList));
		private static readonly RoutedUICommand lastCommand = new RoutedUICommand("Last", "LastCmd", typeof(CommandList));
		private static readonly RoutedUICommand referenceSearchCommand = new RoutedUICommand("Reference search", "ReferenceSearch", typeof(CommandList));
		private static readonly RoutedUICommand clearHighlightsCommand = new RoutedUICommand("Clear highlights", "ClearHighlights", typeof(CommandList));
		private static readonly RoutedUICommand fullTextSearchCommand = new RoutedUICommand("Full text search", "FullTextSearch", typeof(CommandList));
		private static readonly RoutedUICommand searchOnIDCommand = new RoutedUICommand("Search on ID", "SearchOnIDCommand", typeof(CommandList));

		/// <summary>
		/// Only stored and returned here; no search logic in this class reads it.
		/// </summary>
		private int searchTab;
        /// <summary>
        /// View model of the header line built by the last reference search. It stays null until
        /// the first search, and the header copy command does nothing while it is null.
        /// </summary>
        public ReferenceSearchExpressionViewModel ReferenceExpression = null;

		private FullTextSearch fullTextSearch;
		private ReferencesSearch referencesSearch;
		private CitationSearch citationSearch;

		#region public commands

		public static RoutedUICommand CopyCommand
		{
			get { return copyCommand; }
		}

		public static RoutedUICommand FirstCommand
		{
			get { return firstCommand; }
		}

		public static RoutedUICommand PreviousCommand
		{
			get { return previousCommand; }
		}

		public static RoutedUICommand NextCommand
		{
			get { return nextCommand; }
		}

		public static RoutedUICommand LastCommand
		{
			get { return lastCommand; }
		}

		public static RoutedUICommand ReferenceSearchCommand
		{
			get { return referenceSearchCommand; }
		}

		public static RoutedUICommand ClearHighlightsCommand
		{
			get { return clearHighlightsCommand; }
		}

		public static RoutedUICommand FullTextSearchCommand
		{
			get { return fullTextSearchCommand; }
		}

		public static RoutedUICommand SearchOnIDCommand
		{
			get { return searchOnIDCommand; }
		}

		#endregion

		#region public properties

		public override IDataProvider DataProvider
		{
			get { return dataProvider; }
		}

		public override ITypeComparer TypeComparer
		{
			get;
		}

		public override MathObjectGenerator Generator
		{
			get;
		}

		public int SearchTab
		{
			get { return searchTab; }
			set { searchTab = value; }
		}

		public ObservableCollection<ReferenceSearchExpressionViewModel> ReferenceItems
		{
			get
			{
				return referencesSearch.Items;
			}
		}

		public ObservableCollection<ReferenceSearchExpressionViewModel> CitationItems
		{
			get
			{
				return citationSearch.Items;
			}
		}

		public ObservableCollection<ReferenceSearchExpressionViewModel> FullTextItems
		{
			get
			{
				return fullTextSearch.Items;
			}
		}

		public ReferenceSearchType SearchType
		{
			get { return GetSearchType(); }
		}

		/// <summary>
		/// Reads and writes the active tab's helper. The setter raises only CurrentPage, so callers
		/// that also change the total must raise TotalPages themselves.
		/// </summary>
		public int CurrentPage
		{
			get
			{
				return RefCitTab == 0 ? referencesSearch.CurrentPage : citationSearch.CurrentPage;
			}
			set
			{
				if ( RefCitTab == 0 ) referencesSearch.CurrentPage = value; else citationSearch.CurrentPage = value;
				ViewModel?.OnPropertyChanged("CurrentPage");
			}
		}

		public int TotalPages
		{
			get { return RefCitTab == 0 ? referencesSearch.TotalPages : citationSearch.TotalPages; }
		}

		private int refCitTab;
		/// <summary>
		/// Both page properties derive from the active tab, so both are re-announced here. Setting
		/// this does not re-query; SelectedTabChanged does that through Update.
		/// </summary>
		public int RefCitTab
		{
			get { return refCitTab; }
			set 
			{
				refCitTab = value;
                ViewModel?.OnPropertyChanged("CurrentPage");
                ViewModel?.OnPropertyChanged("TotalPages");
			}
		}

		#endregion
		protected List<Citation> referenceList = new List<Citation>();

		public string ReferenceSearchString { get; set; } = string.Empty;

		public string FullTextSearchString { get; set; } = string.Empty;

		/// <summary>
		/// Read by GetSearchType: 0 is DOI, 1 is Arxiv, 2 is CorpusId, and any other value falls
		/// back to DOI.
		/// </summary>
		public int SelectedSearchIndex;

        /// <summary>
        /// The helpers receive this instance as their parent, so they are created after the
        /// provider and generator are set. The view model comes last because it reads the helpers'
        /// collections.
        /// </summary>
        public ReferenceSearchContent(IDataProvider dataProvider) : base(null)
		{
			this.dataProvider = dataProvider;
			dataProvider.AddCommandProcessor(this);
			TypeComparer = dataProvider.TypeComparer;
			Generator = new MathObjectGenerator(dataProvider);

			fullTextSearch = new FullTextSearch(dataProvider, this);
			referencesSearch = new ReferencesSearch(dataProvider, this);
			citationSearch = new CitationSearch(dataProvider, this);

			ViewModel = new ReferenceSearchViewModel(this);
		}

		internal override void GotFocus(object sender, RoutedEventArgs e)
		{
			System.Console.WriteLine("ReferenceSearch got focus");
		}

		internal override void LostFocus(object sender, RoutedEventArgs e)
		{
			System.Console.WriteLine("ReferenceSearch lost focus");
		}

		/// <summary>
		/// Builds the nested settings object List → NotationSetting → Document, each level holding
		/// exactly one child.
		/// </summary>
		public override MathOnlyObj BuildModuleSettings()
		{
			MathOnlyObj document = new MathOnlyObj(NamesNotation.Document);
			MathOnlyObj notation = new MathOnlyObj(NamesSettings.NotationSetting)
			{
				document
			};
			return new MathOnlyObj(NamesCode.List)
			{
				notation
			};
		}

		/// <summary>
		/// Only the active tab's helper is re-rendered; the other keeps its last rendering until
		/// the tab changes.
		/// </summary>
		public override void UpdateRendering()
		{
			if ( RefCitTab == 0 )
				referencesSearch.UpdateRendering();
			else
				citationSearch.UpdateRendering();
		}

		internal override MathInfo GetRequiredType(ITypeComparer typeComparer)
		{
			return null;
		}

		/// <summary>
		/// The command passes through UpdateCommand before the data provider processes it.
		/// </summary>
		public override void ProcessCommand(IActionCommand command)
		{
			UpdateCommand(command);
			DataProvider.ProcessCommand(command);
		}

		internal override IInputElement MouseElement()
		{
			return View;
		}

		/// <summary>
		/// There are two copy bindings. The panel's own CopyCommand copies the header expression,
		/// while CommandList.CopyCommand (used by the context menu) copies from the active tab's
		/// helper.
		/// </summary>
		internal override CommandBindingCollection SetupCommands()
		{
			var result = base.SetupCommands();
			result.Add(new CommandBinding(CopyCommand, ExecuteCopySearchReference));
			result.Add(new CommandBinding(CommandList.CopyCommand, ExecuteCopy));
			result.Add(new CommandBinding(ReferenceSearchCommand, ExecuteReferenceSearch));
			result.Add(new CommandBinding(FullTextSearchCommand, ExecuteFullTextSearch));
			result.Add(new CommandBinding(FirstCommand, ExecuteFirstCommand));
			result.Add(new CommandBinding(PreviousCommand, ExecutePreviousCommand));
			result.Add(new CommandBinding(NextCommand, ExecuteNextCommand));
			result.Add(new CommandBinding(LastCommand, ExecuteLastCommand));
			result.Add(new CommandBinding(ClearHighlightsCommand, ExecuteClearHighlightsCommand));
			result.Add(new CommandBinding(SearchOnIDCommand, ExecuteSearchOnIDCommand));
			return result;
		}

		/// <summary>
		/// Relies on SelectedItem, which opening the context menu sets. It expects the item's
		/// expression to have two parameters, the second being a citation whose two parameters are
		/// the ID property and its text. A DOI property selects index 0 and Arxiv selects index 1.
		/// Any other property leaves the current index, then the search runs as if the command had
		/// fired.
		/// </summary>
		private void ExecuteSearchOnIDCommand(object sender, ExecutedRoutedEventArgs e)
        {
			if (SelectedItem != null)
			{
				var expression = SelectedItem.HighlightExpression.MathExpr;
				
				if (expression.ParameterCount == 2)
				{
					MathOnlyObj citation = expression.Parameter(1);
					if (citation.ParameterCount == 2)
					{
						MathOnlyObj property = citation.Parameter(1);
						MathOnlyObj text = citation.Parameter(2);

						// The text parameter is cast directly to PropertyMember; its property text
						// becomes the new search string.
						ReferenceSearchString = ((PropertyMember)text).Properties.GetText();

						if (property.NameID == NamesReference.DOI)
						{
							SelectedSearchIndex = 0;
						}
						else if (property.NameID == NamesReference.Arxiv)
						{
							SelectedSearchIndex = 1;
						}

						ExecuteReferenceSearch(null, null);
					}
				}
			}
		}

		private void ExecuteClearHighlightsCommand(object sender, ExecutedRoutedEventArgs e)
		{
			if(RefCitTab == 0)
				referencesSearch.ClearHighlights();
			else
				citationSearch.ClearHighlights();
		}

        /// <summary>
        /// Wraps the header expression as a ClipboardItem (an Expression marker followed by the
        /// expression) inside a ClipboardList, then puts the resulting data object on
        /// SymExpressionClipboard.
        /// </summary>
        private void ExecuteCopySearchReference(object sender, ExecutedRoutedEventArgs e)
        {
			if (ReferenceExpression == null)
				return;

			var expression = (ReferenceExpression.Content as ReferenceSearchExpressionContent).HighlightExpression.MathExpr;

			var clip = new MathOnlyObj(NamesClipboard.ClipboardItem)
				{
					new MathOnlyObj(NamesClipboard.Expression),
					expression
				};

			var clipList = new MathOnlyObj(NamesClipboard.ClipboardList)
				{
					clip
				};

			var list = new ClipboardExpressionList(DataProvider);
			list.AddClipboardExpression(clipList);

			SymExpressionClipboard.SetDataObject(list.BuildDataObject());
		}

        public void ExecuteCopy(object sender, ExecutedRoutedEventArgs e)
		{
			if (RefCitTab == 0)
				referencesSearch.ExecuteCopy();
			else
				citationSearch.ExecuteCopy();
		}

		/// <summary>
		/// Runs on the search command and from Search on ID. The paper fetch is started with
		/// Task.Run and not awaited, so the page totals it writes may arrive after this method has
		/// raised its notifications.
		/// </summary>
		protected void ExecuteReferenceSearch(object sender, ExecutedRoutedEventArgs e)
		{
			ReferenceSearchExpressionContent line = ReferenceSearchBase.BuildLine(ReferenceSearchString, "", this);
            ReferenceExpression = line.ViewModel as ReferenceSearchExpressionViewModel;
            Task.Run(() => { UpdatePaperAsync(line); });
			// Both helpers restart at page 1, so switching tabs after a new search does not keep a
			// page number from the previous paper.
			referencesSearch.CurrentPage = 1;
			citationSearch.CurrentPage = 1;

			if (RefCitTab == 0)
				referencesSearch.Update(SearchType, ReferenceSearchString);
			else
				citationSearch.Update(SearchType, ReferenceSearchString);

			ViewModel?.OnPropertyChanged("CurrentPage");
			ViewModel?.OnPropertyChanged("TotalPages");
		}

		/// <summary>
		/// Full-text search uses the same SearchType derived from SelectedSearchIndex as reference
		/// search.
		/// </summary>
		private void ExecuteFullTextSearch(object sender, ExecutedRoutedEventArgs e)
        {
			fullTextSearch.Update(SearchType, FullTextSearchString);
			ViewModel?.OnPropertyChanged("CurrentPage");
			ViewModel?.OnPropertyChanged("TotalPages");
		}

        /// <summary>
        /// An out-of-range index, for example -1 when nothing is selected, maps to DOI.
        /// </summary>
        private ReferenceSearchType GetSearchType()
		{
			ReferenceSearchType type;

			if (SelectedSearchIndex == 0)
				type = ReferenceSearchType.DOI;
			else if (SelectedSearchIndex == 1)
				type = ReferenceSearchType.Arxiv;
			else if (SelectedSearchIndex == 2)
				type = ReferenceSearchType.CorpusId;
			else
				type = ReferenceSearchType.DOI;

			return type;
		}

        /// <summary>
        /// Runs on a worker thread. It reads the search type and ReferenceSearchString when it
        /// executes, not when the task was started.
        /// </summary>
        private async void UpdatePaperAsync(ReferenceSearchExpressionContent line)
        {

			ReferenceSearchType type = GetSearchType();
			string fields = "paperId,title,authors,journal,venue,externalIds,citationCount,referenceCount,isOpenAccess,year,publicationDate,abstract";

			var paper = await SemanticScholarAPI.GetPaperAsync(type, ReferenceSearchString, fields);

			// Totals assume 25 items per page. For example, 51 references give ceil(51/25) = 3
			// pages and 0 references give 0; a count that fails to parse also gives 0.
			if (int.TryParse(paper.ReferenceCount, out int refPages))
			{
				referencesSearch.TotalPages = (int)Math.Ceiling((double)refPages / 25);
			}
			else
			{
				referencesSearch.TotalPages = 0;
			}

			if (int.TryParse(paper.CitationCount, out int citPages))
			{
				citationSearch.TotalPages = (int)Math.Ceiling((double)citPages / 25);
			}
			else
			{
				citationSearch.TotalPages = 0;
			}

			// Replacing the expression and re-rendering must happen on the UI thread. If
			// Application.Current is null, that step is skipped.
			Application.Current?.Dispatcher.Invoke(() =>
			{
				line.HighlightExpression.MathExpr.ReplaceBy(paper.Expression);
				line.SetRenderingChanged(true);
				line.UpdateRendering();
				ViewModel.OnPropertyChanged("ReferenceExpression");
			});
			
        }

        /// <summary>
        /// Does nothing when already on the last page, or when TotalPages is 0 and CurrentPage is
        /// at least 0.
        /// </summary>
        private void ExecuteLastCommand(object sender, ExecutedRoutedEventArgs e)
		{
			if (CurrentPage < TotalPages)
			{
				CurrentPage = TotalPages;
				Update();
			}
		}

		/// <summary>
		/// A TotalPages of 0 (unknown, or not yet fetched) still allows advancing. For example,
		/// page 1 of 0 moves to page 2.
		/// </summary>
		private void ExecuteNextCommand(object sender, ExecutedRoutedEventArgs e)
		{
			if (CurrentPage < TotalPages || TotalPages == 0)
			{
				CurrentPage = CurrentPage + 1;
				Update();
			}
		}

		/// <summary>
		/// Page numbers here are 1-based, so page 1 is the lower bound for First and Previous.
		/// </summary>
		private void ExecuteFirstCommand(object sender, ExecutedRoutedEventArgs e)
		{
			if (CurrentPage > 1)
			{
				CurrentPage = 1;
				Update();
			}
		}

		private void ExecutePreviousCommand(object sender, ExecutedRoutedEventArgs e)
		{
			if (CurrentPage > 1)
			{
				CurrentPage = CurrentPage - 1;
				Update();
			}
		}

		/// <summary>
		/// Casts View to ReferenceSearch to scroll to the top before re-querying the active helper
		/// with the current type and search string.
		/// </summary>
		protected void Update()
		{
			((ReferenceSearch)View).ScrollToTop();

			if (RefCitTab == 0)
				referencesSearch.Update(SearchType, ReferenceSearchString);
			else
				citationSearch.Update(SearchType, ReferenceSearchString);

			ViewModel.OnPropertyChanged("CurrentPage");
			ViewModel.OnPropertyChanged("TotalPages");

		}

		/// <summary>
		/// Shift-click range highlighting is delegated to whichever tab's helper is active.
		/// </summary>
		internal void ShiftHighlight(ReferenceSearchExpressionContent clickedLine)
		{
			if (RefCitTab == 0)
				referencesSearch.ShiftHighlight(clickedLine);
			else
				citationSearch.ShiftHighlight(clickedLine);
		}

		/// <summary>
		/// Called when the view's tab selection changes, so the newly active helper is re-queried.
		/// </summary>
		internal void SelectedTabChanged()
		{
			Update();
		}

		/// <summary>
		/// Set by a result line when its context menu opens; read by Search on ID.
		/// </summary>
		public ReferenceSearchExpressionContent SelectedItem;
	}
}
