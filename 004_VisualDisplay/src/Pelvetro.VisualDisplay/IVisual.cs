using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace Pelvetro.VisualDisplay
{
  /// <summary>
  /// Used to notify a visual has changed.
  /// </summary>
  /// <param name="item"></param>
  public delegate void VisualChangedAction(IVisual item);

  /// <summary>
  /// An item drawn as a set of ViewModelVisual objects, placed by GetDispRect. OnVisualsChanged
  /// passes the changed item itself. OnSizeChanged carries no arguments, so listeners must call
  /// GetDispRect again to learn the new size.
  /// </summary>
  public interface IVisual
  {
    /// <summary>
    /// Provides an enumerable collection of visuals
    /// </summary>
    IEnumerable<ViewModelVisual> Visuals { get; }

    /// <summary>
    /// Called when a visual has changed
    /// </summary>
    event VisualChangedAction OnVisualsChanged;

    /// <summary>
    /// Called when the size of the visual has changed.
    /// </summary>
    event System.Action OnSizeChanged;

    /// <summary>
    /// Notifies other graphical objects that a visual has changed.  This is called in the ViewModelVisual when a visual has changed from within the system and can
    /// also be called by the Visual itself if it detects that it's own visual has changed.
    /// </summary>
    void VisualsChanged();

    /// <summary>
    /// Returns the the visual position and size
    /// </summary>
    /// <returns></returns>
    Rect GetDispRect();
  }

  /// <summary>
  /// Interface for objects that connect visuals together.
  /// </summary>
  public interface IVisualConnector
  {
    /// <summary>
    /// Removes a visual from the visual tree.
    /// </summary>
    /// <param name="visual"></param>
    void RemoveVisual(DrawingVisual visual);
  }
}
