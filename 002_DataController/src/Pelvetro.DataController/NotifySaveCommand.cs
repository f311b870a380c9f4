/*
 * A notification of type NotifySave that carries no data.
 */
using Pelvetro.Engine;

namespace Pelvetro.DataController
  {
  public class NotifySaveCommand : NotifyCommand
    {
    public NotifySaveCommand() : base(ActionCommandType.NotifySave)
      {
      }
    }
  }
