/*
 * Applies an edited set of library references to a references node in the explorer tree. Execute
 * rebuilds the code, then replaces the document's version list when the node sits directly under
 * the objects root. It deletes references missing from the edited set, blocks a library from
 * referencing itself and adds what is left as new references. It then renumbers display order so
 * kept references hold their old position and new ones follow. The library links changed by the
 * edit are collected for the caller, and any change marks the result as an update.
 */
using System.Collections.Generic;
using System.Windows;
using Pelvetro.Engine;
using Pelvetro.DataController;
using System.Linq;

namespace Pelvetro.WPF
{
    public class EditReferencesCmd : ActionCommandBase, IActionCommandController, IActionCommandContainer, IActionCommandDocChanged
    {
        public IContentEditor Controller { get; set; }

        public MemberContainer Container => ReferencesRoot.Container;
        public MemberContainer Owner { get; set; }

        /// <summary>
        /// Filled by Controller.UpdateChangedLibraries during Execute; a non-empty list here or in
        /// NewLibraries sets the build-changed flag and makes the result an update.
        /// </summary>
        public List<MemberLink> RemovedLibraryLinks = new List<MemberLink>();
        public List<MemberLink> NewLibraries = new List<MemberLink>();

        private readonly LocationVersionList newVersions;
        public readonly ExplorerTreeItemContent ReferencesRoot;
        /// <summary>
        /// The caller's set is consumed: matched entries are removed while pruning, so the entries
        /// left afterwards are only the references to add.
        /// </summary>
        private readonly HashSet<LibraryIdentifier> updatedReferences;

        public EditReferencesCmd(ExplorerTreeItemContent currentReferencesRoot, HashSet<LibraryIdentifier> updatedReferences, LocationVersionList newVersions) : base(ActionCommandType.EditReferences)
        {
            ReferencesRoot = currentReferencesRoot;
            this.updatedReferences = updatedReferences;
            this.newVersions = newVersions;
        }

        public override void Execute()
        {
            Controller.BuildCode(BuildType.Changed);

            // update document version
            if (ReferencesRoot.ParentContent is ExplorerTreeItemContent parentContent
                && parentContent.Container.MemberType == MemberType.ObjectsRoot)
            {
                // The settings list is cleared and refilled with each library's selected version,
                // so libraries missing from newVersions lose their entry; the pruning loop below
                // resolves identifiers against this new list.
                LocationVersionList versions = Controller.Doc.Settings.Versions;
                versions.Clear();
                foreach (string libName in newVersions.Keys)
                {
                    LocationVersion libLocationVersion = newVersions.Get(libName);
                    versions.Set(libName, libLocationVersion.SelectedVersion);
                }
            }

            // Taken before any removal, so the highest old order ID still counts even if that
            // reference is deleted below.
            Dictionary<LibraryKey, int> displayOrderLookup = GetDisplayOrderLookup();

            // determine which libraries are no longer referenced
            bool updated = false;
            // A snapshot is walked because entries are removed from ReferencesRoot inside the
            // loop.
            foreach (var tvm in ReferencesRoot.Items.ToList())
            {
                if (tvm.Content is ExplorerTreeItemContent content)
                {
                    MathReference reference = content.Container.Member as MathReference;
                    if (reference != null)
                    {
                        LibraryIdentifier referenceIdent = MathCommon.Configuration.GetLibraryIdentifier(reference.LibraryId, Controller.Doc.Settings.Versions);
                        // Remove returns false when the existing reference is absent from the
                        // edited set, which means it was dropped; a true result both keeps the
                        // reference and takes it out of the set of references still to add.
                        if (!updatedReferences.Remove(referenceIdent))
                        {
                            Controller.DeleteReference(content.Link);
                            ReferencesRoot.Remove(content);
                            updated = true;
                        }
                    }
                }
            }

            // prevent recursive referencing
            if (Owner.Member is LibraryMember ownerMember)
            {
                // copy so we can modify the updated references
                foreach (var referenceIdent in updatedReferences.ToList())
                {
                    // Compared by LibraryKey only, so the owner library is rejected whatever
                    // version is selected.
                    if (referenceIdent.LibraryKey.Equals(ownerMember.LibraryIdent.LibraryKey))
                    {
                        MessageBox.Show("A library can't reference itself", "Error", MessageBoxButton.OK);
                        updatedReferences.Remove(referenceIdent);
                    }
                }
            }

            // add the new references
            foreach (var referenceIdent in updatedReferences)
            {
                MemberLink child = Controller.AddReference(ReferencesRoot.Container, referenceIdent.LibraryKey);
                ReferencesRoot.Add(child).NewMember = false;
                updated = true;
            }

            UpdateDisplayOrder(ReferencesRoot, displayOrderLookup);

            Controller.UpdateChangedLibraries(RemovedLibraryLinks, NewLibraries);

            if (RemovedLibraryLinks.Count > 0 || NewLibraries.Count > 0)
            {
                IsBuildChanged = true;
                updated = true;
            }

            if (updated)
                Result = ActionCommandResult.Update;
            else
                Result = ActionCommandResult.NoAction;

            Status = ActionCommandStatus.Success;
        }

        /// <summary>
        /// Maps each existing reference's library key to its link's display order ID;
        /// Dictionary.Add throws if two references share a LibraryId.
        /// </summary>
        private Dictionary<LibraryKey, int> GetDisplayOrderLookup()
        {
            Dictionary<LibraryKey, int> displayOrderLookup = new Dictionary<LibraryKey, int>();
            foreach (ExplorerTreeItemViewModel reference in ReferencesRoot.Items)
            {
                if (reference.Content is ExplorerTreeItemContent itemContent)
                {
                    MathReference mathReference = itemContent.Container.Member as MathReference;
                    if (mathReference != null)
                    {
                        displayOrderLookup.Add(mathReference.LibraryId, itemContent.Link.DisplayOrderId);
                    }
                }
            }

            return displayOrderLookup;
        }

        /// <summary>
        /// Example: lookup {A:3, B:5} gives a start of 6; A keeps 3, B keeps 5, and new references
        /// C then D get 6 and 7 in item order. With an empty lookup new IDs start at 1.
        /// </summary>
        private static void UpdateDisplayOrder(ExplorerTreeItemContent currentReferencesRoot, Dictionary<LibraryKey, int> displayOrderLookup)
        {
            int maxOrderIndex = 1;
            if (displayOrderLookup.Count > 0)
                maxOrderIndex = displayOrderLookup.Values.Max() + 1;

            foreach (ExplorerTreeItemContent itemContent in currentReferencesRoot.Items.Select(reference => reference.Content as ExplorerTreeItemContent))
            {
                MathReference mathReference = itemContent.Container.Member as MathReference;
                if (mathReference != null)
                {
                    MemberLink link = itemContent.Link;
                    if (!displayOrderLookup.TryGetValue(mathReference.LibraryId, out int displayOrderId))
                    {
                        displayOrderId = maxOrderIndex;
                        maxOrderIndex++;
                    }

                    link.DisplayOrderId = displayOrderId;
                }
            }

            currentReferencesRoot.UpdateItemOrder();
        }

        /// <summary>
        /// Yields a single entry, for Owner, together with whether the document changed.
        /// </summary>
        public IEnumerable<OwnerChanged> GetChangedOwners()
        {
            yield return new OwnerChanged(Owner, IsDocumentChanged);
        }
    }
}
