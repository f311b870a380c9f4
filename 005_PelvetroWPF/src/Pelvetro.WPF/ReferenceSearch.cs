/*
 * Fetches pages of paper records from the Semantic Scholar API and shows each one as a numbered,
 * selectable line in a highlightable list. A shared base class holds the list, the paging state,
 * range highlighting and copying to the clipboard. Three subclasses each implement
 * UpdateDisplayList, and they differ only in which API call fetches the page: a free-text search,
 * the references of a paper, or the citations of a paper. Update posts UpdateDisplayList to the
 * WPF dispatcher. That method turns CurrentPage into an offset, awaits one page, drops records
 * without a paper id and rebuilds the list. If it fails, it adds an error line instead.
 */
using Exceptionless;
using Newtonsoft.Json;
using RestEase;
using Pelvetro.DataController;
using Pelvetro.Engine;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace Pelvetro.WPF
{
    internal abstract class ReferenceSearchBase
    {

        /// <summary>
        /// Page size for every request. The offset is (CurrentPage - 1) * ItemsPerPage, so page 3
        /// starts at record 50.
        /// </summary>
        public const int ItemsPerPage = 25;
        public bool ReferenceListCurrent;

        public virtual int CurrentPage { get; set; } = 1;

        public IDataProvider DataProvider
        {
            get { return dataProvider; }
        }
        public ObservableCollection<ReferenceSearchExpressionViewModel> Items { get { return displayList.Items; } }
        protected List<Citation> referenceList = new();
        /// <summary>
        /// The same context menu is handed to every line that UpdateLineNew or BuildLine creates.
        /// </summary>
        protected SymContextMenu itemMenu = ReferenceSearchContextMenu.Menu;

        protected readonly HighlightableList<ReferenceSearchExpressionViewModel, ReferenceSearchExpressionContent> displayList = new();

        protected ContentBase parentContent;
        private readonly IDataProvider dataProvider;

        public ReferenceSearchBase(IDataProvider dataProvider, ContentBase parentContent)
        {
            this.dataProvider = dataProvider;
            this.parentContent = parentContent;

        }

        public void UpdateRendering()
        {
            foreach (var item in displayList)
            {
                item.UpdateRendering();
            }
        }

        /// <summary>
        /// CanExecute is only set to true when at least one line is selected. Handled is set in
        /// both cases, so the query is answered here either way.
        /// </summary>
        private void CanExecuteCopy(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            foreach (ReferenceSearchExpressionContent item in displayList)
            {
                if (item.Selected)
                {
                    e.CanExecute = true;
                    break;
                }
            }
            e.Handled = true;

        }

        /// <summary>
        /// Lazy: the selection is read while the caller enumerates. Each selected line's expression
        /// is wrapped in a new MathOnlyObj.
        /// </summary>
        public IEnumerable<MathOnlyObj> GetSelected()
        {
            foreach (var item in displayList)
            {
                if (item.Selected)
                {
                    yield return new MathOnlyObj(item.HighlightExpression.MathExpr);
                }
            }

        }

        public virtual int TotalPages { get; set; }
        public string Error { get; set; }

        /// <summary>
        /// Gathers the selected expressions into one content list, then nests it as ClipboardList
        /// &gt; ClipboardItem(Expression, content) before handing it to the clipboard.
        /// </summary>
        public void ExecuteCopy()
        {
            var toClipboard = new MathOnlyObj(NamesActiveDotRegions.ContentList);

            foreach (var item in GetSelected())
            {
                toClipboard.Add(item);
            }
            // A single selection is unwrapped through the 1-based Parameter(1), so the clipboard
            // holds the bare expression rather than a list of one.
            if (toClipboard.ParameterCount == 1)
            {
                toClipboard = toClipboard.Parameter(1);
            }

            var clipboardItem = new MathOnlyObj(NamesClipboard.ClipboardItem)
            {
                new MathOnlyObj(NamesClipboard.Expression),
                toClipboard,
            };
            var cbItems = new MathOnlyObj(NamesClipboard.ClipboardList) { clipboardItem };

            var cbSet = new ClipboardExpressionList(DataProvider);

            cbSet.AddClipboardExpression(cbItems);
            SymExpressionClipboard.SetDataObject(cbSet.BuildDataObject());
        }

        public void Update()
        {
            // Returns right away, and the list is rebuilt later on the UI thread. If there is no
            // Application, nothing is scheduled.
            Application.Current?.Dispatcher.BeginInvoke(new Action(async () =>
            {
                await UpdateDisplayList();
            }));
        }
        public abstract Task UpdateDisplayList();

        /// <summary>
        /// Builds a line for a reference known only by its DOI, with no fetched fields.
        /// </summary>
        public static ReferenceSearchExpressionContent BuildLine(string id, string index, SymContextMenu itemMenu, ContentBase parentContent)
        {
            var tempDOI = new MathOnlyObj(NamesReference.ID)
                {
                    new MathOnlyObj(NamesReference.DOI),
                    MathCommon.NewText(id)

                };

            var temp = new MathOnlyObj(NamesReference.ReferenceObject) { tempDOI };


            return new ReferenceSearchExpressionContent(temp, index, itemMenu, parentContent);
        }

        /// <summary>
        /// Each line is created and added on the dispatcher thread. Because the work is posted,
        /// lines appear only after the calling method has returned.
        /// </summary>
        protected void UpdateLineNew(string index, MathOnlyObj expr)
        {

            Application.Current?.Dispatcher.BeginInvoke(new Action(() =>
            {
                var line = new ReferenceSearchExpressionContent(expr, index, itemMenu, parentContent);
                displayList.Add(line);
                // The line is marked as changed before UpdateRendering is called on it.
                line.SetRenderingChanged(true);
                line.UpdateRendering();
            }));
        }


        internal void ShiftHighlight( ReferenceSearchExpressionContent clickedLine)
        {
            ReferenceSearchExpressionContent start = null;

            foreach (ReferenceSearchExpressionContent searchResult in displayList)
            {
                if (start == null)
                {
                    start = searchResult;

                }
                else if (searchResult.Selected)
                {
                    start = searchResult;
                }

                if (searchResult == clickedLine)
                {
                    break;
                }
            }

            bool inside = false;
            foreach (ReferenceSearchExpressionContent item in displayList)
            {
                if (item == start)
                {
                    inside = true;
                }
                else if (item == clickedLine)
                {
                    break;
                }
                else
                {
                    if (inside)
                    {
                        item.SetHighlight();
                    }
                }
            }
        }

        internal void ClearHighlights()
        {
            foreach (ReferenceSearchExpressionContent item in displayList)
            {
                item.ClearHighlight(null);
            }
        }

        /// <summary>
        /// Clears the list and numbers the rows from offset + 1. With offset 25, the rows are
        /// labelled "26", "27" and so on, so numbering continues across pages.
        /// </summary>
        protected void UpdateDisplay(IEnumerable<MathOnlyObj> refList, int offset)
        {
            displayList.Clear();

            // An empty page becomes a single None line with an empty index, so the list is never
            // blank.
            if (!refList.Any())
            {
                var none = new MathOnlyObj(NamesCore.None);
                UpdateLineNew("", none);
                return;
            }

            int index = offset;

            foreach (var item in refList)
            {
                index++;
                UpdateLineNew(index.ToString(), item);
            }

        }

        /// <summary>
        /// Turns a failure into an Error expression that holds readable text.
        /// </summary>
        protected static MathOnlyObj GetErrorExpression(Exception ex)
        {
            MathOnlyObj errorExpression;
            if (ex is ApiException restEaseException)
            {
                APIExceptionObject apiExceptionInfo = null;
                try
                {
                    // A null body is treated as an empty string. If deserialization yields null or
                    // throws a JsonException, the fallback below uses the exception's own message.
                    apiExceptionInfo = JsonConvert.DeserializeObject<APIExceptionObject>(restEaseException.Content ?? string.Empty);
                }
                catch (JsonException)
                {
                }
                errorExpression = new MathOnlyObj(NamesReference.Error)
                {
                    MathCommon.NewText(apiExceptionInfo?.Message ?? ex.Message)
                };
            }
            else
            {
                errorExpression = new MathOnlyObj(NamesReference.Error)
                {
                    MathCommon.NewText(ex.Message)
                };
            }

            return errorExpression;
        }
    }
    /// <summary>
    /// Runs a free-text query taken from SearchString.
    /// </summary>
    internal class FullTextSearch : ReferenceSearchBase
    {
        public string SearchString = string.Empty;

        public FullTextSearch(IDataProvider dataProvider, ContentBase parentContent) : base(dataProvider, parentContent)
        {


        }

        override public async Task UpdateDisplayList()
        {
            Error = string.Empty;

            try
            {
                // Comma-separated fields requested for each paper. The same list is used by all
                // three searches.
                var fields = "paperId,title,authors,journal,venue,externalIds,citationCount,referenceCount,isOpenAccess,year,publicationDate";
                var offset = (CurrentPage - 1) * ItemsPerPage;
                var references = await SemanticScholarAPI.GetReferenceSearchAsync(SearchString, fields, ItemsPerPage, offset);

                // Records with a null PaperId are skipped, so a page can hold fewer than
                // ItemsPerPage rows. The row numbers still start from the page offset.
                UpdateDisplay(references.Where(item => item.PaperId != null).Select(item => item.Expression), offset);
            }
            catch (Exception ex)
            {
                // The list is only cleared inside UpdateDisplay. An exception thrown before it
                // runs therefore adds the error line after the rows already shown.
                UpdateLineNew("", GetErrorExpression(ex));
            }

        }

    }

    internal class ReferencesSearch : ReferenceSearchBase
    {
        /// <summary>
        /// SearchType and IDString together identify the paper whose references are listed.
        /// </summary>
        public ReferenceSearchType SearchType;
        public string IDString = string.Empty;
        public ReferencesSearch(IDataProvider dataProvider, ContentBase parentContent) : base(dataProvider, parentContent)
        {
        }

        override public async Task UpdateDisplayList()
        {
            Error = string.Empty;
            try
            {
                var fields = "paperId,title,authors,journal,venue,externalIds,citationCount,referenceCount,isOpenAccess,year,publicationDate";
                var offset = (CurrentPage - 1) * ItemsPerPage;
                // Same paging and filtering as the full-text search, but the call lists the papers
                // that the given paper references.
                var references = await SemanticScholarAPI.GetReferences(SearchType, IDString, fields, ItemsPerPage, offset);
                UpdateDisplay(references.Where(item => item.PaperId != null).Select(item => item.Expression), offset);

            }
            catch (Exception ex)
            {
                UpdateLineNew("", GetErrorExpression(ex));
            }
        }
    }
    internal class CitationSearch : ReferenceSearchBase
    {
        /// <summary>
        /// SearchType and IDString identify the paper whose citing papers are listed.
        /// </summary>
        public ReferenceSearchType SearchType;
        public string IDString = string.Empty;
        public CitationSearch(IDataProvider dataProvider, ContentBase parentContent) : base(dataProvider, parentContent)
        {
        }

        override public async Task UpdateDisplayList()
        {
            Error = string.Empty;

            try
            {
                var fields = "paperId,title,authors,journal,venue,externalIds,citationCount,referenceCount,isOpenAccess,year,publicationDate";
                var offset = (CurrentPage - 1) * ItemsPerPage;
                // Lists the papers that cite the given paper, one page at the computed offset.
                var references = await SemanticScholarAPI.GetCitations(SearchType, IDString, fields, ItemsPerPage, offset);
                UpdateDisplay(references.Where(item => item.PaperId != null).Select(item => item.Expression), offset);

            }
            catch (Exception ex)
            {
                // As with the other searches, the error line is added without clearing any
                // existing rows first.
                UpdateLineNew("", GetErrorExpression(ex));
            }

        }
    }
}
