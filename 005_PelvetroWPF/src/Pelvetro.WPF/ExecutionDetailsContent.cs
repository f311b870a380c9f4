/*
 * Drives the execution details panel. It keeps the list of detail entries, reacts to notifications
 * from the data provider, and handles the context menu commands on those entries. The constructor
 * registers it as a command processor so the provider calls ExternalCommandComplete, and
 * Disconnect unregisters it. Work that touches the items or the status display is queued on the
 * application dispatcher. Command handlers act on the item passed as the command parameter, or on
 * the active item when there is none, through GetContent.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Pelvetro.DataController;
using Pelvetro.Engine;
using Pelvetro.VisualDisplay;

namespace Pelvetro.WPF
    {
    public class ExecutionDetailsContent : ContentBase
        {
        /// <summary>
        /// Top-level detail entries, one per details notification that has been added. Clear shuts
        /// them down before removing them.
        /// </summary>
        private readonly ViewModelList<ExecutionDetailsItemViewModel, ExecutionDetailsItemContent> items;
        /// <summary>
        /// Set from outside through SetActiveContent. GetContent falls back to it when a command
        /// carries no parameter.
        /// </summary>
        private ExecutionDetailsItemContent activeContent;
        /// <summary>
        /// Shows the variable bindings delivered by NotifyExecutionDetailsVariables and is exposed
        /// through BoundVariables.
        /// </summary>
        private readonly ExecutionDetailsVariablesContent boundVariableContent;

        public ObservableCollection<ExecutionDetailsItemViewModel> Items
            {
            get { return this.items.Items; }
            }

        public override IDataProvider DataProvider { get; }

        public override ITypeComparer TypeComparer { get; }

        public override MathObjectGenerator Generator { get { return DataProvider.Generator; } }

        public override ContentBase ActiveContent { get { return this.activeContent; } }

        public override EditType EditMode
            {
            get { return EditType.Unchanged; }
            }

        /// <summary>
        /// This and the next two status properties are recomputed from the provider on every read.
        /// The view only sees new values when UpdateDisplay raises their change notifications.
        /// </summary>
        public Brush ExecutionDetailsStatusColor => DataProvider.CalculationDetailsStatus == ExecDetailStatus.DetailsOn ? Brushes.LawnGreen : SystemColors.ControlBrush;

        public string ExecutionDetailsStatus => DataProvider.CalculationDetailsStatus == ExecDetailStatus.DetailsOff ? "Details OFF" : "Details ON";

        public string ExecutionDetailLockStatus => DataProvider.CalculationDetailLocked ? "Locked" : string.Empty;

        /// <summary>
        /// Null if the variables content's view model is not an ExecutionDetailsVariablesViewModel,
        /// because the cast uses as.
        /// </summary>
        public ExecutionDetailsVariablesViewModel BoundVariables { get { return boundVariableContent.ViewModel as ExecutionDetailsVariablesViewModel; } }

        /// <summary>
        /// True as soon as any single item reports a rendering change; the search stops at the
        /// first such item.
        /// </summary>
        public override bool RenderingChanged =>  this.items.FirstOrDefault(item => item.RenderingChanged) != null;

        public ExecutionDetailsContent(IDataProvider dataProvider)
            : base(null)
            {
            this.DataProvider = dataProvider;
            // Registering here is what makes the provider call ExternalCommandComplete. Disconnect
            // removes the registration again.
            DataProvider.AddCommandProcessor(this);
            this.TypeComparer = dataProvider.TypeComparer;
            this.items = new ViewModelList<ExecutionDetailsItemViewModel, ExecutionDetailsItemContent>();
            this.boundVariableContent = new ExecutionDetailsVariablesContent(this);
            this.ViewModel = new ExecutionDetailsViewModel(this);
            }

        internal override void Disconnect()
            {
            DataProvider.RemoveCommandProcessor(this);
            base.Disconnect();
            }

        /// <summary>
        /// UpdateCommand can adjust the command before the provider runs it. GoToClause relies on
        /// this running synchronously, since it reads the status the provider leaves on the command
        /// right after the call.
        /// </summary>
        public override void ProcessCommand(IActionCommand command)
            {
            this.UpdateCommand(command);
            DataProvider.ProcessCommand(command);
            }

        public override void UpdateRendering()
            {
            foreach (ExecutionDetailsItemContent item in this.items)
                item.UpdateRendering();
            }

        internal override MathInfo GetRequiredType(ITypeComparer typeComparer)
            {
            return null;
            }

        /// <summary>
        /// An empty list expression, so the panel contributes no settings of its own.
        /// </summary>
        public override MathOnlyObj BuildModuleSettings()
            {
            return new MathOnlyObj(NamesCode.List);
            }

        internal override IInputElement MouseElement()
            {
            return this.View;
            }

        public override void ExternalCommandComplete(IActionCommand command)
            {
            // Commands that did not succeed are ignored. Display refreshes are queued at
            // background priority, and are skipped when Application.Current is null.
            if (command.Status == ActionCommandStatus.Success)
                {
                switch (command.Command)
                    {
                    case ActionCommandType.NotifyExecDetailsAdd:
                        this.AddDetails(command);
                        break;
                    case ActionCommandType.NotifyExecDetailsClear:
                        this.Clear();
                        break;
                    case ActionCommandType.NotifyExecDetailsOnOff:
                        // Switching details on clears the old entries unless the details are
                        // locked. Switching them off keeps the entries.
                        if (DataProvider.CalculationDetailsStatus == ExecDetailStatus.DetailsOn 
                            && !DataProvider.CalculationDetailLocked)
                            this.Clear();
                        Application.Current?.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                            {
                            UpdateDisplay();
                            }));
                        break;
                    case ActionCommandType.NotifyExecutionDetailsVariables:
                        // The type test guards the cast, so a command carrying this code but of
                        // another class changes nothing.
                        if (command is NotifyExecutionDetailVariables bindingCommand)
                            boundVariableContent.Update(bindingCommand.BindingList,bindingCommand.FailedPatternMatch, bindingCommand.TypeComparer);
                        break;
                    // Closing files or starting a new one empties the panel and resets the
                    // provider to details off and unlocked.
                    case ActionCommandType.FileClose:
                    case ActionCommandType.WindowCloseAll:
                    case ActionCommandType.FileNew:
                        this.Clear();
                        DataProvider.CalculationDetailsStatus = ExecDetailStatus.DetailsOff;
                        DataProvider.CalculationDetailLocked = false;
                        Application.Current?.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                            {
                            UpdateDisplay();
                            }));
                        break;
                    case ActionCommandType.NotifyBuildProgress:
                        // Only the start of a build resets the panel; other progress states leave
                        // it alone.
                        if (((NotifyBuildProgressCommand)command).BuildStatus == BuildProgress.Starting)
                            {
                            this.Clear();
                            DataProvider.CalculationDetailsStatus = ExecDetailStatus.DetailsOff;
                            DataProvider.CalculationDetailLocked = false;
                            Application.Current?.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                            {
                            UpdateDisplay();
                            }));
                            }
                        break;
                    }
                }
            }

        /// <summary>
        /// The entry is built later on the dispatcher, but the status is switched at once. An
        /// unlocked details session therefore ends after one set of details arrives: DetailsOn
        /// becomes DetailsOff. With the lock set, the status stays DetailsOn. The queued
        /// UpdateDisplay runs after this change, so the display shows the new status.
        /// </summary>
        private void AddDetails(IActionCommand command)
            {
            var detailsCmd = (NotifyCommandExecutionDetails)command;
            Application.Current?.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                this.AddCalculationDetails(detailsCmd.Details,detailsCmd.OverflowStack,detailsCmd.TypeComparer);
            UpdateDisplay();
            }));
            if (DataProvider.CalculationDetailsStatus == ExecDetailStatus.DetailsOn 
                && !DataProvider.CalculationDetailLocked)
                DataProvider.CalculationDetailsStatus = ExecDetailStatus.DetailsOff;
            }

        /// <summary>
        /// Needed because the status properties are computed from the provider and raise no
        /// notifications of their own.
        /// </summary>
        private void UpdateDisplay()
            {
            this.ViewModel.OnPropertyChanged("DetailsOnOffText");
            this.ViewModel.OnPropertyChanged("ExecutionDetailsStatus");
            this.ViewModel.OnPropertyChanged("ExecutionDetailLockStatus");
            this.ViewModel.OnPropertyChanged("ExecutionDetailsStatusColor");
            }

        /// <summary>
        /// Adds this panel's bindings on top of the base bindings. The shared context menu items
        /// reach these handlers through the same CommandList commands.
        /// </summary>
        internal override CommandBindingCollection SetupCommands()
            {
            CommandBindingCollection commands = base.SetupCommands();

            commands.Add(new CommandBinding(CommandList.CopyCommand, this.ExecuteCopy, this.CanExecuteCopy));
            commands.Add(new CommandBinding(CommandList.CopyAsUnitTestCommand, this.ExecuteCopyAsUnitTest, this.CanExecuteCopy));
            commands.Add(new CommandBinding(CommandList.GoToDetailsCommand, this.ExecuteGoToCommand, this.CanExecuteGoToCommand));
            commands.Add(new CommandBinding(CommandList.GoToParentClauseCommand, this.ExecuteGoToClause, this.CanExecuteGoToClause));
            commands.Add(new CommandBinding(CommandList.ShowHideAllClausesCommand, this.ExecuteShowHideClauses, this.CanExecuteShowClauses));
            commands.Add(new CommandBinding(CommandList.ShowHideAllMatchesCommand, this.ExecuteShowHideMatches, this.CanExecuteShowMatches));
            commands.Add(new CommandBinding(CommandList.ExpandThisResultCommand, this.ExecuteExpandThisResult, this.CanExecuteExpandThisResult));

            return commands;
            }

        /// <summary>
        /// Enabled only for function or clause items. Any other item kind, or no item at all,
        /// disables Copy.
        /// </summary>
        internal void CanExecuteCopy(object sender, CanExecuteRoutedEventArgs e)
            {
            ExecutionDetailsItemContent content = this.GetContent(e.Parameter);
            e.CanExecute = content is ExecDetailsItemFunction || content is ExecDetailsItemClause;
            e.Handled = true;
            }

        /// <summary>
        /// Copies the expression of a function or clause, wrapped by BuildItemList. Other item
        /// kinds copy nothing, but the event is still marked handled.
        /// </summary>
        internal void ExecuteCopy(object sender, ExecutedRoutedEventArgs e)
            {
            ExecutionDetailsItemContent content = this.GetContent(e.Parameter);
            ExecDetailsItemFunction funcDetails = content as ExecDetailsItemFunction;
            if (funcDetails is not null)
                this.ProcessCopyCommand(BuildItemList(new MathOnlyObj(funcDetails.Function.Expression)));
            else
                {
                ExecDetailsItemClause clause = content as ExecDetailsItemClause;
                if (clause is not null)
                    this.ProcessCopyCommand(BuildItemList(new MathOnlyObj(clause.Clause.Expression)));
                }
            e.Handled = true;
            }

        internal void SetActiveContent(ExecutionDetailsItemContent content)
            {
            this.activeContent = content;
            }

        /// <summary>
        /// Only function items are copied: the function's expression is renamed to the unit-test
        /// symbol and then wrapped before copying. The timer covers the whole handler and is
        /// stopped even when nothing is copied.
        /// </summary>
        private void ExecuteCopyAsUnitTest(object sender, ExecutedRoutedEventArgs e)
            {
            NamedTimer profile = SymTimer.Start("CopyAsUnitTest");
            if (this.GetContent(e.Parameter) is ExecDetailsItemFunction function)
                {
                var expr = new MathOnlyObj(function.Function.Expression);
                expr.Rename(NamesCode.UnitTest);

                var buildExpr = new MathOnlyObj(expr);
                this.ProcessCopyCommand(BuildItemList(buildExpr));
                }
            profile.Stop();
            e.Handled = true;
            }

        private void CanExecuteGoToCommand(object sender, CanExecuteRoutedEventArgs e)
            {
            e.CanExecute = true;
            e.Handled = true;
            }

        /// <summary>
        /// For a function, a go-to-definition for its name is sent only when ProcessExpr is set.
        /// For a clause, navigation goes through GoToClause, and the event is marked handled only
        /// when that succeeds.
        /// </summary>
        private void ExecuteGoToCommand(object sender, ExecutedRoutedEventArgs e)
            {
            ExecutionDetailsItemContent content = this.GetContent(e.Parameter);
            ExecDetailsItemFunction funcDetails = content as ExecDetailsItemFunction;
            if (funcDetails is not null)
                {
                if (funcDetails.Function.ProcessExpr is not null)
                    {
                    var goToDefn = new GoToDefinition(funcDetails.Function.FunctionExpr.NameID);
                    this.ProcessCommand(goToDefn);
                    }
                }
            else
                {
                ExecDetailsItemClause clause = content as ExecDetailsItemClause;
                if (clause is not null && this.GoToClause(clause))
                    {
                    e.Handled = true;
                    }
                }
            }

        /// <summary>
        /// Navigates only when the clause's parent is a function with a ProcessExpr and the clause
        /// expression has exactly two parameters; otherwise it returns false without sending
        /// anything. For example, a clause whose expression has three parameters returns false at
        /// once. Any open error message is closed before navigating. If the provider leaves
        /// GoToClause in Error, a message box is shown and false is returned.
        /// </summary>
        private bool GoToClause(ExecDetailsItemClause clauseItem)
            {

            if (clauseItem.ParentContent is ExecDetailsItemFunction functionItem && functionItem.Function.ProcessExpr is not null)
                {
                int functionID = functionItem.Function.FunctionExpr.NameID;

                if (clauseItem.Clause.Expression.ParameterCount == 2)
                    {
                    var clearCmd = new NotifyCloseErrorMessageCommand();
                    this.ProcessCommand(clearCmd);

                    var goToClause = new GoToClause(functionID, clauseItem.Clause.ClauseID);
                    this.ProcessCommand(goToClause);
                    if (goToClause.Status == ActionCommandStatus.Error)
                        {
                        MessageBox.Show("The selected clause wasn't found, this is most often caused by editing a function and not running the build before generating the details.", "Clause not found");
                        return false;
                        }
                    return true;
                    }
                }
            return false;
            }

        private void CanExecuteGoToClause(object sender, CanExecuteRoutedEventArgs e)
            {
            // Enabled only when the item has an enclosing clause.
            ExecDetailsItemClause parentItem = this.GetContent(e.Parameter).GetParentClause();
            e.CanExecute = parentItem is not null;
            e.Handled = true;
            }

        /// <summary>
        /// Navigates to the clause enclosing the item, whereas GoToDetails navigates to the item
        /// itself. The result of GoToClause is not used here.
        /// </summary>
        private void ExecuteGoToClause(object sender, ExecutedRoutedEventArgs e)
            {
            ExecDetailsItemClause parentItem = this.GetContent(e.Parameter).GetParentClause();
            if (parentItem is not null)
                this.GoToClause(parentItem);

            e.Handled = true;
            }

        /// <summary>
        /// Only function items decide here. For any other item the event is left unhandled, and
        /// CanExecute keeps its default.
        /// </summary>
        private void CanExecuteShowClauses(object sender, CanExecuteRoutedEventArgs e)
            {
            ExecutionDetailsItemContent content = this.GetContent(e.Parameter);
            if (content is ExecDetailsItemFunction func)
                {
                e.CanExecute = func.CanShowAllClauses;
                e.Handled = true;
                }
            }

        /// <summary>
        /// ShowClauses switches the function's clause filter. The expand flag is then set and
        /// announced explicitly, so the view picks up the change.
        /// </summary>
        private void ExecuteShowHideClauses(object sender, ExecutedRoutedEventArgs e)
            {
            ExecutionDetailsItemContent content = this.GetContent(e.Parameter);
            if (content is ExecDetailsItemFunction func)
                {
                func.ShowClauses();
                //
                // because of filtering we need to display the clauses
                //
                func.IsExpanded = true;
                func.ViewModel.OnPropertyChanged("IsExpanded");
                }
            }

        /// <summary>
        /// Clauses are checked before functions. Items of any other kind leave the event unhandled.
        /// </summary>
        private void CanExecuteShowMatches(object sender, CanExecuteRoutedEventArgs e)
            {
            ExecutionDetailsItemContent itemContent = this.GetContent(e.Parameter);
            ExecDetailsItemClause clause = itemContent as ExecDetailsItemClause;
            if (clause is not null)
                {
                e.CanExecute = clause.CanShowAllMatches;
                e.Handled = true;
                }
            else
                {
                ExecDetailsItemFunction func = itemContent as ExecDetailsItemFunction;
                if (func is not null)
                    {
                    e.CanExecute = func.CanShowAllMatches;
                    e.Handled = true;
                    }
                }
            }

        /// <summary>
        /// Switches the matches filter of a clause or a function and expands that item. Other item
        /// kinds are ignored.
        /// </summary>
        private void ExecuteShowHideMatches(object sender, ExecutedRoutedEventArgs e)
            {
            ExecutionDetailsItemContent itemContent = this.GetContent(e.Parameter);
            ExecDetailsItemClause clause = itemContent as ExecDetailsItemClause;
            if (clause is not null)
                {
                clause.ShowMatches();
                //
                // because of filtering we need to display the name
                //
                clause.IsExpanded = true;
                clause.ViewModel.OnPropertyChanged("IsExpanded");
                }
            else
                {
                ExecDetailsItemFunction func = itemContent as ExecDetailsItemFunction;
                if (func is not null)
                    {
                    func.ShowMatches();
                    //
                    // because of filtering we need to display the name
                    //
                    func.IsExpanded = true;
                    func.ViewModel.OnPropertyChanged("IsExpanded");
                    }
                }
            }

        /// <summary>
        /// Only items with a result are expanded. ExpandThisResult can return null, in which case
        /// nothing is selected.
        /// </summary>
        private void ExecuteExpandThisResult(object sender, ExecutedRoutedEventArgs e)
            {
            ExecutionDetailsItemContent content = this.GetContent(e.Parameter);
            if (content.HasResult)
                {
                ExecutionDetailsItemContent child = content.ExpandThisResult();
                //
                // select result to make it easier to see what was expanded
                //
                if (child is not null)
                    {
                    child.IsSelected = true;
                    child.ViewModel.OnPropertyChanged("IsSelected");
                    child.BringIntoViewFlag = true;
                    }
                }
            }

        /// <summary>
        /// Always enabled; whether anything happens is decided by HasResult when the command runs.
        /// </summary>
        private void CanExecuteExpandThisResult(object sender, CanExecuteRoutedEventArgs e)
            {
            e.CanExecute = true;
            }
        /// <summary>
        /// Each details notification becomes one new top-level entry, built by BuildItem and marked
        /// selected. All items are then asked to update their rendering.
        /// </summary>
        internal void AddCalculationDetails(IDetailDisplay details, List<OverflowEntry> overflowStack, ITypeComparer typeComparer)
            {
            var content = ExecutionDetailsItemContent.BuildItem(details, typeComparer, this);
            if (content.ViewModel is ExecutionDetailsItemViewModel item)
                {
                item.IsSelected = true;
                }
            this.items.Add(content);
            this.UpdateRendering();
            }

        internal void Clear()
            {
            // The items are shut down while they are still in the list, and only then removed.
            this.items.Shutdown();
            this.items.Clear();
            }

        /// <summary>
        /// An explicit parameter must be an ExecutionDetailsItemViewModel, or the cast throws. With
        /// no parameter the active content is used, and that can be null.
        /// </summary>
        internal ExecutionDetailsItemContent GetContent(object parameter)
            {
            ExecutionDetailsItemContent content = this.ActiveContent as ExecutionDetailsItemContent;
            if (parameter is not null)
                content = (ExecutionDetailsItemContent)((ExecutionDetailsItemViewModel)parameter).Content;
            return content;
            }
        }
    }
