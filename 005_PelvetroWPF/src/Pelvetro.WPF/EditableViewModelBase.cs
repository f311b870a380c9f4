/*
 * Turns WPF keyboard and text events into engine gestures and passes them to the wrapped
 * EditableContentBase. The same content object also supplies the edit mode, cursor and
 * autocomplete state that this view model exposes. PreviewKeyDown lets the content act first and
 * skips events that come from an InPlaceEditBox. KeyDown then dispatches a ProcessKeyGesture and
 * combines the content's answer with fixed key rules. TextInput forwards only non-empty text that
 * is not a carriage return.
 */
using Pelvetro.Engine;
using Pelvetro.VisualDisplay;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Pelvetro.WPF
{
  public abstract class EditableViewModelBase : KeyViewModelBase
  {
    public AutocompleteViewModel AutoComplete
    {
      get { return editableContent.AutoComplete; }
    }
    public Cursor Cursor
    {
      get { return editableContent.Cursor; }
    }
    public virtual Visibility EditButtonVisiblity
    {
      get { return Visibility.Collapsed; }
    }
    public virtual Visibility NotationSelectVisibility
    {
      get { return Visibility.Collapsed; }
    }
    public Brush StatusBarBackground
    {
      get
      {
        // The brush follows the content's edit mode: NameEdit and TextEdit have their own colours,
        // and any other mode uses the expression colour. A new brush is created on each read.
        switch (editableContent.EditMode)
        {
          case EditType.NameEdit:
            return new SolidColorBrush(ResourceManager.NameHighlightBackground);
          case EditType.TextEdit:
            return new SolidColorBrush(ResourceManager.TextHighlightBackground);
          default:
            return new SolidColorBrush(ResourceManager.ExpressionHighlightBackground);
        }
      }
    }

    /// <summary>
    /// Set only by the constructor and read by every member here, so a null content makes each
    /// access throw.
    /// </summary>
    protected EditableContentBase editableContent;

    public virtual ScrollViewer Scroller
    {
      get { return null; }
    }

    public EditableViewModelBase(EditableContentBase content)
    {
      editableContent = content;
    }

    public virtual void PreviewKeyDown(object sender, KeyEventArgs e)
    {
      //If we're actually doing inline edits, don't do any additional processing.
      if (e.OriginalSource is InPlaceEditBox)
        return;

      // The Handled flag that the content sets on the gesture decides whether WPF stops routing
      // the event.
      var gesture = GetKeyGesture(e);
      editableContent.PreviewKeyDown(gesture);
      if (gesture.Handled)
        e.Handled = true;
    }

    protected void KeyDown(object sender, KeyEventArgs e)
    {
      // The timer measures the whole dispatch, including the handled decision.
      NamedTimer t = PelvetroTimer.Start("KeyDown");
      var gesture = new ProcessKeyGesture(e);
      editableContent.KeyDown(gesture);
      // An event counts as handled if the content handled it or the fixed rules claim it. For
      // example, Backspace with no modifiers is swallowed even when the content ignores it.
      e.Handled = gesture.Handled || IsHandled(gesture.Gesture);
      t.Stop();
    }
    /// <summary>
    /// Modifiers are compared as an exact value. Alt+Shift+X matches neither None nor Alt, so it
    /// falls through to false. Alt+X returns true, and plain F10 returns true.
    /// </summary>
    private static bool IsHandled(PelvetroKeyGesture gesture)
    {
      switch (gesture.Modifiers)
      {
        case ModifierKeys.None:
          switch (gesture.Key)
          {
            case Key.Back:
            case Key.F10:
              return true;
            default:
              break;
          }
          break;
        case ModifierKeys.Alt:
          if (gesture.Key == Key.F5)
            return false; //do want the event to propogate on, so easy-to-see content updates
          return true;   //if alt pressed, handle everything!
        default:
          break;
      }
      return false;
    }

    protected void TextInput(object sender, TextCompositionEventArgs e)
    {
      if (IsValidChar(e.Text))
      {
        // Only valid text is wrapped in a char gesture. The event is marked handled only when the
        // content reports that it used the gesture.
        var gesture = new ProcessCharGesture(new PelvetroCharGesture(e.Text));
        if (editableContent.TextInput(gesture))
          e.Handled = true;
      }
      else
      {
        // Empty text and a lone carriage return are marked handled so no other handler receives
        // them.
        e.Handled = true;
      }
    }

    private static bool IsValidChar(string inputText)
    {
      return (inputText != string.Empty) && (inputText != "\r");
    }
  }
}
