/*
 * A notification of type NotifyCloseErrorMessage that carries no data of its own.
 */
using Pelvetro.Engine;

namespace Pelvetro.DataController
  {
  public class NotifyCloseErrorMessageCommand : NotifyCommand
    {
    public NotifyCloseErrorMessageCommand() : base(ActionCommandType.NotifyCloseErrorMessage)
      {
      }
    }
  }
