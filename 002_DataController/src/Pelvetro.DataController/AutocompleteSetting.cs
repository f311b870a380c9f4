namespace Pelvetro.DataController
  {
  /// <summary>
  /// What a command asks of the autocomplete popup once it has run.
  /// </summary>
  public enum AutocompleteSetting
    {
    /// <summary>
    /// NoChange leaves the popup as it is. Show and Hide override it.
    /// </summary>
    NoChange,
    Show,
    Hide,
    }
  }
