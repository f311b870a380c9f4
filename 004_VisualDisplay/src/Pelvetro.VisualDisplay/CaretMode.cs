namespace Pelvetro.VisualDisplay
{
  /// <summary>
  /// The caret mode when in text mode.  All math modes are currently in insert mode.
  /// </summary>
  public enum CaretMode
  {
    /// <summary>
    /// When typing characters are inserted.
    /// </summary>
    Insert,

    /// <summary>
    /// When typing characters are overwritten.
    /// </summary>
    Overwrite,
  }
}
