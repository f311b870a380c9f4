/*
 * A separator line in a grid, drawn in the gap before a row or column. Its endpoints are computed
 * on each call from the shared GridInfo and the grid's current corners, so they follow the latest
 * layout. A horizontal line spans the grid's width and a vertical line its height. LineType,
 * LineWidth and Color properties set how it is drawn, and Shutdown drops both references, after
 * which the endpoint methods can no longer be called.
 */
using Pelvetro.Engine;
using System.Windows;
using System.Windows.Media;

namespace Pelvetro.VisualDisplay
{
    public class GridLine : ILine
    {
        private GridInfo info;
        private PaintObj gridObj;
        /// <summary>
        /// True places the line before row Index; false places it before column Index.
        /// </summary>
        public bool HorizontalLine;
        public int Index;
        public double Width { get; private set; } = 1;
        public double Scale { get; private set; } = 1;
        public Color ForegroundColor { get; private set; }
        public LineTypes LineType { get; private set; }

        public GridLine(int index, GridInfo info, PaintObj gridObj)
        {
            Index = index;
            this.info = info;
            this.gridObj = gridObj;
        }

        public void Shutdown()
        {
            gridObj = null;
            info = null;
        }

        public Point GetStartPoint()
        {
            Point start = new Point(0, 0);
            if (HorizontalLine)
            {
                // The line sits halfway into the gap above the row. With row 1 at 24 and spacing
                // 4, y is 22, inside the gap between row 0's bottom at 20 and row 1's top. For row
                // 0 with the default spacing, y is -2, just above the grid's top.
                double y = info.RowPosition(Index);
                y -= info.RowSpacing(Index) / 2;
                start.X = gridObj.GetCornerX(DispBoxCorner.TL);
                start.Y = gridObj.GetCornerY(DispBoxCorner.TL) + y;
            }
            else
            {
                double x = info.ColumnPosition(Index);
                x -= info.ColumnSpacing(Index) / 2;
                start.X = gridObj.GetCornerX(DispBoxCorner.TL) + x;
                start.Y = gridObj.GetCornerY(DispBoxCorner.TL);
            }

            return start;
        }

        public Point GetEndPoint()
        {
            Point end = new Point(0, 0);
            if (HorizontalLine)
            {
                double y = info.RowPosition(Index);
                y -= info.RowSpacing(Index) / 2;
                // The end uses the same y offset as the start, measured from the top-left corner,
                // so the line stays level; only X moves to the right edge.
                end.X = gridObj.GetCornerX(DispBoxCorner.TR);
                end.Y = gridObj.GetCornerY(DispBoxCorner.TL) + y;
            }
            else
            {
                double x = info.ColumnPosition(Index);
                x -= info.ColumnSpacing(Index) / 2;
                end.X = gridObj.GetCornerX(DispBoxCorner.TL) + x;
                // A vertical line runs from the top-left corner's Y down to the bottom-left
                // corner's Y, with X the same at both ends.
                end.Y = gridObj.GetCornerY(DispBoxCorner.BL);
            }

            return end;
        }

        public void FromRenderingDefinitionProperties(MathOnlyObj properties)
        {
            // A null argument is ignored; the argument may be a Properties list or a single
            // property.
            if (properties != null)
            {
                if (properties.NameID == NamesProperties.Properties)
                {
                    foreach (MathOnlyObj property in properties)
                    {
                        FromRenderingDefinitionProperty(property);
                    }
                }
                else
                {
                    FromRenderingDefinitionProperty(properties);
                }
            }
        }

        private void FromRenderingDefinitionProperty(MathOnlyObj property)
        {
            if (property.NameID == NamesRenderingDefinition.LineType && property.ParameterCount == 1)
            {
                LineType = NamesRenderingDefinition.ParseLineType(property.Parameter(1));
            }
            else if (property.NameID == NamesRenderingDefinition.LineWidth &&
                     property.ParameterCount == 1)
            {
                MathOnlyObj lineWidthObj = property.Parameter(1);
                // Only positive values are accepted, and the cast drops the fraction, so 2.7
                // becomes 2.
                if ((lineWidthObj.Value != null) && (lineWidthObj.Value.Value > 0))
                {
                    Width = (int)lineWidthObj.Value.Value;
                }
            }
            else if (property.NameID == NamesStyleSheets.Color && property.ParameterCount == 1)
            {
                // ResourceManager turns the expression parameter into the Color the line is drawn
                // with.
                ForegroundColor = ResourceManager.ConvertExpressionToColor(property.Parameter(1));
            }
        }
    }
}
