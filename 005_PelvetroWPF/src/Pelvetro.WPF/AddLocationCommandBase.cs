using System.Windows;
using Pelvetro.Engine;

namespace Pelvetro.WPF
{
    /// <summary>
    /// Adds a library location (local, public or development) that the user set up in a dialog to the configured locations.
    /// </summary>
    public abstract class AddLocationCommandBase : LocationCommandBase
    {
        /// <summary>
        /// Set by Execute in each derived command before InsertLocation is called. It stays null
        /// while no dialog has been confirmed.
        /// </summary>
        public SymLocation NewLocation { get; protected set; }

        protected AddLocationCommandBase(ActionCommandType cmdType, ContentBase parentContent) : base(cmdType, parentContent)
        {
        }

        /// <summary>
        /// Adds the new location unless a location with the same address is already there.
        /// </summary>
        protected bool InsertLocation()
        {
            SymLocationList locations = UICommon.Configuration.PelvetroLocations;
            // Duplicates are matched by Key, so a location with a different name but the same key
            // is still rejected.
            if (locations.GetLocation(NewLocation.Key) != null)
            {
                MessageBox.Show(string.Format("The location {0} is already in the list.", NewLocation.LocationUri), "Add location", MessageBoxButton.OK);
                return false;
            }
            // This is reached only when no location with this key exists yet.
            locations.Add(NewLocation);
            return true;
        }
    }
}
