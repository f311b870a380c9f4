using System.Collections.Generic;
using Pelvetro.DataController;
using Pelvetro.Engine;

namespace Pelvetro.WPF
{
    /// <summary>
    /// Base of commands on a locations tree. Each one starts with a NoAction result.
    /// </summary>
    public abstract class LocationCommandBase : ActionCommandBase, IActionCommandController
    {
        protected readonly ContentBase parentContent;
        public IContentEditor Controller { get; set; }

        /// <summary>
        /// This is the container in which the changes are made to this location.
        /// </summary>
        public MemberContainer Container { get; set; }

        /// <summary>
        /// This is the container in the model that owns the changed object in the console. Should be equal to Container.
        /// </summary>
        public MemberContainer Owner { get; set; }

        public List<MemberLink> RemovedLibraryLinks = new List<MemberLink>();
        public List<MemberLink> NewLibraries = new List<MemberLink>(); 

        public LocationCommandBase(ActionCommandType cmdType,ContentBase parentContent) : base(cmdType)
        {
            this.parentContent = parentContent;
            Result = ActionCommandResult.NoAction;
        }

        /// <summary>
        /// Walks up past nested folder and library nodes to the location node above them. Returns
        /// null when the top node is not a LibraryLocationsItemContent.
        /// </summary>
        protected static LibraryLocationsItemContent GetLocationNode(LibraryTreeNodeContent treeNode)
        {
            LocationTreeItemContent treeItem = treeNode.ParentContent;
            while (treeItem is LibraryTreeNodeContent)
            {
                // The cast throws if an ancestor is not a LocationTreeItemContent.
                treeItem = (LocationTreeItemContent)treeItem.ParentContent;
            }
            return treeItem as LibraryLocationsItemContent;
        }
    }

}
