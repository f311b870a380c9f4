/*
 * Notification of type NotifyOpenOnlineDoc that carries the library tree node of the online file
 * to open.
 */
using Zenlavik.DataController;
using Zenlavik.Engine;

namespace Zenlavik.WPF
{
    public class NotifyOpenOnlineDocCommand : NotifyCommand
    {
        public LibraryTreeNodeContent OnlineFileNode;
        public NotifyOpenOnlineDocCommand(LibraryTreeNodeContent onlineFileNode)
            : base(ActionCommandType.NotifyOpenOnlineDoc)
        {
            OnlineFileNode = onlineFileNode;
        }
    }
}
