using System.Collections.Generic;
using System.IO;
using Pelvetro.DataController;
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
        public string Version { get; set; }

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

        /// <summary>
        /// Makes an empty library file ("New library.eql", numbered if taken) in a folder of the location and shows it in the tree.
        /// </summary>
        public void MakeNewLibraryFile(string relativeFolder)
        {
            string folder = Path.Combine(Location.EditablePath, relativeFolder);
            string fileName = Path.Combine(folder, "New library.eql");
            for (int number = 2; File.Exists(fileName); number++)
                fileName = Path.Combine(folder, string.Format("New library {0}.eql", number));
            new LibraryContent(fileName).ToXml().Save(fileName);
            Refresh();
        }

        public override void Refresh()
        {
            Location.Refresh();
            Location.Initialize();
            Update();
        }
    }
}
