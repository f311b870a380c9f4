using System.Collections.Generic;
using Pelvetro.VisualDisplay;
using System.Windows;
namespace Pelvetro.WPF;
/// <summary>
/// This view model has display lists behind it.  This is for all drawings that Sym does.
/// </summary>
public abstract class VisualViewModel : ViewModelBase,IVisual
{
    public event VisualChangedAction OnVisualsChanged;
    public abstract IEnumerable<ViewModelVisual> Visuals { get; }

    public void VisualsChanged()
    {
        OnVisualsChanged?.Invoke(this);
    }

    public Rect GetDispRect()
    {
        return Content.GetDispRect();
    }
}
