/*
 * Keeps the error list pane's model: error notifications from the data provider go into a capped
 * master list, are filtered by the three Show flags into the bound Errors collection, and are
 * counted per level for the view model's labels. On construction the instance registers itself as
 * a command processor with the data provider, and Disconnect removes it. Changing a filter flag
 * rebuilds Errors from the master list, while NotifyErrors and NotifyClearErrors change both lists
 * on the UI dispatcher. For a selected exception message, commands copy the failing call or
 * request its execution details, and double-clicking a validation error sends a GoToDefinition
 * command.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Pelvetro.DataController;
using Pelvetro.Engine;

namespace Pelvetro.WPF
{
    public class ErrorListContent : ContentBase
    {
        //max number of error messages that can be shown.  If exceeded the last error will say sorry not all errors are shown.
        private const int maxErrors = 100;
      
        /// <summary>
        /// Set once in the constructor; DataProvider and TypeComparer both read through it, so it
        /// has to be non-null for either to work.
        /// </summary>
        protected IDataProvider dataProvider;
        private bool showErrors = true;
        private bool showWarnings = true;
        private bool showMessages = false;
        /// <summary>
        /// Written through ErrorListViewModel.SelectedItem when the list selection changes; the
        /// copy and error details commands cast it to ExceptionErrorMessage, which their CanExecute
        /// handlers check first.
        /// </summary>
        public IErrorMessage SelectedItem;

        // complete list of errors, only up to the max number
        private readonly List<IErrorMessage> allErrors = new List<IErrorMessage>();

        // the list of the errors that are being displayed based on filter setting and max number
        public ObservableCollection<IErrorMessage> Errors { get; } = new ObservableCollection<IErrorMessage>();

        public override IDataProvider DataProvider => dataProvider;
        /// <summary>
        /// The type comparer always comes from the provider, unlike contents that keep their own.
        /// </summary>
        public override ITypeComparer TypeComparer => dataProvider.TypeComparer;

        /// <summary>
        /// Each of the three filter setters stores the flag and then rebuilds Errors from allErrors
        /// through UpdateErrors, so messages hidden earlier come back when their level is switched
        /// on again.
        /// </summary>
        public bool ShowErrors
        {
            get => showErrors;
            set
            {
                showErrors = value;
                UpdateErrors();
            }
        }
        public bool ShowWarnings
        {
            get => showWarnings;
            set
            {
                showWarnings = value;
                UpdateErrors();
            }
        }

        public bool ShowMessages
        {
            get => showMessages;
            set
            {
                showMessages = value;
                UpdateErrors();
            }
        }

        /// <summary>
        /// Passes null to the base, so this content has no parent. The view model is created last
        /// because it reads this content's collections and flags.
        /// </summary>
        public ErrorListContent(IDataProvider dataProvider) : base(null)
        {
            this.dataProvider = dataProvider;

            // Registration here lets the provider deliver ExternalCommandComplete calls;
            // Disconnect is the matching removal.
            dataProvider.AddCommandProcessor(this);
            ViewModel = new ErrorListViewModel(this);
        }

        internal override void Disconnect()
        {
            dataProvider.RemoveCommandProcessor(this);

            // The provider registration is removed before the base class tears down its own part.
            base.Disconnect();
        }

        internal override CommandBindingCollection SetupCommands()
        {
            // The error list keeps every binding the base sets up and adds its two commands on
            // top.
            CommandBindingCollection parentCommands = base.SetupCommands();

            parentCommands.Add(new CommandBinding(CommandList.GenerateErrorDetailsCommand,
                ExecuteGenerateErrorDetails,
                CanExecuteGenerateErrorDetails));
            parentCommands.Add(new CommandBinding(CommandList.CopyCommand, ExecuteCopy,
                CanExecuteCopy));

            return parentCommands;
        }
        
        public override void ProcessCommand(IActionCommand command)
        {
            // UpdateCommand is applied to the command before the data provider receives it.
            UpdateCommand(command);
            DataProvider.ProcessCommand(command);
        }

        #region External Commands

        public override void ExternalCommandComplete(IActionCommand command)
        {
            switch(command.Command)
            {
                case ActionCommandType.NotifyErrors:
                    // BeginInvoke queues the work on the application's dispatcher, so the
                    // ObservableCollection bound to the view changes on the UI thread and this
                    // handler returns without waiting.
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // add new error messages to complete error message list and update error list with non
                        // filtered error messages
                        foreach (var errMsg in ((NotifyErrorsCommand)command).NewErrorMessages)
                        {
                            IErrorMessage? toAdd;
                            // Capping example: with 99 stored and a batch of three, the first is
                            // added (100), the second becomes the "Additional errors have been
                            // discarded" notice (101), and the third is dropped, as is every later
                            // message until the list is cleared.
                            if (allErrors.Count < maxErrors)
                            {
                                toAdd = errMsg;
                            }

                            else if (allErrors.Count == maxErrors)
                            {
                                toAdd = new ErrorMessage("Additional errors have been discarded");
                            }
                            else
                            {
                                toAdd = null;
                            }

                            if (toAdd != null)
                            {
                                allErrors.Add(toAdd);

                                // Every kept message goes into allErrors, but only those whose
                                // level passes the filters go into Errors, so a later filter
                                // change can still show them.
                                if (IsShown(toAdd))
                                    Errors.Add(toAdd);
                            }
                        }

                        // The count texts are computed properties with no notification of their
                        // own, so each change to allErrors has to announce all three.
                        ViewModel.OnPropertyChanged(nameof(ErrorListViewModel.ErrorsText));
                        ViewModel.OnPropertyChanged(nameof(ErrorListViewModel.WarningsText));
                        ViewModel.OnPropertyChanged(nameof(ErrorListViewModel.MessagesText));
                    }));
                    break;
                case ActionCommandType.NotifyClearErrors:
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // Both lists are emptied, which also resets the cap so new messages are
                        // accepted again.
                        allErrors.Clear();
                        Errors.Clear();
                        ViewModel.OnPropertyChanged(nameof(ErrorListViewModel.ErrorsText));
                        ViewModel.OnPropertyChanged(nameof(ErrorListViewModel.WarningsText));
                        ViewModel.OnPropertyChanged(nameof(ErrorListViewModel.MessagesText));
                    }));
                    break;
            }
        }



        /// <summary>
        /// Counts over allErrors, so the filter flags do not affect the totals; messages dropped by
        /// the cap are not counted, while the discard notice counts at whatever level ErrorMessage
        /// gives it.
        /// </summary>
        public int ErrorCount(ErrorMessageLevel level)
        {
            return allErrors.Count(e => e.MessageLevel == level);
        }

        // Displays errors messages based on the filter settings for errors, warnings, and messages
        internal void UpdateErrors()
        {
            // Errors is emptied and refilled in the original arrival order from allErrors.
            Errors.Clear();

            // add back all the errors that are allowed to be displayed
            foreach (var errMsg in allErrors)
            {
                if (IsShown(errMsg))
                {
                    Errors.Add(errMsg);
                }
            }

        }

        // Determines if an error message qualifies to be displayed based on the filter settings
        private bool IsShown(IErrorMessage errMsg)
        {
            // A message whose level is none of the three listed keeps this default and is shown
            // regardless of the flags.
            bool show = true;
            switch (errMsg.MessageLevel)
            {
                case ErrorMessageLevel.Error:
                    show = ShowErrors;
                    break;
                case ErrorMessageLevel.Warning:
                    show = ShowWarnings;
                    break;
                case ErrorMessageLevel.Info:
                    show = ShowMessages;
                    break;
            }

            return show;
        }

        #endregion

        /// <summary>
        /// Copy is enabled only when the selection is an ExceptionErrorMessage with
        /// HasFunctionException true; Handled is set in every case so no other binding decides.
        /// </summary>
        internal void CanExecuteCopy(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = false;
            if (SelectedItem != null)
            {
                ExceptionErrorMessage? exception = SelectedItem as ExceptionErrorMessage;
                if (exception != null)
                {
                    if(exception.HasFunctionException)
                        e.CanExecute = true;
                }
            }

            e.Handled = true;
        }

        // copies the failing call of the error to the clipboard, as the execution details copy a function
        internal void ExecuteCopy(object sender, ExecutedRoutedEventArgs e)
        {
            // Wraps the failing call's FunctionCallExpr in a MathOnlyObj and hands the built item
            // list to the copy processing; the cast relies on CanExecuteCopy having accepted the
            // selection.
            ProcessCopyCommand(BuildItemList(new MathOnlyObj(((ExceptionErrorMessage)SelectedItem).FunctionException.FunctionCallExpr)));
            e.Handled = true;
        }

        /// <summary>
        /// Unlike the copy check, this one tests FunctionException for null rather than
        /// HasFunctionException.
        /// </summary>
        private void CanExecuteGenerateErrorDetails(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = false;
            if (SelectedItem != null)
            {
                var exceptionErrMsg = SelectedItem as ExceptionErrorMessage;
                if (exceptionErrMsg != null)
                {
                    if (exceptionErrMsg.FunctionException != null)
                    {
                        e.CanExecute = true;
                    }
                }
            }

            e.Handled = true;
        }

        /*
         * Begins the generation of execution details for the exception
         */
        private void ExecuteGenerateErrorDetails(object sender, ExecutedRoutedEventArgs e)
        {
            var funcEx = ((ExceptionErrorMessage)SelectedItem).FunctionException;
            // Execution details are switched on and a fresh DetailBuilder is attached, so the
            // builder records each step while it rebuilds the failing call.
            MathContext mc = new MathContext(null, DataProvider, TypeComparer, ExecDetailStatus.DetailsOn);
            mc.Details = new DetailBuilder(null);
            // Any exception thrown while rebuilding is swallowed, and whatever the details tree
            // holds at that point is still sent below.
            try
            {
                mc.Builder.Build(funcEx.FunctionCallExpr, null, mc, mc.Details);
            }
            catch
            {
                // ignored
            }

            if (mc.Details != null)
            {
                // The details root, the overflow stack and the type comparer go to the data
                // provider as one NotifyCommandExecutionDetails command.
                var notifyDetails = new NotifyCommandExecutionDetails(mc.Details.Root, mc.OverflowStack, mc.TypeComparer);
                DataProvider.ProcessCommand(notifyDetails);
            }
        }

        internal override IInputElement MouseElement()
        {
            // Throws when the attached view is not an ErrorListView; otherwise mouse input is
            // taken from its list.
            if (View is not ErrorListView view) throw new Exception("Invalid View");
            
            return view.listViewErrors;
        }

        /// <summary>
        /// Only two message types navigate: an object validation error goes to its object
        /// definition, and an object list validation error goes to its definition list; any other
        /// message does nothing.
        /// </summary>
        internal void MouseDoubleClick(IErrorMessage errMsg)
        {
            if (errMsg != null)
            {
                if (errMsg is ObjectValidationError objVal)
                {
                    var nameID = ((ObjectValidationError)(errMsg)).ObjectDefinition.NameID;
                    var goTo = new GoToDefinition(nameID);
                    ProcessCommand(goTo);
                }
                else if (errMsg is ObjectListValidationError objectListValidationError)
                {
                    // A list validation error without a definition list has nowhere to go and is
                    // ignored.
                    if (objectListValidationError.ObjDefList != null)
                    {
                        var nameID = ((ObjectListValidationError)(errMsg)).ObjDefList.NameID;
                        var goTo = new GoToDefinition(nameID);
                        ProcessCommand(goTo);
                    }
                }
            }

        }
    }
}
