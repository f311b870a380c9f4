using System.Collections.Generic;

// ReSharper disable once CheckNamespace
namespace Pelvetro.VisualDisplay
{
    /// <summary>
    /// Positions an element on a <see cref="GridContainer"/>.
    /// </summary>
    /// <remarks>
    /// This class provides the ability to position a 
    /// <see cref="MathDispObj" /> to any location in a <see cref="GridContainer" /> based
    /// solely on applying the grid parameters of the <see cref="GridContainer" />.
    ///
    /// The <see cref="UpdatePosition" /> method is called
    /// each time the grid update is performed.
    /// </remarks>
    public class GridElementPositioner : IGridPositioner
    {
        /// <summary>
        /// Set only by the constructors, so a positioner keeps one cell for its whole life.
        /// </summary>
        public int ColumnIndex { get; private set; }
        public int RowIndex { get; private set; }
        private readonly GridInfo info;

        /// <summary>
        /// Constructor
        /// </summary>
        internal GridElementPositioner(int columnIndex, int rowIndex, GridInfo info)
        {
            ColumnIndex = columnIndex;
            RowIndex = rowIndex;
            this.info = info;
        }

        /// <summary>
        /// Copy constructor behind CloneMe; the copy keeps the source's column, row and grid info.
        /// </summary>
        internal GridElementPositioner(GridElementPositioner gridPositioner)
        {
            ColumnIndex = gridPositioner.ColumnIndex;
            RowIndex = gridPositioner.RowIndex;
            this.info = gridPositioner.info;
        }

        /// <summary>
        /// Updates the position of an object
        /// </summary>
        public void UpdatePosition(PaintObj paintObj, double parentScale)
        {
            // Only MathDispObj instances are placed; any other PaintObj is ignored without an
            // error.
            if (paintObj is MathDispObj displayObj)
            {
                info.PositionParameter(ColumnIndex, RowIndex, displayObj, parentScale);
            }
        }

        /// <summary>
        /// The clone has the same cell and grid info, so it places an object exactly where this one
        /// would.
        /// </summary>
        public IGridPositioner CloneMe()
        {
            return new GridElementPositioner(this);
        }

        /// <inheritdoc />
        public void Connect(Dictionary<int, PaintObj> connectLookup)
        {
        }
    }
}
