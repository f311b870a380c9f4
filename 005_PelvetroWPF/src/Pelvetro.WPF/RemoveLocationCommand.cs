/*
 * Removes a library location from the configuration after asking the user. If any reference in the
 * current document has a LibraryId key equal to the location's key, the prompt warns that the
 * location is in use; otherwise a plain OK/Cancel confirmation is shown. On OK, the location's
 * program-data library path is removed and the location is dropped from the configured locations.
 * Libraries are then reconciled through the controller.
 */
using Pelvetro.Engine;
using System.Windows;

namespace Pelvetro.WPF
{
    public class RemoveLocationCommand : LocationCommandBase
    {
        public readonly SymLocation Location;

        public RemoveLocationCommand(ContentBase parentContent, SymLocation location) : base(ActionCommandType.LocationRemove, parentContent)
        {
            this.Location = location;
        }

        public override void Execute()
        {
            //Check to see if in use
            if (LocationInUse())
            {
                // OK removes the location despite the references; Cancel leaves everything in
                // place and reports Cancelled.
                string msg = string.Format("The location \"{0}\" contains libraries that are referenced by the current document. Are you sure you want to remove it?", this.Location.LocationName);
                if (MessageBox.Show(msg, "Location in use", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    RemoveLocation();
                    this.Status = ActionCommandStatus.Success;
                }
                else
                { this.Status = ActionCommandStatus.Cancelled; }
            }
            else
            {
                if (MessageBox.Show(string.Format("Remove {0}, are you sure?", this.Location.LocationName), "Remove library location", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    RemoveLocation(); 
                    Status = ActionCommandStatus.Success;
                }
                else
                { Status = ActionCommandStatus.Cancelled; }
            }
        }

        private void RemoveLocation()
        {
            // The program-data path is removed before the location leaves the configuration, and
            // reconciliation runs last.
            this.Location.RemoveProgramDataLibraryPath();
            UICommon.Configuration.PelvetroLocations.Remove(this.Location);
            //If there are libraries in tthis locaiton that are referenced the current document then they need 
            //to be removed in the Document
            this.Controller.UpdateChangedLibraries(this.RemovedLibraryLinks, this.NewLibraries);
            if (RemovedLibraryLinks.Count > 0 || NewLibraries.Count > 0)
            { this.IsBuildChanged = true; }
        }

        /// <summary>
        /// Scans the references of the document's single Root node; with no document open, the
        /// location counts as unused.
        /// </summary>
        private bool LocationInUse()
        {
            if (this.Controller.Doc != null)
            {
                MemberLink doc = this.Controller.Doc.ActiveLinkList.GetSingleNode(MemberType.Root);
                foreach (MemberLink link in this.Controller.Doc.ActiveLinkList.GetReferences(doc.Child))
                {
                    MathReference reference = link.Child.Member as MathReference;
                    // Members that are not MathReference are skipped, and a match on the key alone
                    // is enough to return true.
                    if (reference != null && this.Location.Key == reference.LibraryId.Key)
                    { return true; }
                }
            }
            return false;
        }
    }
}
