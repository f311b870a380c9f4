/*
 * Shows the open document's quick-access expressions as a tree grouped by their first argument,
 * and lets the user copy a selected entry or jump to it. A refresh runs as a command: the update
 * command sends NotifyQuickAccessUpdate through ProcessCommand. When that command is reported in
 * ExternalCommandComplete, the list is synced against the editor's expression index and, if it
 * changed, rebuilt on the dispatcher. The view model wires the tree view's selection to
 * ActiveItem, which both CopyDefault and the go-to handler read. A shared context menu offers the
 * same copy and go-to commands.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using System.Collections.ObjectModel;

namespace Pelvetro.WPF
{
    class QuickAccessContent : ModuleContentBase
    {
        // Commands
        private static readonly RoutedUICommand updateCommand = new RoutedUICommand("Update", "UpdateCommand", typeof(CommandList));
        public static RoutedUICommand UpdateQALCommand
        {
            get { return updateCommand; }
        }

        /// <summary>
        /// The copy command carries Ctrl+C as its input gesture; both commands name CommandList as
        /// their owner type.
        /// </summary>
        private static readonly RoutedUICommand copyCommand = new RoutedUICommand("Copy", "QACopyCommand", typeof(CommandList), new InputGestureCollection() { KeyAssignments.gestureCtrlC });
        public static RoutedUICommand QACopyCommand
        {
            get { return copyCommand; }
        }

        /// <summary>
        /// Holds the quick-access entries between refreshes; UpdateQuickAccessList changes it and
        /// BuildQuickAccessList reads it.
        /// </summary>
        private readonly QuickAccessList quickAccessList = new QuickAccessList();


        private readonly QuickAccessViewModel qalViewModel;
        public QuickAccessContent(IDataProvider dataProvider)
            : base(null, dataProvider, null)
        {
            dataProvider.AddCommandProcessor(this);
            qalViewModel = new QuickAccessViewModel(this);
            // The view model is created after registration and keeps a reference back to this
            // content for Items and for selection.
            ViewModel = qalViewModel;
        }
        override internal bool CanCopy() { return true; }
        override internal bool CopyDefault()
        {
            if(ActiveContent != null)
            {
                // Only a quick-access entry can be copied; a placeholder text row or no selection
                // returns false.
                if (ActiveContent is QuickAccessDisplayItem active)
                {
                    MathOnlyObj clip = new MathOnlyObj(active.ExpressionContent.HighlightExpression.MathExpr);
                    ProcessCopyCommand(clip);
                    return true;
                }
            }
            return false;
        }

        private void ProcessCopyCommand(MathOnlyObj expr)
        {
            // Runs the shared Copy command over the expression rather than copying text directly;
            // if no command of that type is found, nothing happens.
            if (DataProvider.GetCommand(NamesCommands.Copy) is PelvetroCommandFunction command)
            {
                // Indicate copy command is expressionless.
                CommandFunctionInfo info = new CommandFunctionInfo(command, DataProvider, TypeComparer)
                { CalculationDetailsStatus = ExecDetailStatus.DetailsOff};

                MathInfo copyList = info.ProcessExpression(expr, DataProvider);
                // Errors and warnings are both shown to the user, but only an error cancels the
                // copy; with warnings alone the result still goes to the clipboard.
                if (info.ErrorMessage.HasError || info.ErrorMessage.HasWarnings)
                {
                    if (info.ErrorMessage.HasError)
                        copyList = null;
                    UICommon.ShowErrorMessage(info.ErrorMessage.BuildErrorString());
                }

                if(copyList != null)
                {
                    ClipboardExpressionList clipExpr = new ClipboardExpressionList(DataProvider);
                    // The result's elements are used only when it is a CommandResult with
                    // arguments; otherwise an empty clipboard list is still written below.
                    if (copyList.NameID == NamesCode.CommandResult && copyList.ParameterCount > 0)
                    {
                        MathOnlyObj clips = new MathOnlyObj(copyList);
                        // Converts the result out of the data namespace with the command's
                        // comparer before its elements are read.
                        clips.FromDataNamespace(info.Comparer);
                        foreach (MathOnlyObj clip in clips)
                            AddClipboardItem(clip, clipExpr);
                    }
                    SymExpressionClipboard.SetDataObject(clipExpr.BuildDataObject());
                }
            }
        }

        private static void AddClipboardItem(MathOnlyObj item, ClipboardExpressionList clipExprList)
        {
            // Only a Clipboard element with exactly one argument contributes, and that argument is
            // the expression copied; anything else is ignored.
            if (item.NameID == NamesActiveDotCode.Clipboard)
            {
                if (item.ParameterCount == 1)
                    clipExprList.AddClipboardExpression(item.Parameter(1));
            }
        }

        /// <summary>
        /// Backing list for the tree: Items exposes its observable collection for binding, and
        /// DisplayQuickAccessList refills it.
        /// </summary>
        protected ViewModelList<FindResultsItemViewModel, FindResultsItemContent> items = new ViewModelList<FindResultsItemViewModel, FindResultsItemContent>();
        public ObservableCollection<FindResultsItemViewModel> Items
        {
            get { return items.Items; }
        }


        /// <summary>
        /// Looked up on every access, so it follows the data provider's current comparer.
        /// </summary>
        public override ITypeComparer TypeComparer
        {
            get { return DataProvider.TypeComparer; }
        }

        override internal CommandBindingCollection SetupCommands()
        {
            CommandBindingCollection bindings = base.SetupCommands();
            // Adds the refresh and go-to handlers on top of the base bindings. Go-to is always
            // enabled and checks the selection only when it runs.
            bindings.Add(new CommandBinding(UpdateQALCommand, ExecuteUpdateQuickAccessList));
            bindings.Add(new CommandBinding(CommandList.GoToExpression,  ExecuteGoToExpression, CanExecuteGoToExpression));
            return bindings;
        }

        private void ExecuteUpdateQuickAccessList(object sender, ExecutedRoutedEventArgs e)
        {
            // No rebuild happens here; it happens in ExternalCommandComplete once a
            // NotifyQuickAccessUpdate command is reported.
            ProcessCommand(new NotifyQuickAccessUpdate());
        }

        private void CanExecuteGoToExpression(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }

        /// <summary>
        /// Set by the view model when the tree selection changes; null when nothing, or something
        /// other than an item, is selected.
        /// </summary>
        public FindResultsItemContent ActiveItem;
        public override ContentBase ActiveContent { get { return ActiveItem; } }

        private void ExecuteGoToExpression(object sender, ExecutedRoutedEventArgs e)
        {
            if (ActiveContent != null)
            {
                if (ActiveContent is QuickAccessDisplayItem quickAccessDisplay)
                {
                    // Jumps to the entry's source, using the container and target expression
                    // captured when the list was built.
                    GoToExpression goTo = new GoToExpression(quickAccessDisplay.Container,  quickAccessDisplay.GoToExpr);
                    ProcessCommand(goTo);
                }
            }
        }

        public override void ExternalCommandComplete(IActionCommand command)
        {
            // UpdateQuickAccessList runs first, and the rebuild is scheduled only when it reports
            // a change, so an unchanged list keeps the current tree.
            if (command.Command == ActionCommandType.NotifyQuickAccessUpdate && UpdateQuickAccessList())
            {
                // Schedule for re-build at next opportunity.
                Application.Current?.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                {
                    DisplayQuickAccessList();
                    // Raised after the rebuild so that bindings on Items refresh.
                    ViewModel.OnPropertyChanged("Items");
                }));
            }
        }

        // Update quick access list and clear out items with expressions that no longer exist
        private bool UpdateQuickAccessList()
        {
            // Only an editor data provider has an expression index; any other provider leaves the
            // list unchanged and reports false.
            if (DataProvider is IContentEditor editor)
            {
                IEnumerable<ExprIndexerItem> exprList = editor.IndexManager.ExpressionIndex.ExpressionList;
                if (quickAccessList.Update(exprList))
                    return true;
            }
            return false;
        }

        // Display expressions returned by quick access searches.
        internal void DisplayQuickAccessList()
        {
            // Old rows are cleared before rebuilding, so the tree holds only the latest build.
            this.items.Clear();
            List<QuickAccessDisplayItem> quickAccessItems = BuildQuickAccessList();
            if (quickAccessItems.Count == 0)
            {
                // A single "(None)" text row stands in when no groups were found.
                this.items.Add(new FindResultsText("(None)", this));
            }
            else
            {
                foreach (QuickAccessDisplayItem item in quickAccessItems)
                {
                    // Each group node is built before it is added to the list the view binds to.
                    item.Build();
                    this.items.Add(item);
                }
            }
        }

        // Build an updated list of Quick Access items in quickAccessList
        private List<QuickAccessDisplayItem> BuildQuickAccessList()
        {
            // One display node per distinct group expression; whether two groups merge depends on
            // how MathOnlyObj compares as a dictionary key.
            Dictionary<MathOnlyObj, QuickAccessDisplayItem> itemGroups = new Dictionary<MathOnlyObj, QuickAccessDisplayItem>();

            // With no open document, the result is empty and the caller shows the "(None)" row.
            if (DataProvider.Doc != null)
            {
                foreach (QuickAccessItem item in quickAccessList.Items)
                {
                    // Remove any code highlighting
                    FindItem findItem = new FindItem() { Expression = item.Expression, ContainerID = item.IndexerItem.ContainerId, GoToExpr = item.IndexerItem.MathOnly };
                    findItem.Expression.ClearHighlight();

                    // Remove Quick Access Markers
                    MathOnlyObj itemGroup = GetGroup(findItem.Expression);
                    // An entry that is not a two-argument QuickAccessList has no group and is
                    // dropped.
                    if (itemGroup != null)
                    {
                        // The first entry of a group supplies the group node's container and go-to
                        // target; later entries of the same group only add children.
                        if (!itemGroups.TryGetValue(itemGroup, out QuickAccessDisplayItem groupDisplayItem))
                        {
                            groupDisplayItem = new QuickAccessDisplayItem(new FindItem()
                            { Expression = new MathOnlyObj(itemGroup), ContainerID = findItem.ContainerID, GoToExpr = findItem.GoToExpr }, this);
                            itemGroups.Add(itemGroup, groupDisplayItem);
                        }
                        
                        // Each child keeps its own entry's container and target, so going to a
                        // child jumps to the entry it came from.
                        foreach (MathOnlyObj quickAccessExpression in GetQuickAccessExpressions(findItem.Expression))
                        {
                            QuickAccessDisplayItem childExpression = new QuickAccessDisplayItem(new FindItem()
                            { Expression = new MathOnlyObj(quickAccessExpression), ContainerID = findItem.ContainerID, GoToExpr = findItem.GoToExpr }, groupDisplayItem);
                            groupDisplayItem.Add(childExpression);
                        }
                    }
                }
            }
            return itemGroups.Values.ToList();
        }

        /// <summary>
        /// The expression form is QuickAccessList(group, items). Example: QuickAccessList(g,
        /// List(a, b)) yields a and then b; QuickAccessList(g, x) yields x alone; any other form
        /// yields nothing. It runs lazily as an iterator.
        /// </summary>
        private static IEnumerable<MathOnlyObj> GetQuickAccessExpressions(MathOnlyObj quickAccessExpr)
        {
            if (quickAccessExpr.NameID == NamesCore.QuickAccessList && quickAccessExpr.ParameterCount == 2)
            {
                MathOnlyObj exprList = quickAccessExpr.Parameter(2);
                if (IsListExpr(exprList))
                {
                    // Return listed items one at a time if this is a list
                    foreach (MathOnlyObj expr in exprList)
                        yield return expr;
                }
                else
                    // Return single element when <list> argument is not a list (for instance Graph3D argument).
                    yield return exprList;
            }
        }

        private static bool IsListExpr(MathOnlyObj exprList)
        {
            if (exprList.NameID == NamesCode.List)
                return true;

            return false;
        }

        private static MathOnlyObj GetGroup(MathOnlyObj quickAccessExpr)
        {
            if (quickAccessExpr.NameID == NamesCore.QuickAccessList && quickAccessExpr.ParameterCount == 2)
            {
                // The first argument is the group heading, under the same shape check as
                // GetQuickAccessExpressions.
                return quickAccessExpr.Parameter(1);
            }
            return null;
        }


        protected override void RebuildDisplay()
        {
        }


        internal override void ProcessMouseClick(ContentClickInfo info)
        {
            // A click only moves keyboard focus to the view.
            View.Focus();
        }

    }

    public class QuickAccessContextMenu : System.Windows.Controls.ContextMenu
    {
        /// <summary>
        /// One shared menu instance, created when the class is first used.
        /// </summary>
        static public QuickAccessContextMenu Menu = new QuickAccessContextMenu();
        public QuickAccessContextMenu()
        {
            Items.Add(new System.Windows.Controls.MenuItem() { Command = CommandList.CopyCommand });
            Items.Add(new System.Windows.Controls.Separator());
            Items.Add(new System.Windows.Controls.MenuItem() { Command = CommandList.GoToExpression });
        }
    }

    class QuickAccessViewModel : KeyViewModelBase
    {
        public static RoutedUICommand UpdateCommand
        { get { return QuickAccessContent.UpdateQALCommand; } }

        public override ContentBase Content { get { return quickAccessContent; } }

        readonly QuickAccessContent quickAccessContent;

        public override FrameworkElement KeyboardFocusedControl
        {
            get
            {
                // Focus goes to the tree view when the attached view is a QuickAccessView;
                // otherwise there is no focus target.
                if (View is QuickAccessView quickAccessView)
                    return quickAccessView.quickAccessTreeView;
                else
                    return null;
            }
        }

        public ObservableCollection<FindResultsItemViewModel> Items
        {
            get { return quickAccessContent?.Items; }
        }

        public QuickAccessViewModel(QuickAccessContent quickAccessContent)
        {
            this.quickAccessContent = quickAccessContent;
        }

        public override void Connect(FrameworkElement frameworkElement)
        {
            // Dispatches by element Name: the outer view goes to the base connect, and the tree
            // view gets the selection handler. Any other element is ignored.
            if (frameworkElement.Name == "quickAccessView")
                base.Connect(frameworkElement);
            else if (frameworkElement.Name == "quickAccessTreeView")
            {
                System.Windows.Controls.TreeView treeView = (System.Windows.Controls.TreeView)(object)frameworkElement;
                treeView.SelectedItemChanged += new RoutedPropertyChangedEventHandler<object>(SelectedItemChanged);
            }
        }

        public override void Disconnect(FrameworkElement frameworkElement)
        {
            if (frameworkElement.Name == "quickAccessView")
                base.Disconnect(frameworkElement);
            else if (frameworkElement.Name == "quickAccessTreeView")
            {
                System.Windows.Controls.TreeView treeView = (System.Windows.Controls.TreeView)(object)frameworkElement;
                // A new delegate for the same method and instance compares equal, so this removes
                // the handler added in Connect.
                treeView.SelectedItemChanged -= new RoutedPropertyChangedEventHandler<object>(SelectedItemChanged);
            }
        }

        private void SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // The previous item is deselected before the new one is marked, so this handler leaves
            // at most one item flagged.
            if(quickAccessContent.ActiveItem != null)
                quickAccessContent.ActiveItem.Selected = false;

            if (e.NewValue is FindResultsItemViewModel itemViewModel)
            {
                quickAccessContent.ActiveItem = (FindResultsItemContent)itemViewModel.Content;
                quickAccessContent.ActiveItem.Selected = true;
            }
            else
                quickAccessContent.ActiveItem = null;
        }
    }
}
