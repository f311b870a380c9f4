/*
 * Contract for items that expose view-model visuals, raise events when those visuals or their size
 * change, and report a display rectangle.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Zenlavik.VisualDisplay;

namespace Zenlavik.WPF {
  public delegate void VisualChangedAction(IVisual item);

  public interface IVisual {
    IEnumerable<ViewModelVisual> Visuals { get; }

    event VisualChangedAction OnVisualsChanged;
    event Action OnSizeChanged;

    void VisualsChanged();
    Rect GetDispRect();
  }
}
