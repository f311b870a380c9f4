/*
 * Carries only the NotifyClearCache command type and no data.
 */
using Zenlavik.DataController;
using Zenlavik.Engine;

namespace Zenlavik.WPF
{
    public class NotifyClearCacheCommand : NotifyCommand
    {
        public NotifyClearCacheCommand() 
            : base(ActionCommandType.NotifyClearCache)
        {
        }

    }
}
