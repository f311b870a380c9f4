namespace Pelvetro.DataController
  {
  /// <summary>
  /// Which list ShowAutocomplete asks the display to open.
  /// </summary>
  public enum AutocompleteMode
    {
    /// <summary>
    /// This picks which list ShowAutocomplete opens: expressions or namespaces.
    /// </summary>
    Expression,
    Namespace,
    }
  }
