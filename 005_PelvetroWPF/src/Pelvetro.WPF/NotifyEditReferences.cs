/*
 * Notification command carrying only the EditReferences type and no other data.
 */
using Pelvetro.DataController;
using Pelvetro.Engine;

namespace Pelvetro.WPF
{
    public class NotifyEditReferences : NotifyCommand
    {
        public NotifyEditReferences() : base(ActionCommandType.EditReferences)
        { }
    }
}
