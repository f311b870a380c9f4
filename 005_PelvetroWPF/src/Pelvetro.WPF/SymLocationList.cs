/*
 * Holds the known library locations keyed by each location's lower-cased URI and resolves library
 * keys to files through them. GetLibraryIdentifier validates the matching location, or builds a
 * public location for an unknown non-sym address. It then chooses a version and asks a Valid
 * location for the file. The list is stored as one SymLocation child element per location.
 */
using Pelvetro.Engine;
using System.Xml.Linq;

namespace Pelvetro.WPF
{
    public class SymLocationList : XMLRegistered
    {
        public IEnumerable<SymLocation> Items { get => libraryLocations.Values; }

        protected Dictionary<string, SymLocation> libraryLocations = new ();
        public SymLocationList()
        {
        }

        public void Add(SymLocation location)
        {
            // Add throws when a location with the same Key exists, whereas FromXml silently keeps
            // the first of two duplicates.
            libraryLocations.Add(location.Key, location);
        }

        public void Remove(SymLocation location)
        {
            libraryLocations.Remove(location.Key);
        }

        public SymLocation? GetLocation(string locationKey)
        {
            if (!libraryLocations.TryGetValue(locationKey, out SymLocation? location))
            {
                return null;
            }
            return location;
        }

        public LibraryIdentifier GetLibraryIdentifier(LibraryKey libraryId, LocationVersionList versions)
        {
            LibraryIdentifier result = null;
            SymLocation location = null;

            if (libraryLocations.TryGetValue(libraryId.Key, out SymLocation sl))
            {
                location = sl;
                location.Validate();
            }
            else if (libraryId.LocationUri != null && libraryId.LocationUri.Scheme != "sym")
            {
                location = SymLocation.CreatePublicLocation("", libraryId.LocationUri.AbsoluteUri);
                if (location.Status == LocationStatus.Valid)
                    libraryLocations.Add(location.Key, location);
            }

            var version = versions.Get(libraryId.Key);
            // Local locations get no default version; other locations record their last version,
            // such as "0004", in the shared version list so later lookups reuse it.
            if (version == null && location != null && location.LocationType != LocationType.Local)
            {
                version = new LocationVersion(libraryId.Key) { SelectedVersion = location.LastVersion };
                versions.Set(libraryId.Key, version.SelectedVersion);
            }


            if (location != null && location.Status == LocationStatus.Valid)
            {
                result = location.GetLibraryIdentifier(libraryId, version);
            }

            // Any lookup that does not reach a Valid location yields a Missing identifier at
            // version 0000.
            if (result == null)
            {
                result = new LibraryIdentifier()
                {
                    Status = ReferenceStatus.Missing,
                    LibraryKey = libraryId,
                    LibraryVersion = "0000"
                };
            }
            return result;
        }

        public override void FromXml(XElement xml)
        {
            base.FromXml(xml);
            var pathKeys = xml.Elements("SymLocation");
            foreach (var pathKey in pathKeys)
            {
                var location = XMLHelper.BuildObject<SymLocation>(pathKey);
                libraryLocations.TryAdd(location.Key, location);
            }
        }

        public override XElement ToXml()
        {
            var result = base.ToXml();
            foreach (var sl in libraryLocations.Values)
            {
                result.Add(sl.ToXml());
            }
            return result;
        }
    }
}
