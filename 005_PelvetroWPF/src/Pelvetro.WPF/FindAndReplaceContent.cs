/*
 * Holds the Find and Replace pane's state: an editable find expression, an editable replacement,
 * the mode, and a FindAndReplaceResultsContent that runs and lists the search.
 * FindAndReplaceViewModel attaches the two expressions' view models to the view's canvases, and it
 * repeats that wiring whenever the mode or the find expression changes. The ExecuteFind command
 * cancels a running search or starts a new one with the current expressions. The replacement is
 * passed only in Replace mode.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using Pelvetro.DataController;
using Pelvetro.Engine;
using Pelvetro.VisualDisplay;

namespace Pelvetro.WPF
{
    /// <summary>
    /// The Find and Replace pane: the expression to find, the replacement (in replace mode) and the results of the search.
    /// </summary>
    public class FindAndReplaceContent : ModuleContentBase
    {
        private FindReplaceMode mode = FindReplaceMode.Find;
        /// <summary>
        /// Both options are readonly, so every search run from this pane uses Exact matching over
        /// All.
        /// </summary>
        private readonly FindType whichFind = FindType.Exact;
        private readonly FindIncludeType whichInclude = FindIncludeType.All;

        public FindAndReplaceResultsContent Results { get; }
        public MathExpressionContent FindExpression { get; private set; }
        public MathExpressionContent ReplaceExpression { get; private set; }

        public FindReplaceMode Mode
        {
            get { return mode; }
            set
            {
                mode = value;
                // The mode is pushed to the results so their items show or hide replacements; the
                // view model then re-reads ReplaceVisibility and rewires the canvases.
                Results.Mode = value;
                ViewModel.OnPropertyChanged("ReplaceVisibility");
                (ViewModel as FindAndReplaceViewModel)?.UpdateView();
            }
        }

        // the expressions entered in the pane stand under the document's find and replace node
        public override MemberContainer Container => DataProvider.Doc?.ActiveLinkList.GetFindAndReplaceRoot();

        public FindAndReplaceContent(IDataProvider dataProvider)
            : base(null, dataProvider, null)
        {
            Results = new FindAndReplaceResultsContent(this, dataProvider);
            // Both expressions start as empty boxes and are never null, so GetExpressionList and
            // Shutdown use them without checks.
            FindExpression = new MathExpressionContent(MathCommon.NewEmptyBox(), null, this);
            ReplaceExpression = new MathExpressionContent(MathCommon.NewEmptyBox(), null, this);
            ViewModel = new FindAndReplaceViewModel(this);
        }

        /// <summary>
        /// Starts the pane on the given expression (e.g. the one highlighted where Find was called).
        /// </summary>
        public void SetFindExpression(MathOnlyObj findExpr)
        {
            // A null expression leaves the current find expression in place.
            if (findExpr != null)
            {
                // The old expression is detached from its canvas and shut down before it is
                // replaced. UpdateView then connects the new one, because its View is no longer
                // that canvas.
                FindExpression.ViewModel.Disconnect(FindExpression.View);
                FindExpression.Shutdown();
                FindExpression = new MathExpressionContent(findExpr, null, this);
                FindExpression.GenerateDisplay(true);
                ViewModel.OnPropertyChanged("FindExpression");
                (ViewModel as FindAndReplaceViewModel)?.UpdateView();
            }
        }

        protected override void RebuildDisplay()
        {
            // Each expression is marked as changed and its display is regenerated. In Find mode
            // the replacement is left out.
            foreach (MathExpressionContent expr in GetExpressionList())
            {
                expr.SetRenderingChanged(true);
                expr.GenerateDisplay(true);
            }
        }

        public override void UpdateRendering()
        {
            foreach (MathExpressionContent expr in GetExpressionList())
                expr.UpdateRendering();
            // The results are not in GetExpressionList, so they are rendered separately.
            Results.UpdateRendering();
        }

        internal override IEnumerable<MathExpressionContent> GetExpressionList()
        {
            yield return FindExpression;
            // In Find mode only the find expression is yielded, so the hidden replacement is
            // neither redrawn nor rebuilt.
            if (Mode == FindReplaceMode.Replace)
                yield return ReplaceExpression;
        }

        public override void Shutdown()
        {
            Results.Shutdown();
            FindExpression.Shutdown();
            // The replacement is shut down even in Find mode, because it exists from construction.
            ReplaceExpression.Shutdown();
            base.Shutdown();
        }

        internal override CommandBindingCollection SetupCommands()
        {
            CommandBindingCollection bindings = base.SetupCommands();
            bindings.Add(new CommandBinding(CommandList.ExecuteFindCommand, ExecuteFind));
            return bindings;
        }

        /// <summary>
        /// Find button: runs the search (find, or find and replace), or cancels the one in progress.
        /// </summary>
        private void ExecuteFind(object sender, ExecutedRoutedEventArgs e)
        {
            // The same button toggles: while a search runs, pressing it cancels the search instead
            // of starting another.
            if (Results.SearchInProgess)
            {
                Results.CancelSearch();
            }
            else
            {
                // Example: in Find mode replaceExpr is null, so RunSearch only finds. In Replace
                // mode it gets the replacement's expression.
                MathOnlyObj replaceExpr = Mode == FindReplaceMode.Replace ? ReplaceExpression.HighlightExpression.MathExpr : null;
                Results.StartSearch();
                Results.RunSearch(FindExpression.HighlightExpression.MathExpr, replaceExpr, whichFind, whichInclude);
            }
            e.Handled = true;
        }
    }

    /// <summary>
    /// View model of the pane: it connects the Find button, keyboard handlers and both expression
    /// canvases of a FindAndReplaceView.
    /// </summary>
    public class FindAndReplaceViewModel : EditableViewModelBase
    {
        private readonly FindAndReplaceContent content;
        public override ContentBase Content { get { return content; } }

        public ViewModelBase Results { get { return content.Results.ViewModel; } }
        public Visibility ReplaceVisibility
        {
            get { return content.Mode == FindReplaceMode.Replace ? Visibility.Visible : Visibility.Collapsed; }
        }

        public override FrameworkElement KeyboardFocusedControl
        {
            // Keyboard focus goes to the search's scroll viewer; it is null while no
            // FindAndReplaceView is connected.
            get { return (View as FindAndReplaceView)?.findReplaceSearch.findReplaceScrollViewer; }
        }

        public FindAndReplaceViewModel(FindAndReplaceContent content) : base(content)
        {
            this.content = content;
        }

        public override void Connect(FrameworkElement frameworkElement)
        {
            // Only a FindAndReplaceView is connected; any other element is ignored, including for
            // the base connection.
            if (frameworkElement is FindAndReplaceView view)
            {
                base.Connect(frameworkElement);
                view.findReplaceSearch.cmdFind.Command = CommandList.ExecuteFindCommand;
                view.findReplaceSearch.TextInput += TextInput;
                view.findReplaceSearch.PreviewKeyDown += PreviewKeyDown;
                view.findReplaceSearch.KeyDown += KeyDown;
                UpdateView();
            }
        }

        /// <summary>
        /// Shows the find expression, and in replace mode the replacement, in the search canvases.
        /// </summary>
        internal void UpdateView()
        {
            if (View is FindAndReplaceView view)
            {
                // The canvases get the expression view models as IVisual. The Connect calls below
                // run only when an expression is not already attached to that canvas, so repeated
                // UpdateView calls do not reconnect it.
                view.findReplaceSearch.findReplaceCanvas.Expression = content.FindExpression.ViewModel as IVisual;
                view.findReplaceSearch.replaceCanvas.Expression = content.ReplaceExpression.ViewModel as IVisual;
                view.findReplaceSearch.replaceCanvas.Visibility = ReplaceVisibility;
                if (content.FindExpression.View != view.findReplaceSearch.findReplaceCanvas)
                    content.FindExpression.ViewModel.Connect(view.findReplaceSearch.findReplaceCanvas);
                if (content.ReplaceExpression.View != view.findReplaceSearch.replaceCanvas)
                    content.ReplaceExpression.ViewModel.Connect(view.findReplaceSearch.replaceCanvas);
                // each canvas draws the caret while it stands in its expression (the expression notifies Caret)
                view.findReplaceSearch.findReplaceCanvas.SetBinding(ExpressionCanvas.CaretProperty, new Binding("Caret") { Source = content.FindExpression.ViewModel });
                view.findReplaceSearch.replaceCanvas.SetBinding(ExpressionCanvas.CaretProperty, new Binding("Caret") { Source = content.ReplaceExpression.ViewModel });
            }
        }

        public override void Disconnect(FrameworkElement frameworkElement)
        {
            // Mirrors Connect: only the pane's own view is disconnected.
            if (frameworkElement is FindAndReplaceView)
            {
                base.Disconnect(frameworkElement);
            }
        }
    }
}
