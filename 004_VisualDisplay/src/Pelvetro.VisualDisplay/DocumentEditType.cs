namespace Pelvetro.VisualDisplay
{

  /// <summary>
  /// Status of the module modify status
  /// </summary>
  public enum DocumentEditType
  {
    /// <summary>
    /// No change has occurred.
    /// </summary>
    Unchanged,
    /// <summary>
    /// Modification is a document modification.
    /// </summary>
    DocumentMode,
    /// <summary>
    /// Modification is an expression modification.
    /// </summary>
    ExpressionMode,
  }
}
