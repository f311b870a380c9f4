/*
 * Computes the grid layout: the largest width of each column, the largest height of each row, and
 * from these the cumulative offset of each row and column with the gaps between them. Update must
 * run before PositionParameter and before the GridLine endpoint queries, because both read the
 * tables it fills. Only GridType.RowThenColumn fills the tables; any other WhichGrid leaves them
 * empty, so the position lookups return 0. Spacing overrides set through SetRowSpacing and
 * SetColumnSpacing are kept across updates.
 */
using System.Collections.Generic;

namespace Pelvetro.VisualDisplay
{
    public class GridInfo
    {
        /// <summary>
        /// The keys are column indices 0..n-1, so the number of entries equals ColumnCount.
        /// </summary>
        private readonly Dictionary<int, double> maxColumnWidth = new Dictionary<int, double>();
        public int ColumnCount => maxColumnWidth.Count;

        private readonly Dictionary<int, double> maxRowHeight = new Dictionary<int, double>();
        public int RowCount => maxRowHeight.Count;

        /// <summary>
        /// The distance of each row's top from the grid's top, without scale, filled by
        /// CalculateRelativePositions.
        /// </summary>
        private readonly Dictionary<int, double> rowRelativePosition = new Dictionary<int, double>();

        private readonly Dictionary<int, double> columnRelativePosition = new Dictionary<int, double>();

        /// <summary>
        /// Default gap placed before every column except column 0, unless an override replaces it.
        /// </summary>
        public double HorizontalSpacing = 16;

        public double VerticalSpacing = 4;

        /// <summary>
        /// Per-row overrides of VerticalSpacing; they also apply to row 0.
        /// </summary>
        private readonly Dictionary<int, double> rowSpacing = new Dictionary<int, double>();

        private readonly Dictionary<int, double> columnSpacing = new Dictionary<int, double>();

        public GridType WhichGrid;

        /// <summary>
        /// -1 is the default row-object name id.
        /// </summary>
        public int GridRowObjNameId = -1;

        public GridInfo()
        {

        }

        public void Update(IEnumerable<ParamDispObj> parameters)
        {
            // The size and position tables are cleared so rows or columns that were removed do not
            // linger; the spacing overrides are not cleared.
            Clear();
            CalculateMaxSizes(parameters);
            CalculateRelativePositions();
        }

        public void SetRowSpacing(int rowNumber, double spacing)
        {
            if (rowSpacing.ContainsKey(rowNumber))
            {
                rowSpacing[rowNumber] = spacing;
            }
            else
            {
                rowSpacing.Add(rowNumber, spacing);
            }
        }

        public void SetColumnSpacing(int columnNumber, double spacing)
        {
            if (columnSpacing.ContainsKey(columnNumber))
            {
                columnSpacing[columnNumber] = spacing;
            }
            else
            {
                columnSpacing.Add(columnNumber, spacing);
            }
        }

        /// <summary>
        /// Returns 0 for an unknown column instead of throwing.
        /// </summary>
        public double ColumnPosition(int columnNumber)
        {
            return !columnRelativePosition.ContainsKey(columnNumber) ? 0 : columnRelativePosition[columnNumber];
        }

        public double RowPosition(int rowNumber) 
        {
            return !rowRelativePosition.ContainsKey(rowNumber) ? 0 : rowRelativePosition[rowNumber];
        }

        /// <summary>
        /// Falls back to the default gap when no override exists, even for column 0, whose layout
        /// gap is 0.
        /// </summary>
        public double ColumnSpacing(int columnNumber)
        {
            return !columnSpacing.ContainsKey(columnNumber) ? HorizontalSpacing : columnSpacing[columnNumber];
        }

        public double RowSpacing(int rowNumber)
        {
            return !rowSpacing.ContainsKey(rowNumber) ? VerticalSpacing : rowSpacing[rowNumber];
        }

        private void Clear()
        {
            maxColumnWidth.Clear();
            maxRowHeight.Clear();
            rowRelativePosition.Clear();
            columnRelativePosition.Clear();
        }
        private void CalculateMaxSizes(IEnumerable<ParamDispObj> parameters)
        {
            switch (WhichGrid)
            {
                case GridType.RowThenColumn:
                    CalcMaxSizesRowThenColumn(parameters);
                    break;
            }
        }

