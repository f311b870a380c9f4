/*
 * Keeps every error, warning and message reported through the data provider, and exposes a
 * filtered, observable subset of them for the error list view. The constructor registers this
 * object as a command processor with the provider. Completed NotifyErrors commands then append
 * entries, while editor updates, window builds, type changes and new files clear them. Disconnect
 * removes the registration. The three Show flags decide which levels pass the filter, and the
 * level counts behind the summary texts ignore those flags. The selected entry drives the copy and
 * error-details commands and the double-click jump to a definition.
 */
using Zenlavik.DataController;
using Zenlavik.Engine;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;


namespace Zenlavik.WPF
{
    public class ErrorListContent : ContentBase
    {
        /// <summary>
        /// The TypeComparer property and ExecuteGenerateErrorDetails cast this to
        /// IObjectDataProvider, so both throw if the provider does not implement that interface.
        /// </summary>
        protected IDataProvider dataProvider;

        /// <summary>
        /// Errors is the filtered list the view binds to, and allErrors holds every entry received.
        /// Errors is always a subset of allErrors, in the same order.
        /// </summary>
        public ObservableCollection<IErrorMessage> Errors { get; } = new ObservableCollection<IErrorMessage>();
        private readonly List<IErrorMessage> allErrors = new List<IErrorMessage>();

        public override IDataProvider DataProvider => this.dataProvider;
        public override ITypeComparer TypeComparer => ((IObjectDataProvider)dataProvider).TypeComparer;

        /// <summary>
        /// By default errors and warnings are listed and messages are hidden.
        /// </summary>
        private bool showErrors = true;
        private bool showWarnings = true;
        private bool showMessages = false;

        /// <summary>
        /// Each setter rebuilds the visible list, even when the value has not changed.
        /// </summary>
        public bool ShowErrors { get => showErrors; set { showErrors = value; UpdateErrors(); } }
        public bool ShowWarnings { get => showWarnings; set { showWarnings = value; UpdateErrors(); } }
        public bool ShowMessages { get => showMessages; set { showMessages = value; UpdateErrors(); } }

        /// <summary>
        /// The view model writes this field from the list's selection, and the command handlers and
        /// double-click navigation read it.
        /// </summary>
        public IErrorMessage SelectedItem;

        public ErrorListContent(IDataProvider dataProvider) : base(null)
        {
            this.dataProvider = dataProvider;

            // Registering lets the provider call ExternalCommandComplete on this object.
            // Disconnect must undo it, or the provider keeps the object alive.
            dataProvider.AddCommandProcessor(this);

            ViewModel = new ErrorListViewModel(this);
        }

        internal override void Disconnect()
        {
            dataProvider.RemoveCommandProcessor(this);

            base.Disconnect();
        }


        internal override CommandBindingCollection SetupCommands()
        {
            CommandBindingCollection commandBindings = base.SetupCommands();

            commandBindings.Add(new CommandBinding(CommandList.GenerateErrorDetailsCommand, this.ExecuteGenerateErrorDetails, CanExecuteGenerateErrorDetails));

            commandBindings.Add(new CommandBinding(CommandList.CopyCommand, ExecuteCopy, CanExecuteCopy));

            return commandBindings;
        }

        public override void ProcessCommand(IActionCommand command)
        {
            // The command passes through UpdateCommand before the provider executes it.
            UpdateCommand(command);
            DataProvider.ProcessCommand(command);
        }

        public override void ExternalCommandComplete(IActionCommand command)
        {
            switch (command.Command)
            {
                case ActionCommandType.NotifyErrors:
                    // Each new entry goes into the full list and is also added to the visible list
                    // only if its level is currently shown. The count texts are refreshed in every
                    // case, because counts include hidden levels.
                    foreach (var errMsg in ((NotifyErrorsCommand)command).NewErrorMessages)
                    {
                        this.allErrors.Add(errMsg);
                        if (IsShown(errMsg))
                        {
                            Errors.Add(errMsg);
                        }
                    }
                    ViewModel.OnPropertyChanged("ErrorsText");
                    ViewModel.OnPropertyChanged("WarningsText");
                    ViewModel.OnPropertyChanged("MessagesText");
                    break;

                case ActionCommandType.UpdateEditor:
                case ActionCommandType.BuildWindows:
                case ActionCommandType.ChangeType:
                case ActionCommandType.FileNew:
                    // These commands start a new context, so both lists are emptied together and
                    // the counts drop to zero.
                    this.allErrors.Clear();
                    Errors.Clear();
                    ViewModel.OnPropertyChanged("ErrorsText");
                    ViewModel.OnPropertyChanged("WarningsText");
                    ViewModel.OnPropertyChanged("MessagesText");
                    break;
            }
        }

