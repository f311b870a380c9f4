/*
 * Root of the locations tree. It builds one LibraryLocationsItemContent per location that is valid
 * and fits the tree type, ordered by name, and keeps the selected node in ActiveItem, which
 * LocationsTreeViewModel sets and command handlers read as ActiveContent. The version each
 * location shows depends on the tree type: the document's setting in the edit-reference trees, the
 * newest online version in the location list, otherwise the last version. SetIncluded and
 * IncludedLibraries fan out to each location's subtree, and commands go straight to the data
 * provider.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Pelvetro.DataController;
using Pelvetro.Engine;

namespace Pelvetro.WPF
{
    public class LocationsTreeContent : ContentBase
    {
        /// <summary>
        /// Enumerated again on every Setup call.
        /// </summary>
        private readonly IEnumerable<SymLocation> locations;
        private readonly ViewModelList<LibraryLocationsItemViewModel, LocationTreeItemContent> items;
        private readonly IDataProvider dataProvider;
        private readonly LocationTreeType treeType;
        /// <summary>
        /// Null when nothing is selected; command handlers then find no matching node and do
        /// nothing.
        /// </summary>
        public LocationTreeItemContent ActiveItem;

        public override IDataProvider DataProvider => dataProvider;

        public ObservableCollection<LibraryLocationsItemViewModel> Items => items.Items;

        public override ContentBase ActiveContent => ActiveItem;

        public LocationsTreeContent(ContentBase parentContent,
            IEnumerable<SymLocation> locations,
            LocationTreeType treeType,
            IDataProvider dataProvider) : base(parentContent)
        {
            this.locations = locations;
            this.dataProvider = dataProvider;
            this.treeType = treeType;
            items = new ViewModelList<LibraryLocationsItemViewModel, LocationTreeItemContent>();
            // Items are built before the view model exists, so it binds to a filled collection.
            Setup();

            ViewModel = new LocationsTreeViewModel(this);
        }

        internal void SetIncluded(HashSet<LibraryKey> referenceKeys)
        {
            foreach (LocationTreeItemContent itemContent in items)
            {
                itemContent.SetIncluded(referenceKeys);
            }
        }

        /// <summary>
        /// Searches only the top-level location items and matches by Key; returns the first match's
        /// view model, or null if none matches.
        /// </summary>
        internal LibraryLocationsItemViewModel FindLocation(SymLocation location)
        {
            foreach (LocationTreeItemContent itemContent in items)
            {
                LibraryLocationsItemContent content = itemContent as LibraryLocationsItemContent;
                if (content != null && content.Location.Key == location.Key)
                    return (LibraryLocationsItemViewModel)content.ViewModel;
            }

            return null;
        }

        internal override IInputElement MouseElement()
        {
            return View;
        }

        public override void ProcessCommand(IActionCommand command)
        {
            // Unlike LocationsContentBase, no UpdateCommand step runs before the provider.
            dataProvider.ProcessCommand(command);
        }

        public void Setup()
        {
            // With no UI configuration nothing is rebuilt and the existing items stay as they are.
            if (UICommon.Configuration != null)
            {
                items.Clear();
                foreach (SymLocation location in locations.OrderBy(loc => loc.LocationName))
                {
                    // Only locations never validated are validated here; only valid ones go on,
                    // and each is initialized even when this tree type then leaves it out.
                    if (location.Status == LocationStatus.Uninitialized)
                        location.Validate();
                    if (location.Status == LocationStatus.Valid)
                    {
                        location.Initialize();
                        if (IsIncluded(location))
                        {
                            string version = LocationVersion(location);
                            LocationTreeItemContent locationsItemContent = new LibraryLocationsItemContent(this,
                                location, treeType, version);
                            items.Add(locationsItemContent);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Edit-reference trees use the document's selected version for the location, falling back
        /// to LastVersion when there is none. The location list uses the highest online version,
        /// padded to four digits: 7 gives "0007", and no online versions gives "0000" through
        /// FirstOrDefault. Development locations and every other tree type use LastVersion.
        /// </summary>
        private string LocationVersion(SymLocation location)
        {
            switch (treeType)
            {
                case LocationTreeType.EditReferences:
                case LocationTreeType.EditReferencesLibrary:
                    // Reads the open document's settings, so the edit-reference trees need
                    // DataProvider.Doc to be set.
                    LocationVersion version = DataProvider.Doc.Settings.Versions.Get(location.Key);
                    if (version != null)
                        return version.SelectedVersion;
                    break;

                case LocationTreeType.LocationList:
                    if (location.LocationType == LocationType.Development)
                        break; // its files carry its development version (below)
                    int ver = location.OnlineVersions.OrderByDescending(ver => ver).FirstOrDefault();
                    return ver.ToString("D4");
            }

            return location.LastVersion;
        }

        /// <summary>
        /// Only library tree nodes are yielded; an included location item itself is skipped.
        /// </summary>
        internal IEnumerable<LibraryTreeNodeContent> IncludedLibraries()
        {
            foreach (LocationTreeItemContent locationsItemContent in items)
            {
                foreach (LocationTreeItemContent itemContent in locationsItemContent.IncludedItems())
                {
                    if (itemContent is LibraryTreeNodeContent nodeContent)
                        yield return nodeContent;
                }
            }
        }

        /// <summary>
        /// The edit-reference trees need libraries; the location list takes every location; the
        /// online-document tree needs documents, the exact "http" scheme (so "https" is excluded)
        /// and at least one online version. Any other tree type takes none.
        /// </summary>
        private bool IsIncluded(SymLocation location)
        {
            switch (treeType)
            {
                case LocationTreeType.EditReferences:
                case LocationTreeType.EditReferencesLibrary:
                    return location.HasLibraries;

                case LocationTreeType.LocationList:
                    return true;

                case LocationTreeType.OpenOnlineDoc:
                    if (location.HasDocuments && location.LocationUri.Scheme == "http" &&
                        location.OnlineVersions.Any())
                        return true;
                    break;
            }

            return false;
        }
    }
}
