/*
 * Picks the fill order for a grid: rows first, or columns first.
 */
namespace Zenlavik.VisualDisplay;

public enum GridType
{
    RowThenColumn, ColumnThenRow
}
