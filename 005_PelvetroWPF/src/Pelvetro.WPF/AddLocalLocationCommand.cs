/*
 * Adds a local library location from a name and directory entered in a modal dialog. The resulting
 * SymLocation is validated and inserted through the base class, then the controller reconciles
 * changed libraries. The build is marked changed only when the command's removed-link or
 * new-library list is non-empty afterwards. A dialog cancel or a declined insert gives Cancelled,
 * and any other validation status gives Error.
 */
using System.Windows;
using Pelvetro.Engine;

namespace Pelvetro.WPF
{
    public class AddLocalLocationCommand : AddLocationCommandBase
    {
        public AddLocalLocationCommand(ContentBase parentContent) : base(ActionCommandType.LocationAddLocal, parentContent)
        { }

        public override void Execute()
        {
            Window parentWindow = this.parentContent.View as Window;
            AddLocalLocationContent content = new AddLocalLocationContent(this.parentContent);

            AddLocalLocation win = new AddLocalLocation 
            { 
                Owner = parentWindow, 
                WindowStartupLocation = WindowStartupLocation.CenterOwner , 
                ShowInTaskbar = true, 
                ResizeMode = System.Windows.ResizeMode.NoResize,
                DataContext = content.ViewModel
            };
            if (win.ShowDialog() == true)
            {
                this.NewLocation = SymLocation.CreateLocalLocation(content.LocationName, content.Directory);
                this.NewLocation.Validate();
                // NewLocation is accepted alongside Valid, so a directory that validation reports
                // as new can still be added as a local location.
                if (this.NewLocation.Status == LocationStatus.Valid || this.NewLocation.Status == LocationStatus.NewLocation)
                {
                    if (InsertLocation())
                    {
                        this.Controller.UpdateChangedLibraries(this.RemovedLibraryLinks, this.NewLibraries);
                        if (this.RemovedLibraryLinks.Count > 0 || this.NewLibraries.Count > 0)
                        { this.IsBuildChanged = true; }
                        this.Status = ActionCommandStatus.Success;
                    }
                    else
                    { this.Status = ActionCommandStatus.Cancelled; }
                }
                else
                { this.Status = ActionCommandStatus.Error; }
            }
            else //dialog cancelled
            { this.Status = ActionCommandStatus.Cancelled; }
        }
    }
}
