/*
 * A notification of type NotifyRender that carries no data.
 */
using Pelvetro.Engine;

namespace Pelvetro.DataController
  {
  public class NotifyRenderCommand : NotifyCommand
    {

    public NotifyRenderCommand() : base(ActionCommandType.NotifyRender)
      {
      }
    }
  }
