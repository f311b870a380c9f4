/*
 * Wraps key and character gestures with a Handled flag that handlers can set to mark them
 * consumed. A key gesture can come from a routed command's first input gesture, from a key and
 * modifier pair, or from a key event.
 */
using Zenlavik.VisualDisplay;
using System.Windows.Input;

namespace Zenlavik.WPF
{
  public class ProcessGesture
  {
    public bool Handled;
  }

  public class ProcessKeyGesture : ProcessGesture
  {
    public PelvetroKeyGesture Gesture;

    public static ProcessKeyGesture GetGesture(RoutedUICommand rCmd)
    {
      ProcessKeyGesture gesture = null;

      // Only the first input gesture is used. The method returns null when there is none or when
      // it is not a KeyGesture.
      if (rCmd.InputGestures.Count > 0)
      {
        KeyGesture kGest = rCmd.InputGestures[0] as KeyGesture;
        if (kGest != null)
        {
          gesture = new ProcessKeyGesture(new PelvetroKeyGesture(kGest.Key, kGest.Modifiers));
        }
      }
      return gesture;
    }

    public static ProcessKeyGesture CreateGesture(Key key, ModifierKeys modifier)
    {
      return new ProcessKeyGesture(new PelvetroKeyGesture(key, modifier));
    }

    public ProcessKeyGesture(PelvetroKeyGesture gesture)
    {
      Gesture = gesture;
    }
    public ProcessKeyGesture(KeyEventArgs e)
    {
      Gesture = new PelvetroKeyGesture(e);
    }

    public bool Matches(Key key, ModifierKeys modifiers)
    {
      // Modifiers must be equal exactly, so Ctrl+Shift+S does not match Ctrl+S.
      return (Gesture.Key == key && Gesture.Modifiers == modifiers);
    }

  }

  public class ProcessCharGesture : ProcessGesture
  {
    public PelvetroCharGesture Gesture;

    public ProcessCharGesture(PelvetroCharGesture gesture)
    {
      Gesture = gesture;
    }
  }
}
