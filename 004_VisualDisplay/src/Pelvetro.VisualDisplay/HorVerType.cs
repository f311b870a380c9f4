namespace Pelvetro.VisualDisplay
{
  /// <summary>
  /// Indicates if a grid is aligned horizontally or veritically,
  /// </summary>
  public enum HorVerType
  {
    /// <summary>
    /// The grid aligns horizontally.
    /// </summary>
    Horizontal,
    /// <summary>
    /// The grid aligns vertically.
    /// </summary>
    Vertical,
    /// <summary>
    /// The grid does not align.
    /// </summary>
    None
  }
}
