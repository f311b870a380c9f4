/*
 * Carries only the NotifyKeyboardFocus command type and no other data.
 */
using Zenlavik.DataController;
using Zenlavik.Engine;

namespace Zenlavik.WPF
{
    public class NotifyKeyboardFocus : NotifyCommand
    {
        public NotifyKeyboardFocus()
            : base(ActionCommandType.NotifyKeyboardFocus)
        {
        }
    }
}