        public int ErrorCount(ErrorMessageLevel level)
        {
            // Counts come from the full list. For example, 3 errors with ShowErrors off still give
            // 3.
            return allErrors.Count(e => e.MessageLevel == level);
        }

        internal void UpdateErrors()
        {
            // Rebuilds the visible list from scratch by running each stored entry through IsShown,
            // which keeps the original order.
            Errors.Clear();
            foreach (var errMsg in this.allErrors)
            {
                if (IsShown(errMsg))
                {
                    Errors.Add(errMsg);
                }
            }
        }

        private bool IsShown(IErrorMessage errMsg)
        {
            // A level other than Error, Warning or Message keeps the default and is always shown.
            bool shown = true;

            switch (errMsg.MessageLevel)
            {
                case ErrorMessageLevel.Error:
                    shown = ShowErrors;
                    break;
                case ErrorMessageLevel.Warning:
                    shown = ShowWarnings;
                    break;
                case ErrorMessageLevel.Message:
                    shown = ShowMessages;
                    break;

            }
            return shown;
        }



        internal void CanExecuteCopy(object sender, CanExecuteRoutedEventArgs e)
        {
            // Copy is enabled only when the selection is an ExceptionErrorMessage whose
            // HasFunctionException is true.
            e.CanExecute = false;
            if (this.SelectedItem != null)
            {
                if (this.SelectedItem is ExceptionErrorMessage exceptionErrorMsg && exceptionErrorMsg.HasFunctionException)
                {
                    e.CanExecute = true;
                }
            }
            // Marking the event handled stops it from routing on to other bindings.
            e.Handled = true;
        }


        internal void ExecuteCopy(object sender, ExecutedRoutedEventArgs e)
        {
        }


        private void CanExecuteGenerateErrorDetails(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = false;
            if (this.SelectedItem != null)
            {
                // Details can only be generated for a selected ExceptionErrorMessage that carries
                // a FunctionException. ExecuteGenerateErrorDetails relies on this check when it
                // casts the selection without testing it.
                if (this.SelectedItem is ExceptionErrorMessage exceptionErrorMsg && exceptionErrorMsg.FunctionException != null)
                {
                    e.CanExecute = true;
                }
            }
            e.Handled = true;
        }

        private void ExecuteGenerateErrorDetails(object sender, ExecutedRoutedEventArgs e)
        {

            FunctionException funcExcep = ((ExceptionErrorMessage)SelectedItem).FunctionException;
            // A fresh context with a DetailBuilder as Details lets Build record a detail tree for
            // the failing function call.
            MathContext mathContext = new(null, (IObjectDataProvider)DataProvider, this.TypeComparer, ExecDetailStatus.NoDetail)
            {
                Details = new DetailBuilder(null)
            };

            try
            {
                // Any exception from Build is swallowed, so whatever details were collected are
                // still sent.
                mathContext.Builder.Build(funcExcep.FunctionCallExpr, null, mathContext, mathContext.Details);
            }
            catch (Exception) { }
            if (mathContext.Details != null)
            {
                // The detail tree's root, the overflow stack and the comparer are handed to the
                // provider as a NotifyCommandExecutionDetails command.
                NotifyCommandExecutionDetails command = new(mathContext.Details.Root, mathContext.OverflowStack, mathContext.TypeComparer);
                DataProvider.ProcessCommand(command);
            }
        }

        internal override IInputElement MouseElement()
        {
            // Mouse input is taken from the list inside the view, and any other kind of view
            // throws.
            if (!(View is ErrorListView errorListView))
            {
                throw new Exception("Invalid View");
            }
            return errorListView.listViewErrors;
        }

        internal void MouseDoubleClick(IErrorMessage errMsg)
        {
            if (errMsg != null)
            {
                // Object validation errors jump to their object's definition. List errors jump
                // only when they have a definition list. Any other entry type does nothing.
                switch (errMsg)
                {
                    case ObjectValidationError ove:
                        {
                            GoToDefinition goToNameID = new GoToDefinition(ove.ObjectDefinition.NameID);
                            this.ProcessCommand(goToNameID);
                            break;
                        }

                    case ObjectListValidationError objListValidationError:
                        if (objListValidationError.ObjDefList != null)
                        {
                            GoToDefinition goToNameID = new GoToDefinition(objListValidationError.ObjDefList.NameID);
                            this.ProcessCommand(goToNameID);
                        }
                        break;
                }
            }
        }
    }
}
