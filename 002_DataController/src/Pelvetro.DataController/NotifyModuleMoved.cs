/*
 * A notification of type NotifyModuleMoved that carries no data.
 */
using Pelvetro.Engine;

namespace Pelvetro.DataController
  {
  public class NotifyModuleMoved : NotifyCommand
    {
    public NotifyModuleMoved() : base(ActionCommandType.NotifyModuleMoved)
      {
      }
    }
  }
