/*
 * A notification of type NotifyClearErrors that carries no data.
 */
using Pelvetro.Engine;

namespace Pelvetro.DataController
  {
  public class NotifyClearErrorsCommand : NotifyCommand
    {
    public NotifyClearErrorsCommand() : base(ActionCommandType.NotifyClearErrors)
      {
      }
    }
  }
