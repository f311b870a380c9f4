namespace Pelvetro.DataController
  {
  /// <summary>
  /// Stage of a build, sent with NotifyBuildProgressCommand.
  /// </summary>
  public enum BuildProgress
    {
    /// <summary>
    /// The members are declared in the order of a build's stages.
    /// </summary>
    Starting,
    InProgress,
    Completed,
    }
  }
