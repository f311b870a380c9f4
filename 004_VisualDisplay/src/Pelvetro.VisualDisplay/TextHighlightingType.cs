namespace Pelvetro.VisualDisplay
{
  /// <summary>
  /// Highlighting operations for characters.
  /// </summary>
  public enum TextHighlightingType
  {
    /// <summary>
    /// The default highlight for characters.
    /// </summary>
    Normal,
    /// <summary>
    /// Type that indicates an invalid character.
    /// </summary>
    Ignore,
    /// <summary>
    /// Highlighting for parameters.
    /// </summary>
    Parameters
  }
}
