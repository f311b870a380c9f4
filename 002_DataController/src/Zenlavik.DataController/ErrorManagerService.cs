/*
 * Sends error messages to the data provider as `NotifyErrorsCommand`s. It queues the work on the
 * WPF application dispatcher, so callers on any thread hand the errors over and return without
 * waiting. The command is built and processed later, when the dispatcher runs the queued action.
 */
using Zenlavik.Engine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Zenlavik.DataController
{
    public class ErrorManager : IErrorManager
    {
        readonly IDataProvider dataProvider;

        public ErrorManager(IDataProvider dataProvider)
        {
            this.dataProvider = dataProvider;
        }

        public void Add(IErrorMessage errMsg)
        {
            // `BeginInvoke` returns at once and the command runs later on the UI thread. When
            // there is no current `Application`, the message is dropped.
            Application.Current?.Dispatcher.BeginInvoke(new Action(() =>
            {
                NotifyErrorsCommand errorCommand = new NotifyErrorsCommand(errMsg);
                dataProvider.ProcessCommand(errorCommand);
            }));
        }

        public void AddRange(IEnumerable<IErrorMessage> errors)
        {
            Application.Current?.Dispatcher.BeginInvoke(new Action(() =>
            {
                // The command is built inside the queued action, so the `errors` sequence is read
                // only when the dispatcher runs it, not at the moment `AddRange` is called.
                NotifyErrorsCommand errorCommand = new NotifyErrorsCommand(errors);
                // If the command has no new messages, it is not sent, which keeps empty
                // notifications out of the provider.
                if (errorCommand.NewErrorMessages.Count() > 0)
                {
                    dataProvider.ProcessCommand(errorCommand);
                }
            }));
        }
    }
}
