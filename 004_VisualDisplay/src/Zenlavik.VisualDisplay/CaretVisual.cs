/*
 * Draws a blinking text caret as a single line segment. One static timer with a 500 ms interval is
 * started once, when the type is first used, and is shared by every caret. Each instance
 * subscribes to that timer in its constructor, flips its blink phase on every tick and redraws.
 * Shutdown must be called to detach an instance from the timer. The line is drawn in the caret's
 * color only while the caret object reports Showing and the blink phase is on; otherwise the same
 * line is drawn transparent.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;

namespace Zenlavik.VisualDisplay
{
  public class CaretVisual : SymVisualBase
  {
    /// <summary>
    /// Shared by every caret, so a Reset on one caret restarts the interval for all of them.
    /// </summary>
    public static DispatcherTimer CaretTimer;
    private bool visible;

    static CaretVisual()
    {
      CaretTimer = new DispatcherTimer();
      CaretTimer.Interval = new TimeSpan(0, 0, 0, 0, 500);
      CaretTimer.Start();
    }

    private bool Showing
    {
      get
      {
        // Both conditions are needed: the caret object must report Showing and the blink phase
        // must be on.
        return Enabled && visible;
      }
    }
    private bool Enabled
    {
      get
      {
        CaretDisplayObj caret = displayObject as CaretDisplayObj;
        return (caret != null && caret.Showing);
      }
    }

    public CaretVisual(CaretDisplayObj caret) : base(caret)
    {
      CaretTimer.Tick += Timer_Elapsed;
    }

    /// <summary>
    /// Stopping and then starting restarts the 500 ms count, so the next toggle comes a full
    /// interval after this call.
    /// </summary>
    public void Reset(bool newVisible)
    {
      CaretTimer.Stop();
      CaretTimer.Start();
      visible = newVisible;
      Render();
    }

    protected override void Render()
    {
      CaretDisplayObj caretObj = displayObject as CaretDisplayObj;
      if (caretObj != null)
      {
        using (DrawingContext dc = RenderOpen())
        {
          // The visual is moved to the top-left corner and the endpoints are made relative to it;
          // for example, corner (10,20) with start (12,20) and end (12,35) draws from (2,0) to
          // (2,15).
          translate.X = caretObj.GetCornerX(DispBoxCorner.TL);
          translate.Y = caretObj.GetCornerY(DispBoxCorner.TL);
          double offsetX = caretObj.GetCornerX(DispBoxCorner.TL);
          double offsetY = caretObj.GetCornerY(DispBoxCorner.TL);

          Point startPt = new Point(caretObj.StartPoint.X - offsetX, caretObj.StartPoint.Y - offsetY);
          Point endPt = new Point(caretObj.EndPoint.X - offsetX, caretObj.EndPoint.Y - offsetY);

          Pen pen = Showing ?
            ResourceManager.GetPen(caretObj.ForegroundColor, caretObj.Width) :
            ResourceManager.GetPen(Colors.Transparent, caretObj.Width);

          dc.DrawLine(pen, startPt, endPt);
        }
      }
    }

    void Timer_Elapsed(object sender, EventArgs e)
    {
      // Switch state.
      visible = !visible;

      // The phase flips even while the caret is disabled; only the redraw is skipped.
      if (Enabled)
      {
        Render();
      }
    }

    /// <summary>
    /// Until this runs, the static timer's Tick event keeps a reference to this instance.
    /// </summary>
    public void Shutdown()
    {
      CaretTimer.Tick -= Timer_Elapsed;
    }
  }
}
