/*
 * Applies an edited set of library references to a references node in the explorer tree. Execute
 * first builds the code. When the node's parent is the document, it copies the new per-location
 * versions into the document settings. It then compares the existing references against
 * updatedReferences: matches stay, the rest are deleted, and whatever remains in the set is added.
 * Kept references keep their display order and new ones are numbered after the highest old number.
 * Controller and Owner must be set before Execute.
 */
using Zenlavik.DataController;
using Zenlavik.Engine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Zenlavik.WPF
{
    public class EditReferencesCmd : ActionCommandBase, IActionCommandController, IActionCommandContainer, IActionCommandDocChanged
    {
        private readonly LocationVersionList newVersions;
        public readonly ExplorerTreeItemContent ReferencesRoot;
        /// <summary>
        /// Consumed by Execute: matched and self-referencing identifiers are removed from it, so
        /// the caller's set is changed.
        /// </summary>
        private readonly HashSet<LibraryIdentifier> updatedReferences;
        /// <summary>
        /// These two lists are handed to the controller's UpdateChangedLibraries; any entries in
        /// them after that call mark the build as changed.
        /// </summary>
        public List<MemberLink> RemovedLibraryLinks = new List<MemberLink>();
        public List<MemberLink> NewLibraries = new List<MemberLink>();

        public IContentEditor Controller { get; set; }

        public MemberContainer Container
        {
            get
            {
                return ReferencesRoot.Container;
            }
        }

        public MemberContainer Owner { get; set; }

        public EditReferencesCmd(ExplorerTreeItemContent currentReferencesRoot, HashSet<LibraryIdentifier> updatedReferences, LocationVersionList newVersions)
            : base(ActionCommandType.EditReference)
        {
            this.ReferencesRoot = currentReferencesRoot;
            this.updatedReferences = updatedReferences;
            this.newVersions = newVersions; 
        }

        public override void Execute()
        {
            Controller.BuildCode(BuildType.Execute);
            ExplorerTreeItemContent parentContent = (ReferencesRoot.ParentContent as ExplorerTreeItemContent);
            if (parentContent != null && parentContent.Container.MemberType == MemberType.Document)
            {
                // Copied before the loop because the identifiers below are resolved against these
                // document settings.
                LocationVersionList oldVersions = this.Controller.Doc.Settings.Versions;
                oldVersions.Clear();
                foreach (var nxtKey in newVersions.Keys)
                {
                    LocationVersion nxtVersion = newVersions.Get(nxtKey);
                    oldVersions.Set(nxtKey, nxtVersion.SelectedVersion);
                }
            }
            // Snapshot taken before any deletion, so removed references still count toward the
            // highest display number.
            var displayOrderLookup = GetDisplayOrderLookup();
            bool changed = false;
            // Iterates over a copy because ReferencesRoot.Remove changes Items during the loop.
            foreach (ExplorerTreeItemViewModel refTreeItem in ReferencesRoot.Items.ToList())
            {
                ExplorerTreeItemContent refTreeContent = (refTreeItem.Content as ExplorerTreeItemContent);
                if (refTreeContent != null)
                {
                    MathReference reference = (refTreeContent.Container.Member as MathReference);
                    if (reference != null)
                    {
                        LibraryIdentifier libraryId = MathCommon.Configuration.GetLibraryIdentifier(reference.LibraryId, Controller.Doc.Settings.Versions);
                        // A match means the reference already exists; dropping it from the set
                        // leaves only identifiers that still need adding.
                        if (updatedReferences.Contains(libraryId))
                        {
                            updatedReferences.Remove(libraryId);
                        }
                        else
                        {
                            Controller.DeleteReference(refTreeContent.Link);
                            ReferencesRoot.Remove(refTreeContent);
                            changed = true;
                        }
                    }
                }
            }
            // When the owner is a library, identifiers with its own key are dropped with an error
            // message; ToList allows removal from the set while looping.
            LibraryMember libraryOfReference = (Owner.Member as LibraryMember);
            if (libraryOfReference != null)
            {
                foreach (var libId in updatedReferences.ToList())
                {
                    if (libId.LibraryKey.Equals(libraryOfReference.LibraryIdent.LibraryKey))
                    {
                        MessageBox.Show("A library can't reference itself", "Error", MessageBoxButton.OK);
                        updatedReferences.Remove(libId);
                    }
                }
            }
            foreach (LibraryIdentifier libId in updatedReferences)
            {
                MemberLink newLink = Controller.AddReference(ReferencesRoot.Container, libId.LibraryKey);
                ReferencesRoot.Add(newLink).NewMember = false;
                changed = true;
            }
            UpdateDisplayOrder(ReferencesRoot, displayOrderLookup);
            Controller.UpdateChangedLibraries(RemovedLibraryLinks, NewLibraries);
            // Library changes count as a change even when no reference was added or removed here.
            if (RemovedLibraryLinks.Count > 0 || NewLibraries.Count > 0)
            {
                IsBuildChanged = true;
                changed = true;
            }
            if (changed)
            {
                Result = ActionCommandResult.Changed;
            }
            else
            {
                Result = ActionCommandResult.None;
            }
            Status = ActionCommandStatus.Completed;
        }

        /// <summary>
        /// Maps each reference's library key to its current display number; Dictionary.Add throws
        /// if two references share a key, so keys must be unique.
        /// </summary>
        private Dictionary<LibraryKey, int> GetDisplayOrderLookup()
        {
            Dictionary<LibraryKey, int> displayOrderLookup = new Dictionary<LibraryKey, int>();
            foreach (var reference in ReferencesRoot.Items)
            {
                ExplorerTreeItemContent refTreeContent = (reference.Content as ExplorerTreeItemContent);
                if (refTreeContent != null)
                {
                    MathReference refLink = (refTreeContent.Container.Member as MathReference);
                    if (refLink != null)
                    {
                        displayOrderLookup.Add(refLink.LibraryId, refTreeContent.Link.DisplayOrderId);
                    }
                }
            }
            return displayOrderLookup;
        }

        /// <summary>
        /// Kept references keep their old number; others get consecutive numbers from one past the
        /// old maximum, or from 1 when there were none. Example: old numbers 1, 2 and 4 give new
        /// references 5, 6 and so on.
        /// </summary>
        private void UpdateDisplayOrder(ExplorerTreeItemContent currentReferencesRoot, Dictionary<LibraryKey, int> displayOrderLookup)
        {
            int dispNum = 1;
            if (displayOrderLookup.Count() > 0)
            {
                dispNum = displayOrderLookup.Values.Max() + 1;
            }
            foreach (var referenceContent in currentReferencesRoot.Items.Select(reference => (reference.Content as ExplorerTreeItemContent)))
            {
                MathReference refMember = (referenceContent.Container.Member as MathReference);
                if (refMember != null)
                {
                    MemberLink refLink = referenceContent.Link;
                    refLink.DisplayOrderId = displayOrderLookup.ContainsKey(refMember.LibraryId) ?
                        displayOrderLookup[refMember.LibraryId] :
                        dispNum++;
                }
            }
            currentReferencesRoot.UpdateItemOrder();
        }

        /// <summary>
        /// Reports only the owner, with the base class's IsDocumentChanged flag.
        /// </summary>
        public IEnumerable<OwnerChanged> GetChangedOwners() 
        {
            yield return new OwnerChanged(Owner, IsDocumentChanged);
        }
    }
}
