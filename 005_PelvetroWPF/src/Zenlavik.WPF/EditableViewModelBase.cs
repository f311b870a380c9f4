/*
 * Bridges WPF input events to an EditableContentBase, which does the actual editing, and exposes
 * that content's autocomplete, cursor and edit mode to bindings. Key presses are wrapped as
 * gestures and forwarded to the content. A WPF event is marked handled when the content reports
 * the gesture handled or when a fixed key table claims it. Subclasses opt into the edit button,
 * the notation selector and a scroller by overriding defaults that hide or omit them.
 */
using Zenlavik.Engine;
using Zenlavik.VisualDisplay;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Zenlavik.WPF
{
    public abstract class EditableViewModelBase : KeyViewModelBase
    {
        protected EditableContentBase editableContent;


        public AutocompleteViewModel AutoComplete
        {
            get { return editableContent.AutoComplete; }
        }

        public Cursor Cursor
        {
            get { return editableContent.Cursor; }
        }


        /// <summary>
        /// Collapsed unless a subclass overrides it.
        /// </summary>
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
                // A new brush is built on every read, so the colour follows the current EditMode.
                // Name and Text have their own colours, and every other mode uses the expression
                // colour.
                switch (editableContent.EditMode)
                {
                    case EditType.Name:
                        return new SolidColorBrush(ResourceManager.NameHighlightBackground);
                    case EditType.Text:
                        return new SolidColorBrush(ResourceManager.TextHighlightBackground);
                    default:
                        return new SolidColorBrush(ResourceManager.ExpressionHighlightBackground);
                }
            }
        }

        /// <summary>
        /// Null unless a subclass supplies one.
        /// </summary>
        public virtual ScrollViewer Scroller
        {
            get { return null; }
        }

        public EditableViewModelBase(EditableContentBase content)
        {
            this.editableContent = content;
        }

        public virtual void PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Keys aimed at an in-place edit box are left for that box to handle, and the content
            // never sees them.
            if(e.OriginalSource is InPlaceEditBox)
            {
                return;
            }

            var gesture = GetKeyGesture(e);

            editableContent.PreviewKeyDown(gesture);
            if (gesture.Handled)
            {
                e.Handled = true;
            }
        }

        protected void KeyDown(object sender, KeyEventArgs e)
        {
            // The timer wraps only the forwarding and the handled decision.
            var namedTimer = SymTimer.Start("KeyDown");
            var gesture = new ProcessKeyGesture(e);

           
            editableContent.KeyDown(gesture);
            // Even when the content ignores a key, IsHandled can still stop WPF from processing it
            // further.
            e.Handled = (gesture.Handled || IsHandled(gesture.Gesture));
            namedTimer.Stop();
        }

        private bool IsHandled(PelvetroKeyGesture gesture)
        {
            // Backspace and F10 are claimed only when pressed with no modifier. Every Alt
            // combination except Alt+F5 is claimed, so Alt+F5 returns false and is not claimed.
            // Keys pressed with any other modifier mix are never claimed.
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
                    {
                        return false;
                    }
                    return true;
                default:
                    break;
            }

            return false;
        }

        protected void TextInput(object sender, TextCompositionEventArgs e)
        {
            // An empty string or a lone carriage return is marked handled without reaching the
            // content. Any other text is marked handled only when the content's TextInput returns
            // true.
            if (IsValidChar(e.Text))
            {
                var gesture = new ProcessCharGesture(new PelvetroCharGesture(e.Text));

                if (editableContent.TextInput(gesture))
                {
                    e.Handled = true;
                }
            }
            else e.Handled = true;
        }

        private bool IsValidChar(string inputText)
        {
            if (inputText == string.Empty)
                return false;
            if (inputText == "\r")
                return false;

            return true;
        }
    }
}
