/*
 * Notification carrying new error messages. The single-message constructor wraps its message in a
 * one-element collection, so both forms expose an enumerable.
 */
using System.Collections.Generic;
using Pelvetro.Engine;

namespace Pelvetro.DataController
  {
  public class NotifyErrorsCommand : NotifyCommand
    {
    public IEnumerable<IErrorMessage> NewErrorMessages;

    public NotifyErrorsCommand(IErrorMessage errorMessage) : base(ActionCommandType.NotifyErrors)
      {
      NewErrorMessages = [errorMessage];
      }

    public NotifyErrorsCommand(IEnumerable<IErrorMessage> errorMessage) : base(ActionCommandType.NotifyErrors)
      {
      NewErrorMessages = errorMessage;
      }
    }
  }
