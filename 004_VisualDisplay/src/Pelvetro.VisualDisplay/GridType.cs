namespace Pelvetro.VisualDisplay
{
  /// <summary>
  /// Order in which the cells of a grid are traversed.
  /// </summary>
  public enum GridType
  {
    /// <summary>
    /// Goes to the next row of the grid down when at the end of a row.
    /// </summary>
    RowThenColumn,
    /// <summary>
    /// Goes to the next column of the grid right when at the bottom of the grid.
    /// </summary>
    ColumnThenRow
  }
}
