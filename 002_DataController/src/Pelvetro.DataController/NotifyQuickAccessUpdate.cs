/*
 * A notification of type NotifyQuickAccessUpdate with no data of its own.
 */
using Pelvetro.Engine;

namespace Pelvetro.DataController
  {
  public class NotifyQuickAccessUpdate : NotifyCommand
    {
    public NotifyQuickAccessUpdate() : base(ActionCommandType.NotifyQuickAccessUpdate)
      {
      }
    }
  }
