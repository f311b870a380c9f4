using System.Windows;
using System.Windows.Input;

namespace Pelvetro.VisualDisplay
{
  /// <summary>
  /// The mouse button of a click.
  /// </summary>
  public enum ClickButton
  {
    Left,
    Right,
    Middle
  }

  /// <summary>
  /// Whether a click is the button going down or coming up.
  /// </summary>
  public enum ClickDirection
  {
    Down,
    Up
  }

  /// <summary>
  /// What is known of a mouse click: where (in the scrolled coordinates of the clicked element), which button,
  /// how often, with which modifier keys, and on what.
  /// </summary>
  public class ClickInfo
  {
    public Point ScrolledPosition { get; protected set; }
    public ClickButton Button { get; set; }
    public ClickDirection Direction { get; protected set; }
    public int ClickCount { get; set; }
    public ModifierKeys Modifiers { get; set; }
    public object OriginalSource { get; protected set; }

    public ClickInfo(MouseButtonEventArgs e, IInputElement element, ClickDirection direction)
    {
      ScrolledPosition = e.GetPosition(element);
      // Any button other than Right or Middle, including the extra X buttons, is reported as Left.
      Button = e.ChangedButton switch
      {
        MouseButton.Right => ClickButton.Right,
        MouseButton.Middle => ClickButton.Middle,
        _ => ClickButton.Left
      };
      Direction = direction;
      ClickCount = e.ClickCount;
      // Modifiers come from the keyboard state at the moment of construction, not from the event.
      Modifiers = Keyboard.Modifiers;
      OriginalSource = e.OriginalSource;
    }

    /// <summary>
    /// For a click made in code: left button, single click, no modifiers, and OriginalSource left
    /// null.
    /// </summary>
    public ClickInfo(Point location, ClickDirection direction)
    {
      ScrolledPosition = location;
      Button = ClickButton.Left;
      Direction = direction;
      ClickCount = 1;
      Modifiers = ModifierKeys.None;
    }
  }
}
