using System.Windows;

namespace Pelvetro.WPF
{
    /// <summary>The view model for the Locations dialog. Used as an intermediary between the UI and the command objects or the xaml. 
    /// Binds to the master data object (existing in the UI project as Content) to manage the individual View modes.</summary>
    public class LocationsViewModel : ViewModelBase
    {
        protected LocationsContentBase content;
        public override ContentBase Content { get { return content; } }

        public ViewModelBase TreeViewModel
        {
            // Reads through to the current TreeContent, so a replaced tree appears once a
            // TreeViewModel change is raised.
            get { return content.TreeContent.ViewModel; }
        }

        public LocationsViewModel(LocationsContentBase content)
        {
            this.content = content;
        }

        public override void Connect(FrameworkElement frameworkElement)
        {
            // Only these two dialog types are connected. Any other element is ignored without an
            // error.
            if ((frameworkElement is LocationsDlg) || (frameworkElement is EditReferencesDlg))
            {
                base.Connect(frameworkElement);
            }
        }

        public override void Disconnect(FrameworkElement frameworkElement)
        {
            // Mirrors Connect, so only these two dialog types are disconnected.
            if ((frameworkElement is LocationsDlg) || (frameworkElement is EditReferencesDlg))
            {
                base.Disconnect(frameworkElement);
            }
        }
    }
}
