/*
 * Notification that reports build progress. Percent, status and the changed flag are fixed at
 * construction. Build type, which defaults to All, and the popup flag may be set afterwards.
 */
using Pelvetro.Engine;

namespace Pelvetro.DataController
  {
  public class NotifyBuildProgressCommand : NotifyCommand
    {
    public int PercentComplete { get; private set; }
    public BuildProgress BuildStatus { get; private set; }
    public bool Changed { get; private set; }
    public BuildType BuildType { get; set; } = BuildType.All;
    public bool HasPopupMessage { get; set; }

    public NotifyBuildProgressCommand(int percentComplete, BuildProgress status, bool changed = true) : base(ActionCommandType.NotifyBuildProgress)
      {
      PercentComplete = percentComplete;
      Changed = changed;
      BuildStatus = status;
      }
    }
  }
