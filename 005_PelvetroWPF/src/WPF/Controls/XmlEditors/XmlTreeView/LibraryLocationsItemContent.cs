using System.Collections.Generic;
using System.Linq;
using Pelvetro.Engine;

namespace Pelvetro.WPF
{
    /// <summary>
    /// A library location in a locations tree, at the version shown, with its folders, libraries and documents below it.
    /// </summary>
    public class LibraryLocationsItemContent : LocationTreeItemContent
    {
        public SymLocation Location { get; }
        public string Version { get; private set; }

        public override string ImageSource => UICommon.GetImageString(ImageType.Location);
        public override string DisplayName => string.IsNullOrEmpty(Location.LocationName) ? Location.LocationUri.ToString() : Location.LocationName;
        public override string DisplayName2 => Location.LocationType.ToString();
        public override string DisplayName3 => Version;
        public override string ToolTip => Location.ToolTip;
        public override LibraryTreeNodeType NodeType => LibraryTreeNodeType.Location;

        public LibraryLocationsItemContent(ContentBase parent, SymLocation location, LocationTreeType treeType, string version)
            : base(parent)
        {
            Location = location;
            TreeType = treeType;
            Version = version;
            itemView = new LibraryLocationsItemViewModel(this);
            ViewModel = itemView;
            Update();
        }

        /// <summary>
        /// Shows the location at another version.
        /// </summary>
        public void Update(string version)
        {
            Version = version;
            Update();
        }

        /// <summary>
        /// Builds the nodes below the location again from its library tree.
        /// </summary>
        public void Update()
        {
            if (Location.RootNode != null)
                BuildTree(Location.RootNode.ChildNodes, Version);
            else
                items.Clear();
            ViewModel.OnPropertyChanged(nameof(DisplayName));
            ViewModel.OnPropertyChanged(nameof(DisplayName3));
        }

        public override void Refresh()
        {
            Location.Refresh();
            Location.Initialize();
            Update();
        }
    }
}
