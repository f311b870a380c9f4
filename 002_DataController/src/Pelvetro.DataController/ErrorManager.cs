/*
 * Forwards error messages to the data provider as a NotifyErrorsCommand, queued with BeginInvoke
 * on the WPF application dispatcher so the command runs on the UI thread after the caller has
 * returned; when there is no current Application nothing is queued and the messages are dropped.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Pelvetro.Engine;

namespace Pelvetro.DataController
{
    public class ErrorManager : IErrorManager
    {
        private readonly IDataProvider dataProvider;

        public ErrorManager(IDataProvider dataProvider)
        {
            this.dataProvider = dataProvider;
        }

        public void Add(IErrorMessage errMsg)
        {
            Application.Current?.Dispatcher.BeginInvoke(() =>
            {
                NotifyErrorsCommand errorsCommand = new NotifyErrorsCommand(errMsg);
                dataProvider.ProcessCommand(errorsCommand);
            });
        }

        public void AddRange(IEnumerable<IErrorMessage> errors)
        {
            Application.Current?.Dispatcher.BeginInvoke(() =>
            {
                NotifyErrorsCommand errorsCommand = new NotifyErrorsCommand(errors);
                // The provider is skipped when the command reports no new messages, for example
                // when the batch is empty.
                if (errorsCommand.NewErrorMessages.Any())
                {
                    dataProvider.ProcessCommand(errorsCommand);
                }
            });
        }
    }
}
