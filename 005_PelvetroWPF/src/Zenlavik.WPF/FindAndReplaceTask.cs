/*
 * Runs one find-and-replace search as a queued task. The constructor captures every search setting
 * and the shared Canceler. Run executes FindAndReplaceProcessor and posts UpdateUI to the given UI
 * context, and UpdateUI hands the results to FindAndReplaceResultsContent.DisplaySearchResults.
 */
using Zenlavik.DataController;
using Zenlavik.Engine;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Zenlavik.WPF
{
    public class FindAndReplaceTask : SymTaskBase
    {
        private readonly FindAndReplaceResultsContent resultsContent;
        private readonly MathOnlyObj findExpr;
        private readonly MathOnlyObj replaceExpr;
        private readonly FindType whichFind;
        private readonly FindIncludeType whichInclude;
        private readonly FindReplaceMode mode;
        private readonly IObjectDataProvider dataProvider;
        /// <summary>
        /// Written by Run and read by UpdateUI after the post.
        /// </summary>
        private IEnumerable<FindItem> results;
        
        public FindAndReplaceTask(FindAndReplaceResultsContent resultsContent, MathOnlyObj findExpr, MathOnlyObj replaceExpr,
                    FindType whichFind, FindIncludeType whichInclude, FindReplaceMode mode,
                    IObjectDataProvider dataProvider, Canceler cancel) : base(cancel)
        {
            this.resultsContent = resultsContent;
            this.findExpr = findExpr;
            this.replaceExpr = replaceExpr;
            this.whichFind = whichFind;
            this.whichInclude = whichInclude;
            this.mode = mode;
            this.dataProvider = dataProvider;
        }

        public override SymTaskType TaskType { get { return SymTaskType.FindAndReplace; } }

        public override void Run(SynchronizationContext uiContext)
        {
            // If the search was canceled before it started, nothing is posted and
            // DisplaySearchResults is not called.
            if (!WasCanceled)
            {
                FindAndReplaceProcessor processor = new FindAndReplaceProcessor(whichFind, whichInclude, mode, dataProvider, this.cancel);
                // ToList forces the whole search to run here inside Run, not later when the UI
                // enumerates the results.
                results = processor.Find(findExpr, replaceExpr).ToList();
                uiContext.Post(new SendOrPostCallback(UpdateUI), null);
            }
        }

        public override void UpdateUIError(object state) { }

        private void UpdateUI(object state)
        {
            resultsContent.DisplaySearchResults(mode, results);
        }


    }
}
