/*
 * Adds a public library location identified by a name and URL. After the user fills a modal
 * dialog, the SymLocation is created, validated and inserted only when validation reports Valid.
 * The controller then reconciles libraries, and the build is flagged changed if links were removed
 * or libraries added. A NewLocation result is reported to the user and ends as Error without
 * inserting.
 */
using System.Windows;
using Pelvetro.Engine;

namespace Pelvetro.WPF
{
    public class AddPublicLocationCommand : AddLocationCommandBase
    {
        public AddPublicLocationCommand(ContentBase parentContent) : base(ActionCommandType.LocationAddPublic, parentContent)
        { }

        public override void Execute()
        {
            Window parentWindow = this.parentContent.View as Window;
            AddPublicLocationContent content = new AddPublicLocationContent(this.parentContent);

            AddPublicLocation win = new AddPublicLocation 
            { 
                Owner = parentWindow, 
                WindowStartupLocation = WindowStartupLocation.CenterOwner , 
                ShowInTaskbar = true, 
                ResizeMode = System.Windows.ResizeMode.NoResize,
                DataContext = content.ViewModel
            };
            if (win.ShowDialog() == true)
            {
                this.NewLocation = SymLocation.CreatePublicLocation(content.LocationName, content.LocationURL);

                this.NewLocation.Validate();
                if (this.NewLocation.Status == LocationStatus.Valid)
                {
                    // InsertLocation returning false is treated as a user cancel, not an error.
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
                else if (this.NewLocation.Status == LocationStatus.NewLocation)
                {
                    //Not a valid public location, so do not save it.
                    string msg = string.Format("The location:\r\n\r\n       {0}\r\n\r\nis not valid.  There is no PelvetroList.xml file at this location", this.NewLocation.LocationUri.AbsoluteUri);
                    // The message names the location's absolute URI, and the caption quotes its
                    // name so the user can tell which entry failed.
                    string caption = string.Format("Error validating \"{0}\"", this.NewLocation.LocationName);
                    MessageBox.Show(msg,caption);
                    // The location is never passed to InsertLocation on this path, so the
                    // configuration is unchanged.
                    this.Status = ActionCommandStatus.Error;
                }
                else
                { this.Status = ActionCommandStatus.Error; }
            }
            else //dialog cancelled
            { this.Status = ActionCommandStatus.Cancelled; }
        }
    }
}
