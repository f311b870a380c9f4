/*
 * Backs the library properties dialog. The constructor looks up the library's location among the
 * configured locations and fills the display fields for one of three cases: location unknown,
 * library missing at a known location, or library present. The view model exposes those fields
 * read-only, and the OK command closes the dialog with a positive result.
 */
using System.Windows;
using System.Windows.Input;
using Zenlavik.Engine;

namespace Zenlavik.WPF
{
    public class LibraryPropertiesContent : ContentBase
    {
        public string UpdateURL;
        public string ReferenceURL;
        public string LocationName;
        public string LibraryVersion;
        public string LibraryType;
        public string LibraryName;
        public string FullFileName;
        public string Error;

        public LibraryPropertiesContent (LibraryIdentifier libIdent, ContentBase parentContent) : base (parentContent)
        {
            // The location check comes first, so an unknown location is reported even when the
            // reference status is also Missing.
            var loc = UICommon.Configuration.PelvetroLocations.GetLocation(libIdent.LibraryKey.Key);
            if (loc == null)
            {
                SetLocationMissing(libIdent);
            }
            else if (libIdent.Status == ReferenceStatus.Missing)
            {
                SetLibraryMissing(libIdent, loc);
            }
            else
            {
                UpdateURL = libIdent.LibraryKey.LocationUri.AbsoluteUri;
                Setup(libIdent, loc);
            }
            ViewModel = new LibraryPropertiesViewModel(this);
        }
        private void Setup(LibraryIdentifier libIdent, SymLocation loc)
        {
            LocationName = loc.LocationName;
            LibraryVersion = libIdent.LibraryVersion;
            // Editable libraries show "Editable" and all others "Published"; FileInfo splits the
            // stored path into the bare file name and the full path.
            LibraryType = (libIdent.Editable) ? "Editable" : "Published";
            System.IO.FileInfo file = new System.IO.FileInfo(libIdent.FullFileName);
            LibraryName = file.Name;
            FullFileName = file.FullName;
            UpdateURL = libIdent.LibraryKey.LocationUri.AbsoluteUri;
            // A null error becomes the empty string, which the view model shows as "(none)".
            Error = (libIdent.Error != null) ? libIdent.Error : string.Empty;
        }
        private void SetLibraryMissing(LibraryIdentifier libIdent, SymLocation loc)
        {
            LocationName = loc.LocationName;
            LibraryVersion = libIdent.LibraryVersion;
            LibraryType = "Missing";
            LibraryName = libIdent.LibraryKey.FileName;
            UpdateURL = libIdent.LibraryKey.LocationUri.AbsoluteUri;
            FullFileName = libIdent.FullFileName;
            // Example: library Lib.sym at location Main, version 3, gives "The library Lib.sym was
            // not found in Main version 3."
            Error = string.Format("The library {0} was not found in {1} version {2}.", LibraryName, LocationName, LibraryVersion);
        }
        private void SetLocationMissing(LibraryIdentifier libIdent)
        {
            // Only name, type and error are filled here, so UpdateURL and FullFileName stay null
            // on a new instance; the message names the location URI when the key has one.
            LocationName = string.Empty;
            LibraryVersion = string.Empty;
            LibraryType = "Missing";
            LibraryName = libIdent.LibraryKey.FileName;
            Error = (libIdent.LibraryKey.LocationUri != null) ? string.Format("The location {0} was not found.", libIdent.LibraryKey.LocationUri.AbsoluteUri)
                                                            : "The location wasn't found";
        }
        internal override CommandBindingCollection SetupCommands()
        {
            var commandBindings = base.SetupCommands();
            commandBindings.Add(new CommandBinding(CommandList.OkCommand, ExecuteOk));
            return commandBindings;
        }

        private void ExecuteOk(object sender, ExecutedRoutedEventArgs e)
        {
            // Setting DialogResult on a window opened with ShowDialog closes it; if View is not a
            // Window, nothing happens.
            Window view = View as Window;
            if (view != null)
            {
                view.DialogResult = true;
            }
        }
    }


    public class LibraryPropertiesViewModel : ViewModelBase
    {
        protected LibraryPropertiesContent content;
        public string UpdateURL { get { return content.UpdateURL; } }
        public string LocationName { get { return content.LocationName; } }
        public string LibraryVersion { get { return content.LibraryVersion; } }
        public string LibraryType { get { return content.LibraryType; } }
        public string LibraryName { get { return content.LibraryName; } }
        public string FullFileName { get { return content.FullFileName; } }
        /// <summary>
        /// Maps the empty string to "(none)" so that the dialog does not show a blank error field.
        /// </summary>
        public string Error { get { return (content.Error != string.Empty) ? content.Error : "(none)"; } }

        public override ContentBase Content { get { return content; } }

        public LibraryPropertiesViewModel(LibraryPropertiesContent content)
        {
            this.content = content;
        }
    }
}
