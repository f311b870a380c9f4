using System.Collections.Generic;

namespace Pelvetro.VisualDisplay
{
  /// <summary>
  /// List of horizontal directions used for placing the cursor after inserting a grid object.
  /// </summary>
  public enum KeyDirection
  {
    /// <summary>
    /// Places the cursor at the end of the grid.
    /// </summary>
    Right,
    /// <summary>
    /// Places the cursor at the beginning of the grid.
    /// </summary>
    Left
  }
}
