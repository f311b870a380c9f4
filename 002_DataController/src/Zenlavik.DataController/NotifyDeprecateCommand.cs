/*
 * Carries a set of linked-item IDs and a deprecation kind as a command. Executing the command does
 * no work of its own beyond reporting success with an Update result. The document-changed
 * interface instead exposes which owning file or root members should be flagged as changed. That
 * lookup goes through the data provider's active link list at the time the sequence is enumerated.
 */
using Zenlavik.Engine;
using System.Collections.Generic;

namespace Zenlavik.DataController
{
    public class NotifyDeprecateCommand : ActionCommandBase, IActionCommandDocChanged
    {
        private readonly IDataProvider dataProvider;

        public HashSet<System.Guid> IdList;
        public DeprecateType WhichType;
        public MemberContainer Owner { get; set; }

        public NotifyDeprecateCommand(HashSet<System.Guid> idList, DeprecateType whichType, bool isBuildChanged, IDataProvider dataProvider) : base(ActionCommandType.NotifyDeprecated)
        {
            this.IdList = idList;
            this.WhichType = whichType;
            this.IsBuildChanged = isBuildChanged;
            this.dataProvider = dataProvider;
        }

        /// <summary>
        /// This is a lazy iterator, so the link list is read only when a caller enumerates it, not
        /// when the method is called. The method never sets HasChanged itself. So if two IDs share
        /// an unchanged owner, that owner is yielded once per ID.
        /// </summary>
        public IEnumerable<OwnerChanged> GetChangedOwners()
        {
            // For DeprecateNoChange the sequence is empty, whatever IdList holds.
            if (WhichType != DeprecateType.DeprecateNoChange)
            {
                foreach (var id in IdList)
                {
                    MemberContainer mc = dataProvider.Doc.ActiveLinkList.Get(id);
                    // Each ID is resolved to its container, then to the container that owns it.
                    // Only that owner's member type matters below.
                    MemberContainer owner = dataProvider.Doc.ActiveLinkList.Owner(mc);

                    // A file owner is reported only if it is not yet marked changed and is
                    // editable. An unchanged read-only file yields nothing.
                    if (owner.Member is FileNameMember fileMem)
                    {
                        if (!fileMem.HasChanged)
                        {
                            if (fileMem.IsEditable)
                            {
                                yield return new OwnerChanged(owner, HasChangedType.SetHasChanged);
                            }
                        }
                    }
                    else if (owner.Member is RootMember rootMem)
                    {
                        // Root owners have no editability check, only the not-already-changed
                        // test. Owners of any other member type are skipped.
                        if (!rootMem.HasChanged)
                        {
                            yield return new OwnerChanged(owner, HasChangedType.SetHasChanged);
                        }
                    }
                }
            }
            else
            {
                yield break;
            }
        }

        public override void Execute()
        {
            // The command reports an Update result, and callers can then pull changed owners
            // through GetChangedOwners.
            Result = ActionCommandResult.Update;
            Status = ActionCommandStatus.Success;
        }
    }
}
