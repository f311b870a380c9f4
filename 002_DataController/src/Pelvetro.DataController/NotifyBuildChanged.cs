/*
 * Notification that flags a build change by setting IsBuildChanged at construction.
 */
using Pelvetro.Engine;

namespace Pelvetro.DataController
  {
  public class NotifyBuildChanged : NotifyCommand
    {
    public NotifyBuildChanged() : base(ActionCommandType.NotifyBuildChanged)
      {
      IsBuildChanged = true;
      }
    }
  }
