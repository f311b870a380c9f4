/*
 * Edits an existing library location through a modal dialog bound to an EditLocationContent built
 * from that location. On OK the edits are applied, the tree item is refreshed and its display
 * names re-announced, then libraries are reconciled through the controller. Cancel leaves the
 * location untouched and reports Cancelled.
 */
using System.Windows;
using Pelvetro.Engine;

namespace Pelvetro.WPF
{
    public class EditLocationCommand : LocationCommandBase
    {
        private readonly LibraryLocationsItemContent locContent;

        public EditLocationCommand(ContentBase parentContent, LibraryLocationsItemContent locContent) : base(ActionCommandType.LocationEdit, parentContent)
        {
            this.locContent = locContent;
        }

        public override void Execute()
        {
            Window parentWindow = this.parentContent.View as Window;
            EditLocationContent content = new EditLocationContent(this.locContent.Location);
            
            EditLocation win = new EditLocation 
            { 
                Owner = parentWindow, 
                WindowStartupLocation = WindowStartupLocation.CenterOwner, 
                ResizeMode = System.Windows.ResizeMode.NoResize,
                ShowInTaskbar = true,
                DataContext = content.ViewModel
            };

            if (win.ShowDialog() == true)
            { Update(content); }
            else
            { Status = ActionCommandStatus.Cancelled; }
        }

        private void Update(EditLocationContent content)
        {
            // Edits are applied before Refresh, and the three display-name properties are raised
            // afterwards so bindings re-read them.
            content.Update();
            this.locContent.Refresh();
            this.locContent.ViewModel.OnPropertyChanged("DisplayName");
            this.locContent.ViewModel.OnPropertyChanged("DisplayName2");
            this.locContent.ViewModel.OnPropertyChanged("DisplayName3");
            this.Controller.UpdateChangedLibraries(this.RemovedLibraryLinks, this.NewLibraries);
            // A removed link or a new library left in the lists after reconciliation marks the
            // build changed.
            if (RemovedLibraryLinks.Count > 0 || NewLibraries.Count > 0)
            { this.IsBuildChanged = true; }
            Status = ActionCommandStatus.Success;
        }
    }
}
