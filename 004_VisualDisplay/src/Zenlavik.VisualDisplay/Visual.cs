/*
 * Three contracts for the visual layer. IVisual exposes a set of ViewModelVisuals with change and
 * size events and a display rectangle. IVisualConnector lets a parent remove a child visual, as
 * Disconnect relies on. IMathAdorner describes a z-ordered, scalable adorner that can render,
 * build its adorner element, invalidate and clone itself.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using Zenlavik.Engine;

namespace Zenlavik.VisualDisplay
{
    public interface IVisual
    {
        IEnumerable<ViewModelVisual> Visuals { get; }
        event VisualChangedAction OnVisualsChanged;
        event Action OnSizeChanged;
        void VisualsChanged();
        Rect GetDispRect();
    }

    public interface IVisualConnector
    {
        void RemoveVisual(DrawingVisual visual);
    }

    public interface IMathAdorner
    {
        int          ZOrder { get; }
        double       Scale  { get; set; }
        Adorner      AdornerElement { get; }
        void         Render(DrawingContext drawingContext);
        Adorner      GenerateAdornerElement(UIElement adornedElement);
        void         InvalidateVisual();
        IMathAdorner CloneMe();
    }
}
