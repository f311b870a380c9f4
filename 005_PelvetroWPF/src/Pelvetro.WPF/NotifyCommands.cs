/*
 * Notification command carrying only the NotifyKeyboardFocus type, with no data.
 */
using Pelvetro.DataController;
using Pelvetro.Engine;

namespace Pelvetro.WPF
{
    public class NotifyKeyboardFocus : NotifyCommand
    {
        public NotifyKeyboardFocus() : base(ActionCommandType.NotifyKeyboardFocus)
        { }
    }
}
