/*
 * Grid positioner contract: connect to an id-keyed object lookup, position objects at a parent
 * scale, and clone itself.
 */
using System.Collections.Generic;

namespace Zenlavik.VisualDisplay
{
    public interface IGridPositioner
    {
        void Connect(Dictionary<int, PaintObj> connectLookup);
        void UpdatePosition(PaintObj displayObj, double parentScale);

        IGridPositioner CloneMe();
    }
}
