namespace Pelvetro.VisualDisplay
{
  /// <summary>
  /// Style information used for Text visuals.
  /// </summary>
  public enum StyleType
  {
    /// <summary>
    /// Text Font value.
    /// </summary>
    Font,
    /// <summary>
    /// Text Style Italic
    /// </summary>
    TextStyle,
    /// <summary>
    /// Text Weight
    /// </summary>
    Weight,
    /// <summary>
    /// Text Size
    /// </summary>
    PointSize,
    /// <summary>
    /// Text Highlighting Value
    /// </summary>
    Highlight
  }
}
