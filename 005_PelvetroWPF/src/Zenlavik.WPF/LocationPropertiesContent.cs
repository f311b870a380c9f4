/*
 * Holds a library location's details as display strings for the LocationProperties dialog, and
 * closes that dialog with a positive result on OK. The constructor copies the values once, so the
 * view model reads a snapshot that does not follow later changes to the location. The view model's
 * getters pass those strings through unchanged, except for the error text.
 */
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Zenlavik.Engine;

namespace Zenlavik.WPF
{
    /// <summary>
    /// The properties of a library location (Location properties in the locations tree), shown by the LocationProperties dialog.
    /// </summary>
    public class LocationPropertiesContent : ContentBase
    {
        public string LocationName;
        public string LocationType;
        public string LocationURL;
        public string DevelopmentURL;
        public string Directory;
        public string Versions;
        public string Status;
        public string Error;

        public LocationPropertiesContent(SymLocation location, ContentBase parentContent) : base(parentContent)
        {
            LocationName = location.LocationName;
            LocationType = location.LocationType.ToString();
            // Missing URIs, path and error become empty strings, so these fields hold no nulls.
            LocationURL = location.LocationUri?.AbsoluteUri ?? string.Empty;
            DevelopmentURL = location.DevelopmentUri?.AbsoluteUri ?? string.Empty;
            Directory = location.EditablePath ?? string.Empty;
            // Versions are zero-padded to four digits and joined with commas: versions 3 and 12
            // give "0003, 0012".
            Versions = string.Join(", ", location.Versions.Select(ver => ver.ToString("D4")));
            Status = location.Status.ToString();
            Error = location.Error ?? string.Empty;
            ViewModel = new LocationPropertiesViewModel(this);
        }

        internal override CommandBindingCollection SetupCommands()
        {
            var commandBindings = base.SetupCommands();
            commandBindings.Add(new CommandBinding(CommandList.OkCommand, ExecuteOk));
            return commandBindings;
        }

        private void ExecuteOk(object sender, ExecutedRoutedEventArgs e)
        {
            Window view = View as Window;
            if (view != null)
            {
                // Setting DialogResult on a window opened with ShowDialog closes it and makes
                // ShowDialog return true. If the view is not a Window, OK does nothing.
                view.DialogResult = true;
            }
        }
    }

    public class LocationPropertiesViewModel : ViewModelBase
    {
        protected LocationPropertiesContent content;
        public string LocationName { get { return content.LocationName; } }
        public string LocationType { get { return content.LocationType; } }
        public string LocationURL { get { return content.LocationURL; } }
        public string DevelopmentURL { get { return content.DevelopmentURL; } }
        public string Directory { get { return content.Directory; } }
        public string Versions { get { return content.Versions; } }
        public string Status { get { return content.Status; } }
        /// <summary>
        /// The constructor turns a null error into an empty string, so both cases show "(none)".
        /// </summary>
        public string Error { get { return (content.Error != string.Empty) ? content.Error : "(none)"; } }

        public override ContentBase Content { get { return content; } }

        public LocationPropertiesViewModel(LocationPropertiesContent content)
        {
            this.content = content;
        }
    }
}
