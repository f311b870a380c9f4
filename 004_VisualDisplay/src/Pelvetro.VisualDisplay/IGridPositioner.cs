using System.Collections.Generic;

namespace Pelvetro.VisualDisplay
{
  /// <summary>
  /// Interface used for container grid positioning
  /// </summary>
  public interface IGridPositioner
  {
    /// <summary>
    /// Links gridPositioner with its connection objects.
    /// </summary>
    void Connect(Dictionary<int, PaintObj> connectLookup);
    /// <summary>
    /// Updates the position of displayObj using its connection factor and connection objects.
    /// </summary>
    void UpdatePosition(PaintObj displayObj, double parentScale);
    /// <summary>
    /// Creates a copy of the grid positioner.
    /// </summary>
    /// <returns></returns>
    IGridPositioner CloneMe();
  }
}
