/*
 * Keeps a key-indexed set of locations, stores them as SymLocation XML child elements and resolves
 * library keys to identifiers. GetLibraryIdentifier uses a registered location when the key is
 * known. Otherwise it builds a public location from a URI whose scheme is not "sym" and keeps it
 * only if it validates. For a non-local location with no version entry, it writes the location's
 * last version back into the caller's version list. When nothing resolves, it returns an error
 * identifier.
 */
using Zenlavik.Engine;
using Zenlavik.WPF.Virtual;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Zenlavik.WPF
{
    public class SymLocationList : XMLRegistered
    {
        protected Dictionary<string, SymLocation> libraryLocations = new Dictionary<string, SymLocation>();
        public IEnumerable<SymLocation> Items { get { return libraryLocations.Values; } }

        public SymLocationList()  {  }

        public void Add(SymLocation location)
        {
            // Dictionary.Add throws on a duplicate key, while FromXml skips duplicates instead.
            libraryLocations.Add(location.Key, location);
        }
        public void Remove(SymLocation location)
        {
            libraryLocations.Remove(location.Key);
        }

        public SymLocation GetLocation(string locationKey)
        {
            if (libraryLocations.ContainsKey(locationKey))
                return libraryLocations[locationKey];
            return null;
        }
        public LibraryIdentifier GetLibraryIdentifier(LibraryKey libraryId, Zenlavik.Engine.LocationVersionList versions)
        {
            LibraryIdentifier result = null;
            SymLocation location = null;
            if (libraryLocations.ContainsKey(libraryId.Key))
            {
                location = libraryLocations[libraryId.Key];
                location.Validate();
            }
            else if (libraryId.LocationUri != null && libraryId.LocationUri.Scheme != "sym")
            {
                // A location built from an unregistered URI is cached only when it is valid, so an
                // invalid one is rebuilt on every lookup.
                location = SymLocation.CreatePublicLocation("", libraryId.LocationUri.AbsoluteUri);
                if (location.Status == LocationStatus.Valid)
                    this.libraryLocations.Add(location.Key, location);
            }
            var version = versions.Get(libraryId.Key);
            if (version == null && location != null && location.LocationType != LocationType.Local)
            {
                version = new LocationVersion(libraryId.Key) { SelectedVersion = location.LastVersion };
                versions.Set(libraryId.Key, version.SelectedVersion);
            }
            if (location != null && location.Status == LocationStatus.Valid)
                result = location.GetLibraryIdentifier(libraryId, version);
            // Every path that yields no identifier ends here: an unknown key, an invalid location,
            // or null from the location all give Error status with version "0000".
            if (result == null)
                result = new LibraryIdentifier() { Status = Zenlavik.Engine.ReferenceStatus.Error, LibraryKey = libraryId, LibraryVersion = "0000" };
            return result;
        }

        public override void FromXml(XElement xml)
        {
            base.FromXml(xml);
            foreach (var libLoc in xml.Elements("SymLocation"))
            {
                var loc = XMLHelper.BuildObject<SymLocation>(libLoc);
                if (!libraryLocations.ContainsKey(loc.Key))
                    libraryLocations.Add(loc.Key, loc);
            }
        }

        public override XElement ToXml()
        {
            XElement result = base.ToXml();
            foreach (var loc in libraryLocations.Values)
            {
                result.Add(loc.ToXml());
            }
            return result;
        }

    }
}
