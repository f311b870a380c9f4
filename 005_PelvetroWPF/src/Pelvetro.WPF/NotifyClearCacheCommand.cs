/*
 * A NotifyCommand whose action type is always NotificationClearCache, adding no other behaviour.
 */
using Pelvetro.DataController;
using Pelvetro.Engine;

namespace Pelvetro.WPF
{
    public class NotifyClearCacheCommand : NotifyCommand
    {
        public NotifyClearCacheCommand() : base(ActionCommandType.NotificationClearCache) { }
    }
}
