/*
 * Base class for the retained visuals that mirror display objects. Each instance gets a sequential
 * ID, builds its transform in the constructor through a virtual hook, and redraws itself through
 * the abstract Render. Container visuals call RenderChildren to cascade a redraw through nested
 * REVisualBase children. Static counters tally the rectangles, symbols and text drawn across all
 * instances.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace Zenlavik.VisualDisplay
{
  public abstract class REVisualBase : DrawingVisual
  {
    public event ChangeEventHandler OnChange;

    /// <summary>
    /// Increments on every construction, so IDs follow creation order across all subclasses.
    /// </summary>
    static int nextId;
    /// <summary>
    /// These are totals across all instances; nothing here resets them.
    /// </summary>
    public static int drawRectCount = 0;
    public static int drawSymbolCount = 0;
    public static int drawTextCount = 0;

    protected TranslateTransform translate;
    protected ScaleTransform scale;
    public int ID;
    /// <summary>
    /// Falls back to 1.0 when no display object is attached.
    /// </summary>
    public double XSize
    {
      get
      {
        if (displayObject != null)
        {
          return displayObject.XSize;
        }
        return 1.0;
      } 
    }
    public double YSize
    {
      get
      {
        if (displayObject != null)
        {
          return displayObject.YSize;
        }
        return 1.0;
      }
    }
    protected PaintObj displayObject;
    public PaintObj DisplayObject
    {
      get
      {
        return displayObject;
      }
    }
    public REVisualBase(PaintObj displayObject)
    {
      this.displayObject = displayObject;
      ID = nextId++;

      // This is a virtual call from the constructor. Overrides run before the subclass constructor
      // body, so they may only use displayObject.
      InitializeTransform();
    }

    /// <summary>
    /// Only a translation is set up here and scale stays null, so subclasses that update scale in
    /// Render must override this to create it.
    /// </summary>
    protected virtual void InitializeTransform()
    {
      if (displayObject != null)
      {
        translate = new TranslateTransform(displayObject.GetCornerX(DispBoxCorner.TL),
          displayObject.GetCornerY(DispBoxCorner.TL));
      }
      else
      {
        translate = new TranslateTransform();
      }

      Transform = translate;
    }

    public virtual IEnumerable<IMathAdorner> GetAdorners()
    {
      return displayObject.GetAdorners();
    }

    protected void RenderBackground(DrawingContext dc)
    {
      Brush useBrush = ResourceManager.GetBrush(displayObject.GetColor(ColorLocation.CurrentBackground));
      // Drawn in local coordinates from the origin, because the visual's transform already moves
      // it to the object's corner.
      Rect rect = new Rect(0.0, 0.0, displayObject.XSize, displayObject.YSize);
      dc.DrawRectangle(useBrush, null, rect);
      drawRectCount++;

      foreach (IMathAdorner adorner in displayObject.Adorners)
      {
        adorner.Render(dc);
      }
    }

    protected void RenderChildren()
    {
      // Children that are not REVisualBase are skipped. Each matching child renders itself and, if
      // it is a container, its own children in turn.
      foreach (Visual child in Children)
      {
        REVisualBase childREVisual = child as REVisualBase;
        if (childREVisual != null)
        {
          childREVisual.Render();
        }
      }
    }

    public void Update()
    {
      // Listeners are notified before the redraw starts.
      OnChange?.Invoke();
      Render();
    }
    protected abstract void Render();

    public virtual void Disconnect()
    {
      // A DrawingVisual is a ContainerVisual, so a visual attached to another one is removed from
      // that parent's Children; otherwise nothing happens.
      if (Parent is ContainerVisual)
      {
        ((ContainerVisual)Parent).Children.Remove(this);
      }
    }
  }
}
