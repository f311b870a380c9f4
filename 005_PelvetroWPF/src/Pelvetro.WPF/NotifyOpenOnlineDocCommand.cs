/*
 * Notification tagged NotifyOpenOnlineFile that carries the tree node of an online file for a
 * receiver to act on.
 */
using Pelvetro.DataController;
using Pelvetro.Engine;
using Pelvetro.VisualDisplay;

namespace Pelvetro.WPF
{
    public class NotifyOpenOnlineDocCommand : NotifyCommand
    {
        public LibraryTreeNodeContent OnlineFileNode;
        public NotifyOpenOnlineDocCommand(LibraryTreeNodeContent onlineFileNode) : base(ActionCommandType.NotifyOpenOnlineFile)
        {
            this.OnlineFileNode = onlineFileNode;
        }
    }
}
