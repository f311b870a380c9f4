/*
 * Shows the current document's reference list one page at a time, 25 items per page, after passing
 * it through a composite filter. UpdateDisplayList rebuilds the cached filtered list only when the
 * filter reports a change or the document's reference list has a different ID. It then takes the
 * current page from that cache and hands it to the base class display. TotalPages is worked out
 * from the same cache, so it reflects the last rebuild.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

using Pelvetro.DataController;
using Pelvetro.Engine;

namespace Pelvetro.WPF
{
    class DocumentReferences : ReferenceSearchBase
    {
        public static RoutedUICommand AddFilterCommand { get; } = new RoutedUICommand("Add filter", "AddFilterCommand", typeof(CommandList));

        public DocumentReferencesFilter DocRefFilter {get;} = new DocumentReferencesFilter();
        public List<IDocumentReferenceFilter> DocumentReferenceFilters = new();
        public ObservableCollection<string> FilterTypes { get; set; } = new ObservableCollection<string>() { "Text", "Tag", "Date"};
        public string SelectedFilterType { get; set; } = "Text";
        public IDocumentReferenceFilter? SelectedFilter {get;set;}

        /// <summary>
        /// Rounds up: 51 filtered items give 3 pages, and an empty list gives 0.
        /// </summary>
        public override int TotalPages => (int)Math.Ceiling(filteredList.Count / 25.0);

        /// <summary>
        /// ID of the reference list the cache was last built from; starting at Guid.Empty forces a
        /// rebuild on first use.
        /// </summary>
        System.Guid lastId = System.Guid.Empty;

        List<MathOnlyObj> filteredList = new();

        public DocumentReferences(IDataProvider dataProvider, ContentBase parentContent) : base(dataProvider, parentContent)
        {
            itemMenu = DocumentReferenceContextMenu.Menu;
        }

        public override async Task UpdateDisplayList()
        {
            try
            {
                if (DataProvider.Doc != null && DataProvider.Doc.DocumentReferenceList != null)
                {
                    // ApplyFilter clears HasChanged, so later calls reuse filteredList until the
                    // filter or the list changes again.
                    if (DocRefFilter.HasChanged || (lastId != DataProvider.Doc.DocumentReferenceList.ID))
                    {
                        filteredList = DocRefFilter.ApplyFilter(DataProvider.Doc.DocumentReferenceList.Items).ToList();
                        lastId = DataProvider.Doc.DocumentReferenceList.ID;
                    }

                    IEnumerable<MathOnlyObj> currentPage = GetCurrentPage(filteredList);
                    // Position of the page's first item within the whole filtered list, e.g. 25 on
                    // page 2.
                    int itemOffset = (CurrentPage - 1) * 25;

                    UpdateDisplay(currentPage, itemOffset);
                }
            }
            catch (Exception ex)
            {
                // Any failure is shown as a single error line instead of reaching the caller.
                UpdateLineNew("", GetErrorExpression(ex));
            }

            await Task.CompletedTask;
        }

        private IEnumerable<MathOnlyObj> GetCurrentPage(List<MathOnlyObj> filteredList)
        {
            int index = 0;

            // Page 2 covers indexes 25 through 49. The loop stops right after yielding the page's
            // last item, so later items are never walked.
            int pageStart = (CurrentPage - 1) * 25;
            int pageEnd = (CurrentPage * 25) - 1;

            foreach (MathOnlyObj item in filteredList)
            {
                if (index >= pageStart)
                {
                    yield return item;

                    if (index == pageEnd)
                        break;
                }

                index++;
            }
        }

        internal void ExecuteAddFilterCommand(object sender, ExecutedRoutedEventArgs e)
        {
            switch (SelectedFilterType)
            {
                case "Text":

                    break;

                case "Tag":

                    break;

                case "Date":

                    break;
            }
        }
    }
}