        /// <summary>
        /// Each top-level parameter is one row. A row whose expression carries GridRowObjNameId is
        /// split into its pieces, one column each; any other row is a single cell in column 0. For
        /// example, rows with widths [30, 50] and [40] give column widths 40 and 50.
        /// </summary>
        private void CalcMaxSizesRowThenColumn(IEnumerable<ParamDispObj> parameters)
        {
            bool recalcRowParameters = false;
            int rowNumber = 0;
            foreach (ParamDispObj parameter in parameters)
            {
                int columnNumber = 0;

                foreach (ParamDispObj rowPiece in GetRowParameters(parameter))
                {
                    // One changed piece anywhere is enough to mark every piece in the grid
                    // unpositioned once the loop is done.
                    if (rowPiece.SizeChanged)
                    {
                        recalcRowParameters = true;
                    }
                    // Each piece is sized here, before its XSize and YSize are read.
                    rowPiece.CalculateDefaultSize();
                    rowPiece.CalculateSize(); 
                    double width = rowPiece.XSize;
                    double height = rowPiece.YSize;

                    if (!maxColumnWidth.ContainsKey(columnNumber))
                    {
                        maxColumnWidth.Add(columnNumber, width);                        
                    }
                    else
                    {
                        if (width > maxColumnWidth[columnNumber])
                        {
                            maxColumnWidth[columnNumber] = width;
                        }
                    }

                    if (!maxRowHeight.ContainsKey(rowNumber))
                    {
                        maxRowHeight.Add(rowNumber, height);                        
                    }
                    else
                    {
                        if (height > maxRowHeight[rowNumber])
                        {
                            maxRowHeight[rowNumber] = height;
                        }
                    }

                    // Each piece gets a positioner that later calls back into PositionParameter
                    // with its cell.
                    rowPiece.Positioner = new GridElementPositioner(columnNumber, rowNumber, this);

                    columnNumber++;
                }

                rowNumber++;
            }

            if (recalcRowParameters)
            {
                foreach (ParamDispObj parameter in parameters)
                {
                    foreach (ParamDispObj rowPiece in GetRowParameters(parameter))
                    {
                        rowPiece.Positioned = false;
                    }
                }
            }
        }

        private IEnumerable<ParamDispObj> GetRowParameters(ParamDispObj row)
        {
            if (row.MExpr.MathExpr.NameID != GridRowObjNameId)
            {
                yield return row;
            }
            else
            {
                foreach (ParamDispObj piece in row.MExpr.DisplayExpr.Group.Parameters)
                {
                    yield return piece;
                }
            }
        }

        private void CalculateRelativePositions()
        {
            double position = 0.0;

            // Row 0 gets no default gap. With heights 20 and 30 and spacing 4, row 0 sits at 0 and
            // row 1 at 24; a third row would start at 58.
            for (int i = 0; i < RowCount; i++)
            {
                double spacing = VerticalSpacing;
                if (i == 0) 
                {
                    spacing = 0;
                }

                // An override wins even for row 0, so the first row can be pushed down.
                if (rowSpacing.ContainsKey(i))
                {
                    spacing = rowSpacing[i];
                }

                position += spacing;
                rowRelativePosition.Add(i, position);
                
                if (maxRowHeight.ContainsKey(i))
                {
                    position += maxRowHeight[i];
                }
            }

            position = 0.0;

            // Columns follow the same rule with HorizontalSpacing: widths 40 and 50 give offsets 0
            // and 56.
            for (int j = 0; j < ColumnCount; j++)
            {
                double spacing = HorizontalSpacing;
                if (j == 0)
                {
                  spacing = 0;
                }

                if (columnSpacing.ContainsKey(j))
                {
                    spacing = columnSpacing[j];
                }

                position += spacing;
                columnRelativePosition.Add(j, position);                
                
                if (maxColumnWidth.ContainsKey(j))
                {
                    position += maxColumnWidth[j];
                }
            }

        }

        /// <summary>
        /// The offsets are relative to the parameter's parent, and the parameter is centred in its
        /// cell. For example, a column at offset 56 with width 50 and a parameter 30 wide gives an
        /// XOffset of 66.
        /// </summary>
        public void PositionParameter(int columnIndex, int rowIndex, MathDispObj parameter, double parentScale)
        {
            GridDispObj grid = GetGrid(parameter);
            if (grid != null)
            {
                parameter.OffsetObj = parameter.ParentObj as MathDispObj;
                parameter.RefOffsetCorner = DispBoxCorner.TL;
                parameter.MyOffsetCorner = DispBoxCorner.TL;
                // The indexer needs columnIndex to be in the tables, so this must follow an Update
                // that produced that column.
                parameter.XOffset = columnRelativePosition[columnIndex];                
                parameter.YOffset = 0;
                // Only a parameter whose direct parent is the grid takes the row offset; a piece
                // inside a row object keeps a YOffset of 0 relative to that object, plus the
                // centring below.
                if ((parameter.OffsetObj == grid) && (rowRelativePosition.ContainsKey(rowIndex)))
                {
                    parameter.YOffset = rowRelativePosition[rowIndex];
                }
                parameter.XOffset += (maxColumnWidth[columnIndex] - parameter.XSize) / 2;
                if (maxRowHeight.ContainsKey(rowIndex))
                {
                    parameter.YOffset += (maxRowHeight[rowIndex] - parameter.YSize) / 2;
                }
                // DefaultPositioner applies the offsets just set at the parent's scale.
                DefaultPositioner.Update(parameter, parentScale);
            }
        }

        /// <summary>
        /// Walks up from the parameter's parent to the nearest enclosing grid; if there is none,
        /// PositionParameter does nothing.
        /// </summary>
        private GridDispObj GetGrid(MathDispObj parameter)
        {
            PaintObj parent = parameter;
            while (parent.ParentObj != null)
            {
                if (parent.ParentObj is GridDispObj grid)
                {
                    return grid;
                }

                parent = parent.ParentObj;
            }

            return null;
        }
    }
}
