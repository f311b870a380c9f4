/*
 * Drives a reference-search panel with three tabs. Tab 0 runs a full-text search. Tab 1 looks up
 * one paper by DOI, arXiv or corpus ID and lists its references (RefCitTab 0) or citations
 * (RefCitTab 1). Tab 2 lists the document's own references. Routed commands from buttons and
 * context menus reach the Execute handlers, which copy query values into the matching search
 * object, call its Update and raise change notices for CurrentPage and TotalPages. Those two
 * properties forward to whichever search object searchTab and RefCitTab select, so one set of
 * paging handlers and one Update serve every tab, while an ID search also fetches the paper itself
 * through SemanticScholarAPI on a worker thread.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Pelvetro.DataController;
using Pelvetro.Engine;

namespace Pelvetro.WPF
{
  class ReferenceSearchContent : ContentBase
  {
    /// <summary>
    /// Each command is owned by CommandList; SetupCommands binds it to a handler here, and the
    /// menus in ReferenceSearchContextMenu invoke several of them.
    /// </summary>
    private static readonly RoutedUICommand copyCommand = new RoutedUICommand("Copy", "CopyCmd", typeof(CommandList));
    public static RoutedUICommand CopyCommand { get { return copyCommand; } }
    private static readonly RoutedUICommand firstCommand = new RoutedUICommand("First", "FirstCmd", typeof(CommandList));
    public static RoutedUICommand FirstCommand { get { return firstCommand; } }
    private static readonly RoutedUICommand previousCommand = new RoutedUICommand("Previous", "PreviousCmd", typeof(CommandList));
    public static RoutedUICommand PreviousCommand { get { return previousCommand; } }
    private static readonly RoutedUICommand nextCommand = new RoutedUICommand("Next", "NextCmd", typeof(CommandList));
    public static RoutedUICommand NextCommand { get { return nextCommand; } }
    private static readonly RoutedUICommand lastCommand = new RoutedUICommand("Last", "LastCmd", typeof(CommandList));
    public static RoutedUICommand LastCommand { get { return lastCommand; } }
    private static readonly RoutedUICommand referenceSearchCommand = new RoutedUICommand("Reference search", "ReferenceSearch", typeof(CommandList));
    public static RoutedUICommand ReferenceSearchCommand { get { return referenceSearchCommand; } }
    private static readonly RoutedUICommand clearHighlightsCommand = new RoutedUICommand("Clear highlights", "ClearHighlights", typeof(CommandList));
    public static RoutedUICommand ClearHighlightsCommand { get { return clearHighlightsCommand; } }
    private static readonly RoutedUICommand fullTextSearchCommand = new RoutedUICommand("Full text search", "FullTextSearch", typeof(CommandList));
    public static RoutedUICommand FullTextSearchCommand { get { return fullTextSearchCommand; } }
    private static readonly RoutedUICommand searchOnIDCommand = new RoutedUICommand("Search on ID", "SearchOnIDCommand", typeof(CommandList));
    public static RoutedUICommand SearchOnIDCommand { get { return searchOnIDCommand; } }
    private static readonly RoutedUICommand clearDOITextBoxCommand = new RoutedUICommand("Clear DOI", "ClearDOITextBoxCommand", typeof(CommandList));
    public static RoutedUICommand ClearDOITextBoxCommand { get { return clearDOITextBoxCommand; } }
    private static readonly RoutedUICommand clearFullTextBoxCommand = new RoutedUICommand("Clear full text", "ClearFullTextBoxCommand", typeof(CommandList));
    public static RoutedUICommand ClearFullTextBoxCommand { get { return clearFullTextBoxCommand; } }
    private static readonly RoutedUICommand addSelectedCommand = new RoutedUICommand("Add selected", "AddSelectedCommand", typeof(CommandList));
    public static RoutedUICommand AddSelectedCommand { get { return addSelectedCommand; } }
    /// <summary>
    /// Delete selected also fires from the KeyAssignments.gestureDelete key gesture, but its
    /// handler acts only on tab 2.
    /// </summary>
    private static readonly RoutedUICommand deleteSelectedCommand = new RoutedUICommand( "Delete selected", "DeleteSelectedCommand", typeof(CommandList),
                                                                                        new InputGestureCollection() { KeyAssignments.gestureDelete });
    public static RoutedUICommand DeleteSelectedCommand { get { return deleteSelectedCommand; } }

    private readonly IDataProvider dataProvider;
    public override IDataProvider DataProvider { get { return dataProvider;}}
    public override ITypeComparer TypeComparer { get; }
    public override MathObjectGenerator Generator { get { return dataProvider.Generator; } }

    private readonly FullTextSearch fullTextSearch;
    private readonly ReferencesSearch referencesSearch;
    private readonly CitationSearch citationSearch;
    /// <summary>
    /// Tab 2's list; SetupCommands binds its AddFilterCommand straight to its own handler.
    /// </summary>
    public readonly DocumentReferences DocReferences;
    private int searchTab = 0;
    /// <summary>
    /// Active tab: 0 full text, 1 ID search, 2 document references. Setting it re-announces
    /// CurrentPage and TotalPages because both getters switch on this value.
    /// </summary>
    public int SearchTab
    {
      get { return searchTab; }
      set 
      { 
        searchTab = value;
        ViewModel?.OnPropertyChanged(nameof(CurrentPage));
        ViewModel?.OnPropertyChanged(nameof(TotalPages));
      }
    }
    /// <summary>
    /// View model of the line that shows the paper found by the last ID search; it stays null until
    /// one has run, which ExecuteCopySearchReference checks.
    /// </summary>
    public ReferenceSearchExpressionViewModel ReferenceExpression;
    protected List<Citation> referenceList = new List<Citation>();
    public ObservableCollection<ReferenceSearchExpressionViewModel> ReferenceItems { get { return referencesSearch.Items; } }
    public ObservableCollection<ReferenceSearchExpressionViewModel> CitationItems { get { return citationSearch.Items; } }
    public ObservableCollection<ReferenceSearchExpressionViewModel> FullTextItems { get { return fullTextSearch.Items; } }
    /// <summary>
    /// Index into the ID-type selector as GetSearchType reads it: 0 DOI, 1 arXiv, 2 corpus ID.
    /// ExecuteSearchOnIDCommand and SetReferenceSearchExpression map types back to it the same way,
    /// so all three must stay in step.
    /// </summary>
    public int SelectedSearchIndex = 0;
    public ReferenceSearchType SearchType { get { return GetSearchType(); } }
    public string ReferenceSearchString { get; set; } = string.Empty;
    public string FullTextSearchString { get; set; } = string.Empty;

    /// <summary>
    /// Reads or writes the page of the list on screen now; a tab outside 0 to 2 reports page 1 and
    /// drops writes. The setter notifies only CurrentPage.
    /// </summary>
    public int CurrentPage 
    {
      get 
      { 
        switch(searchTab)
        {
          case 0:
            return fullTextSearch.CurrentPage; 
          case 1:
            return RefCitTab == 0 ? referencesSearch.CurrentPage : citationSearch.CurrentPage;
          case 2:
            return DocReferences.CurrentPage;
          default:
            return 1;
        }
      }
      set
      {
        switch(searchTab)
        {
          case 0:
            fullTextSearch.CurrentPage = value;
            break;
          case 1:
            if(RefCitTab == 0)
              referencesSearch.CurrentPage = value;
            else
              citationSearch.CurrentPage = value;
            break;
          case 2:
            DocReferences.CurrentPage = value;
            break;
          default:
            break;
        }
        ViewModel?.OnPropertyChanged(nameof(CurrentPage));
      }
    }

    /// <summary>
    /// Unlike CurrentPage, every tab other than 0 and 1 falls through to DocReferences. The
    /// reference and citation totals are set by UpdatePaperAsync from the paper's counts.
    /// </summary>
    public int TotalPages
    {
      get
      {
        switch(searchTab)
        {
          case 0:
            return fullTextSearch.TotalPages;
          case 1:
            return RefCitTab == 0 ? referencesSearch.TotalPages : citationSearch.TotalPages;
          default:
            return DocReferences.TotalPages;
        }
      }
    }

    private int refCitTab = 0;
    /// <summary>
    /// Chooses references (0) or citations inside tab 1. Most branches treat any nonzero value as
    /// citations, but Update and ExecuteAddSelectedCommand require exactly 1.
    /// </summary>
    public int RefCitTab
    {
      get { return refCitTab; }
      set 
      {
        refCitTab = value;
        ViewModel?.OnPropertyChanged(nameof(CurrentPage));
        ViewModel?.OnPropertyChanged(nameof(TotalPages));
      }
    }

    /// <summary>
    /// Line whose context menu opened last, set by
    /// ReferenceSearchExpressionContent.ContextMenuOpening and read by ExecuteSearchOnIDCommand.
    /// </summary>
    public ReferenceSearchExpressionContent SelectedItem;

    /// <summary>
    /// Registers with the provider as a command processor, then builds the four search objects with
    /// this as their parent; the view model is assigned last, once they exist.
    /// </summary>
    public ReferenceSearchContent(IDataProvider dataProvider) : base(null)
    {
      this.dataProvider = dataProvider;
      this.dataProvider.AddCommandProcessor(this);
      this.TypeComparer = dataProvider.TypeComparer;
      fullTextSearch = new FullTextSearch(dataProvider, this);
      referencesSearch = new ReferencesSearch(dataProvider, this);
      citationSearch = new CitationSearch(dataProvider, this);
      DocReferences = new DocumentReferences(dataProvider, this);
      this.ViewModel = new ReferenceSearchViewModel(this);
    }

    /// <summary>
    /// After the base handling, a document settings update or a change refreshes the document
    /// reference list, but only while tab 2 is showing.
    /// </summary>
    public override void ExternalCommandComplete(IActionCommand command)
    {
      base.ExternalCommandComplete(command);
      switch (command.Command)
      {
        case ActionCommandType.UpdateDocumentSettings:
        case ActionCommandType.HasChanged:
          if(SearchTab == 2)
            DocReferences.Update();
          break;
      }
    }

    /// <summary>
    /// Returns a list of two settings: the document notation and the parent-content setting from
    /// BuildParentTypeSetting.
    /// </summary>
    public override MathOnlyObj BuildModuleSettings()
    {
      int id;
      id = NamesNotation.Document;
      MathOnlyObj notationSetting = new MathOnlyObj(NamesSettings.NotationSetting) { new MathOnlyObj(id) };
      return new MathOnlyObj(NamesCode.List) { notationSetting, BuildParentTypeSetting() };
    }

    /// <summary>
    /// Tab 2 reports no parent content (None); the search tabs report DocumentModule. The result
    /// follows whichever tab is active when it is called.
    /// </summary>
    private MathOnlyObj BuildParentTypeSetting()
    {
      MathOnlyObj parentTypeSetting = new MathOnlyObj(NamesSettings.ParentContentSetting);
      if(searchTab == 2)
        parentTypeSetting.Add(new MathOnlyObj(NamesCore.None));
      else
        parentTypeSetting.Add(new MathOnlyObj(NamesSettings.DocumentModule));
      return parentTypeSetting;
    }

    /// <summary>
    /// Rerenders only the reference or citation list picked by RefCitTab; the full-text and
    /// document lists are not touched here.
    /// </summary>
    public override void UpdateRendering()
    {
      if(RefCitTab == 0)
        referencesSearch.UpdateRendering();
      else
        citationSearch.UpdateRendering();
      return;
    }

    internal override MathInfo GetRequiredType(ITypeComparer typeComparer)
    {
      return null;
    }

    /// <summary>
    /// UpdateCommand is applied to the command before the data provider processes it.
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
    /// Two copy commands: this class's CopyCommand copies the searched paper line, while the shared
    /// CommandList.CopyCommand copies the selected rows of the active list.
    /// </summary>
    internal override CommandBindingCollection SetupCommands()
    {
      CommandBindingCollection bindingCollection = base.SetupCommands();
      bindingCollection.Add(new CommandBinding(CopyCommand, ExecuteCopySearchReference));
      bindingCollection.Add(new CommandBinding(CommandList.CopyCommand, ExecuteCopy));
      bindingCollection.Add(new CommandBinding(ReferenceSearchCommand, ExecuteReferenceSearch));
      bindingCollection.Add(new CommandBinding(FullTextSearchCommand, ExecuteFullTextSearch));
      bindingCollection.Add(new CommandBinding(FirstCommand, ExecuteFirstCommand));
      bindingCollection.Add(new CommandBinding(PreviousCommand, ExecutePreviousCommand));
      bindingCollection.Add(new CommandBinding(NextCommand, ExecuteNextCommand));
      bindingCollection.Add(new CommandBinding(LastCommand, ExecuteLastCommand));
      bindingCollection.Add(new CommandBinding(ClearHighlightsCommand, ExecuteClearHighlightsCommand));
      bindingCollection.Add(new CommandBinding(SearchOnIDCommand, ExecuteSearchOnIDCommand));
      bindingCollection.Add(new CommandBinding(ClearDOITextBoxCommand, ExecuteClearDOICommand));
      bindingCollection.Add(new CommandBinding(ClearFullTextBoxCommand, ExecuteClearFullTextCommand));
      bindingCollection.Add(new CommandBinding(AddSelectedCommand, ExecuteAddSelectedCommand));
      bindingCollection.Add(new CommandBinding(DeleteSelectedCommand, ExecuteDeleteSelectedCommand));
      bindingCollection.Add(new CommandBinding(DocumentReferences.AddFilterCommand, DocReferences.ExecuteAddFilterCommand));
      return bindingCollection;
    }

    /// <summary>
    /// Acts only on tab 2, and an empty selection sends no command. The selection is turned into a
    /// list before it goes into the delete command.
    /// </summary>
    private void ExecuteDeleteSelectedCommand(object sender, ExecutedRoutedEventArgs e)
    {
      if(SearchTab == 2)
      {
        IEnumerable<MathOnlyObj> selected = DocReferences.GetSelected();
        if(selected.Any())
        {
          DeleteDocumentReferencesCommand deleteCommand = new DeleteDocumentReferencesCommand(selected.ToList(), dataProvider);
          ProcessCommand(deleteCommand);
        }
      }
    }

    /// <summary>
    /// Takes the selection from references (RefCitTab 0) or citations (1); any other RefCitTab
    /// leaves selected null, so nothing is added.
    /// </summary>
    private void ExecuteAddSelectedCommand(object sender, ExecutedRoutedEventArgs e)
    {
      IEnumerable<MathOnlyObj> selected = null;
      if(RefCitTab == 0)
        selected = referencesSearch.GetSelected();
      else if(RefCitTab == 1)
        selected = citationSearch.GetSelected();
      if(selected != null && selected.Any())
      {
        AddDocumentReferencesCommand addCommand = new AddDocumentReferencesCommand(selected.ToList(), dataProvider);
        ProcessCommand(addCommand);
      }
    }

    private void ExecuteClearFullTextCommand(object sender, ExecutedRoutedEventArgs e)
    {
      // Clears the box and gives it both logical and keyboard focus so typing resumes there; does
      // nothing if the view is not a ReferenceSearch.
      if (View as ReferenceSearch is ReferenceSearch p)
      {
        p.fullTextSearchTextBox.Clear();
        p.fullTextSearchTextBox.Focus();
        Keyboard.Focus(p.fullTextSearchTextBox);
      }
    }

    private void ExecuteClearDOICommand(object sender, ExecutedRoutedEventArgs e)
    {
      if(View as ReferenceSearch is ReferenceSearch p)
      {
        p.doiTextBox.Clear();
        p.doiTextBox.Focus();
        Keyboard.Focus(p.doiTextBox);
      }
    }

    /// <summary>
    /// Reads the right-clicked line's expression, which must have two parameters with the first
    /// being a (type, identifier) pair; any other shape does nothing. Example: a pair (Arxiv, text)
    /// sets the search string to that text, selects index 1 and runs the ID search. An unrecognised
    /// type keeps the previous index.
    /// </summary>
    private void ExecuteSearchOnIDCommand(object sender, ExecutedRoutedEventArgs e)
    {
      if(SelectedItem != null)
      {
        MathOnlyObj expr = SelectedItem.HighlightExpression.MathExpr;
        if(expr.ParameterCount == 2)
        {
          MathOnlyObj referInfo = expr.Parameter(1);
          if(referInfo.ParameterCount == 2)
          {
            MathOnlyObj referenceType = referInfo.Parameter(1);
            MathOnlyObj identifier = referInfo.Parameter(2);
            this.ReferenceSearchString = identifier.Properties.GetText();
            ViewModel.OnPropertyChanged(nameof(ReferenceSearchString));
            if(referenceType.NameID == NamesReference.DOI)
              this.SelectedSearchIndex = 0;
            else if(referenceType.NameID == NamesReference.Arxiv)
              this.SelectedSearchIndex = 1;
            else if(referenceType.NameID == NamesReference.CorpusId)
              this.SelectedSearchIndex = 2;
            ViewModel.OnPropertyChanged(nameof(SelectedSearchIndex));
            // Passes null sender and args; ExecuteReferenceSearch uses neither.
            ExecuteReferenceSearch(null, null);
          }
        }
      }
    }

    /// <summary>
    /// Clears highlights only in the reference or citation list chosen by RefCitTab.
    /// </summary>
    private void ExecuteClearHighlightsCommand(object sender, ExecutedRoutedEventArgs e)
    {
      if(RefCitTab == 0)
        referencesSearch.ClearHighlights();
      else
        citationSearch.ClearHighlights();
    }

    /// <summary>
    /// Wraps the searched paper's expression as ClipboardList holding ClipboardItem(Expression,
    /// expression) and places the built data object on the clipboard. Returns early before any ID
    /// search has run.
    /// </summary>
    private void ExecuteCopySearchReference(object sender, ExecutedRoutedEventArgs e)
    {
      if (ReferenceExpression == null)
        return;
      MathOnlyObj search = (ReferenceExpression.Content as ReferenceSearchExpressionContent).HighlightExpression.MathExpr;
      MathOnlyObj expr = new MathOnlyObj(NamesClipboard.ClipboardItem)
      {
        new MathOnlyObj(NamesClipboard.Expression),
        search
      };

      MathOnlyObj clipboardItem =  new MathOnlyObj(NamesClipboard.ClipboardList)
      {
        expr
      };
      ClipboardExpressionList clipboard = new ClipboardExpressionList(DataProvider);
      clipboard.AddClipboardExpression(clipboardItem);
      
      SymExpressionClipboard.SetDataObject(clipboard.BuildDataObject());
    }

    /// <summary>
    /// Tab 0 copies from full-text results; every other tab, tab 2 included, copies from the
    /// reference or citation list chosen by RefCitTab.
    /// </summary>
    public void ExecuteCopy(object sender, ExecutedRoutedEventArgs e)
    {
      if(searchTab == 0)
        fullTextSearch.ExecuteCopy();
      else if(RefCitTab == 0)
        referencesSearch.ExecuteCopy();
      else
        citationSearch.ExecuteCopy();
    }

    protected void ExecuteReferenceSearch(object sender, ExecutedRoutedEventArgs e)
    {
      ExecuteSearchByID();
    }

    /// <summary>
    /// Scrolls up, builds a line for the paper from the current ID string and starts
    /// UpdatePaperAsync to fill it in. Without waiting, both reference and citation lists go back
    /// to page 1, and only the visible one is queried now.
    /// </summary>
    private void ExecuteSearchByID()
    {
      (View as ReferenceSearch).ScrollToTop();
      ReferenceSearchExpressionContent line = ReferenceSearchBase.BuildLine(this.ReferenceSearchString, "", ReferenceSearchContextMenu.Menu, this);
      ReferenceExpression = line.ViewModel as ReferenceSearchExpressionViewModel;
      // Runs alongside the list query below; the totals it sets arrive later and raise their own
      // notifications.
      Task.Run(() => UpdatePaperAsync(line));
      referencesSearch.CurrentPage = 1;
      citationSearch.CurrentPage = 1;
      if(RefCitTab == 0)
        UpdateReferencesSearch();
      else
        UpdateCitationSearch();
      ViewModel?.OnPropertyChanged(nameof(CurrentPage));
      ViewModel?.OnPropertyChanged(nameof(TotalPages));
    }

    /// <summary>
    /// Copies the current ID type and string into the citation search before Update, so it queries
    /// with the latest selector values; UpdateReferencesSearch does the same for references.
    /// </summary>
    private void UpdateCitationSearch()
    {
      citationSearch.SearchType = SearchType;
      citationSearch.IDString = ReferenceSearchString;
      citationSearch.Update();
    }

    private void UpdateReferencesSearch()
    {
      referencesSearch.SearchType = SearchType;
      referencesSearch.IDString = ReferenceSearchString;
      referencesSearch.Update();
    }

    /// <summary>
    /// Copies the full-text query string into the search object before Update runs it.
    /// </summary>
    private void UpdateFullTextSearch()
    {
      fullTextSearch.SearchString = FullTextSearchString;
      fullTextSearch.Update();
    }

    /// <summary>
    /// Each new full-text search restarts at page 1 before querying.
    /// </summary>
    private void ExecuteFullTextSearch(object sender, ExecutedRoutedEventArgs e)
    {
      (View as ReferenceSearch).ScrollToTop();
      fullTextSearch.CurrentPage = 1;
      UpdateFullTextSearch();
      ViewModel?.OnPropertyChanged(nameof(CurrentPage));
      ViewModel?.OnPropertyChanged(nameof(TotalPages));
    }

    /// <summary>
    /// Any index outside 0 to 2 falls back to DOI.
    /// </summary>
    private ReferenceSearchType GetSearchType()
    {
      switch(SelectedSearchIndex)
      {
        case 0:
          return ReferenceSearchType.DOI;
        case 1:
          return ReferenceSearchType.Arxiv;
        case 2:
          return ReferenceSearchType.CorpusId;
        default:
          return ReferenceSearchType.DOI;
      }
    }

    /// <summary>
    /// Fetches the paper by the current ID type and string with the field list below, then sets
    /// each page total to the ceiling of count over ReferenceSearchBase.ItemsPerPage. Example: with
    /// 20 per page, 45 references give ceil(2.25) = 3 pages. A count that does not parse as an
    /// integer gives 0 pages, which lifts Next's upper bound.
    /// </summary>
    private async void UpdatePaperAsync(ReferenceSearchExpressionContent line)
    {
      ReferenceSearchType searchType = GetSearchType();
      string fields = "paperId,title,authors,journal,venue,externalIds,citationCount,referenceCount,isOpenAccess,year,publicationDate,abstract";
      SemanticScholarReference paper = await SemanticScholarAPI.GetPaperAsync(searchType, ReferenceSearchString, fields);
      if(Int32.TryParse(paper.ReferenceCount, out int refTotal))
        referencesSearch.TotalPages = (int)Math.Ceiling((double)refTotal / ReferenceSearchBase.ItemsPerPage);
      else
        referencesSearch.TotalPages = 0;
      if(Int32.TryParse(paper.CitationCount, out int citTotal))
        citationSearch.TotalPages = (int)Math.Ceiling((double)citTotal / ReferenceSearchBase.ItemsPerPage);
      else
        citationSearch.TotalPages = 0;
      ViewModel?.OnPropertyChanged(nameof(CurrentPage));
      ViewModel?.OnPropertyChanged(nameof(TotalPages));
      // The line's expression is replaced and rerendered on the UI thread through the dispatcher;
      // with no current Application this step is skipped.
      System.Windows.Application.Current?.Dispatcher.Invoke(() => { line.HighlightExpression.MathExpr.ReplaceBy(paper.Expression);
                                                                    line.SetRenderingChanged(true);
                                                                    line.UpdateRendering();
                                                                    ViewModel.OnPropertyChanged(nameof(ReferenceExpression));
                                                                  } );
    }

    /// <summary>
    /// Moves to the last page only when not already there; with TotalPages 0 nothing happens.
    /// </summary>
    private void ExecuteLastCommand(object sender, ExecutedRoutedEventArgs e)
    {
      if(this.CurrentPage < this.TotalPages)
      {
        this.CurrentPage = this.TotalPages;
        Update();
      }
    }

    /// <summary>
    /// A total of 0 lifts the upper bound. Example: page 3 of 3 stays put, while page 3 with a
    /// total of 0 moves to 4.
    /// </summary>
    private void ExecuteNextCommand(object sender, ExecutedRoutedEventArgs e)
    {
      if(this.CurrentPage < this.TotalPages || this.TotalPages == 0)
      {
        this.CurrentPage++;
        Update();
      }
    }

    /// <summary>
    /// Both First and Previous stop at page 1.
    /// </summary>
    private void ExecuteFirstCommand(object sender, ExecutedRoutedEventArgs e)
    {
      if(this.CurrentPage > 1)
      {
        this.CurrentPage = 1;
        Update();
      }
    }

    private void ExecutePreviousCommand(object sender, ExecutedRoutedEventArgs e)
    {
      if(this.CurrentPage > 1)
      {
        this.CurrentPage--;
        Update();
      }
    }

    /// <summary>
    /// Requeries the active list at CurrentPage. On tab 1 an empty ID string skips the query, so
    /// paging before any ID search fetches nothing. Tab 2 passes the page to DocReferences before
    /// updating it.
    /// </summary>
    internal void Update()
    {
      (View as ReferenceSearch)?.ScrollToTop();
      if(searchTab == 0)
        UpdateFullTextSearch();
      else if(searchTab == 1)
      {
        if(RefCitTab == 0 && ReferenceSearchString.Length > 0)
          UpdateReferencesSearch();
        else if(RefCitTab == 1 && ReferenceSearchString.Length > 0)
          UpdateCitationSearch();
      }
      else if(searchTab == 2)
      {
        this.DocReferences.CurrentPage = this.CurrentPage;
        this.DocReferences.Update();
      }
      ViewModel.OnPropertyChanged(nameof(CurrentPage));
      ViewModel.OnPropertyChanged(nameof(TotalPages));
    }
    /// <summary>
    /// Sends a shift-click range highlight to the reference or citation list, following RefCitTab.
    /// </summary>
    internal void ShiftHighlight(ReferenceSearchExpressionContent clickedLine)
    {
      if(RefCitTab == 0)
        referencesSearch.ShiftHighlight(clickedLine);
      else
        citationSearch.ShiftHighlight(clickedLine);
    }

    /// <summary>
    /// Takes the ID node from refSearchExpr and sets the type index and search string from its
    /// (type, identifier) pair. It then runs the ID search and switches to tab 1. The view-model
    /// notices follow once all values are final. A node that does not match the ID name with
    /// exactly two parameters leaves everything unchanged.
    /// </summary>
    internal void SetReferenceSearchExpression(MathOnlyObj refSearchExpr)
    {
      MathOnlyObj referInfo = refSearchExpr.GetByName(NamesReference.ID);
      if(referInfo.NameID == NamesReference.ID && referInfo.ParameterCount == 2)
      {
        MathOnlyObj referenceType = referInfo.Parameter(1);
        MathOnlyObj identifier = referInfo.Parameter(2);
        if(referenceType.NameID == NamesReference.DOI)
          this.SelectedSearchIndex = 0;
        else if(referenceType.NameID == NamesReference.Arxiv)
          this.SelectedSearchIndex = 1;
        else if(referenceType.NameID == NamesReference.CorpusId)
          this.SelectedSearchIndex = 2;
        this.ReferenceSearchString = identifier.Properties.GetText();
        ExecuteSearchByID();
        SearchTab = 1;
        ViewModel.OnPropertyChanged(nameof(SearchTab));
        ViewModel.OnPropertyChanged(nameof(ReferenceSearchString));
        ViewModel.OnPropertyChanged(nameof(SelectedSearchIndex));
      }
    }
  }
}
