/*
 * Adds a development library location. A modal dialog is bound to an AddDevelopmentLocationContent
 * view model, and a SymLocation is built from the name, URL and development directory the user
 * entered. The location is validated and inserted through the base class only when validation
 * reports Valid. After the insert, the controller reconciles libraries. A dialog cancel or a
 * declined insert gives Cancelled, and any other validation status gives Error.
 */
using System.Windows;
using Pelvetro.Engine;

namespace Pelvetro.WPF
{
    public class AddDevelopmentLocationCommand:AddLocationCommandBase
    {
        public AddDevelopmentLocationCommand(ContentBase parentContent) : base(ActionCommandType.LocationAddDevelopment,parentContent)
        {   }

        public override void Execute()
        {
            Window parentWindow = this.parentContent.View as Window;
            AddDevelopmentLocationContent content = new AddDevelopmentLocationContent(this.parentContent);

            AddDevelopmentLocation win = new AddDevelopmentLocation 
            { 
                Owner = parentWindow, 
                WindowStartupLocation = WindowStartupLocation.CenterOwner , 
                ShowInTaskbar = true, 
                ResizeMode = System.Windows.ResizeMode.NoResize,
                DataContext = content.ViewModel
            };
            // ShowDialog returns a nullable bool, so comparing with true treats both false and
            // null as a cancel.
            if (win.ShowDialog() == true)
            {
                this.NewLocation = SymLocation.CreateDevelopmentLocation(content.LocationName, content.LocationURL, content.DevelopmentDirectory);

                this.NewLocation.Validate();
                // Only Valid proceeds here; unlike a local location, a NewLocation status is not
                // accepted.
                if (this.NewLocation.Status == LocationStatus.Valid)
                {
                    if (InsertLocation())
                    {
                        this.Controller.UpdateChangedLibraries(this.RemovedLibraryLinks, this.NewLibraries);
                        // The build is flagged changed only if the lists passed to
                        // UpdateChangedLibraries hold a removed link or a new library afterwards.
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
