/*
 * Stores, for each location key, which version is selected, and keeps these pairs in a dictionary
 * that can be edited, deep-copied and saved to or loaded from XML. Each LocationVersion writes its
 * key, and its selected version when non-empty, as child elements of the base element. The list
 * writes one such element per entry. After loading, every entry whose selected version isn't an
 * integer gets a new four-digit number above the largest integer found.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Pelvetro.Engine
{
    public class LocationVersion : XMLRegistered
    {
        private const string locationKeyXmlElement = "LocationKey";
        private const string selectedVersionXmlElement = "SelectedVersion";
        /// <summary>
        /// Set only inside this class; the list uses it as its dictionary key.
        /// </summary>
        public string LocationKey { get; private set; }
        public string SelectedVersion { get; set; } = string.Empty;

        public LocationVersion() : base()
        { }

        public LocationVersion(string locId)
            : base()
        {
            LocationKey = locId;
        }

        public LocationVersion CloneMe()
        {
            return new LocationVersion() { SelectedVersion = SelectedVersion, LocationKey = LocationKey };
        }
        public override void FromXml(XElement xml)
        {
            base.FromXml(xml);
            // An element named LocationId marks an older format, which is rejected with an
            // exception instead of being converted.
            XElement xLocIdOld = xml.Element("LocationId");
            if (xLocIdOld != null)
            {
                throw new Exception("Old location version found");
            }
            else
                LocationKey = xml.Element(locationKeyXmlElement).Value;
            XElement xSelectedVersion = xml.Element(selectedVersionXmlElement);
            if (xSelectedVersion != null)
                SelectedVersion = xSelectedVersion.Value;
        }

        public override XElement ToXml()
        {
            XElement retVal = base.ToXml();
            retVal.Add(new XElement(locationKeyXmlElement, LocationKey));
            // An empty version is omitted, and on reading, a missing element leaves
            // SelectedVersion at its empty default.
            if (SelectedVersion != string.Empty)
                retVal.Add(new XElement(selectedVersionXmlElement, SelectedVersion));
            return retVal;
        }
    }

    public class LocationVersionList : XMLRegistered
    {
        private readonly Dictionary<string, LocationVersion> locationVersions = new Dictionary<string,LocationVersion>();
        public IEnumerable<string> Keys { get { return locationVersions.Keys; } }
 
        public LocationVersionList()
            : base()
        { }

        public void Clear()
        {
            locationVersions.Clear();
        }

        /// <summary>
        /// Updates the entry in place when the key exists, otherwise adds a new one, so a key never
        /// appears twice.
        /// </summary>
        public void Set(string locationKey, string version)
        {
            if (locationVersions.TryGetValue(locationKey, out LocationVersion foundLocVer))
                foundLocVer.SelectedVersion = version;
            else
            {
                LocationVersion newLocVer = new LocationVersion(locationKey) { SelectedVersion = version };
                locationVersions.Add(locationKey, newLocVer);
            }
        }

        public LocationVersion Get(string locationKey)
        {
            // Returns null rather than throwing when the key isn't present.
            if (!locationVersions.TryGetValue(locationKey, out LocationVersion foundVer))
                return null;
            return foundVer;
        }

        public bool Remove(string locationKey)
        {
            return locationVersions.Remove(locationKey);
        }

        public override void FromXml(XElement xml)
        {
            base.FromXml(xml);
            // Entries are added to any already held, without clearing first; a key that is already
            // present makes Dictionary.Add throw.
            foreach (var xVerElement in xml.Elements("LocationVersion"))
            {
                LocationVersion locVer = XMLHelper.BuildObject<LocationVersion>(xVerElement);
                locationVersions.Add(locVer.LocationKey, locVer);
            }
            TempFixLocationVersions();
        }

        //Converts old files without the selected version.
        private void TempFixLocationVersions()
        {
            // Example: versions 0003, 12 and an empty one give largestValue 12, so the empty one
            // becomes 0013, and a second non-numeric entry would get 0014 in dictionary
            // enumeration order. With no numeric versions, the first one assigned is 0001.
            int largestValue = 0;
            //Find the largest existing version. We assume there are all numbers.
            foreach (LocationVersion locVer in locationVersions.Values)
            {
                if (int.TryParse(locVer.SelectedVersion, out int ver))
                {
                    if (ver > largestValue)
                        largestValue = ver;
                }
            }
            //Increment
            largestValue++;
            foreach (LocationVersion locVer in locationVersions.Values)
            {
                if (!int.TryParse(locVer.SelectedVersion, out _))
                {
                    // D4 pads to at least four digits, so 13 becomes 0013 while 12345 keeps all
                    // five.
                    locVer.SelectedVersion = largestValue.ToString("D4");
                    largestValue++;
                }
            }
        }

        public override XElement ToXml()
        {
            XElement retVal = base.ToXml();
            foreach (LocationVersion locVer in locationVersions.Values)
                retVal.Add(locVer.ToXml());
            return retVal;
        }

        public LocationVersionList CloneMe()
        {
            // Copies each entry through LocationVersion.CloneMe, so changing a version in the copy
            // doesn't affect this list.
            LocationVersionList retVal = new LocationVersionList();
            foreach (LocationVersion locVer in locationVersions.Values)
            {
                LocationVersion lv = locVer.CloneMe();
                retVal.locationVersions.Add(lv.LocationKey, lv);
            }
            return retVal;
        }
    }
}
