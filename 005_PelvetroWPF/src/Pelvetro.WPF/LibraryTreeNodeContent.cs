using System.Collections.Generic;
using Pelvetro.Engine;

namespace Pelvetro.WPF
{
    /// <summary>
    /// A folder, library or document of a library location, as a node of a locations tree.
    /// </summary>
    public class LibraryTreeNodeContent : LocationTreeItemContent
    {
        public LibraryTreeNode Node { get; }
        /// <summary>
        /// Kept as text; a node is only shown when this parses as a number in its Versions list.
        /// </summary>
        public string Version { get; }

        /// <summary>
        /// Hides the base property with a typed one; throws InvalidCastException if the parent is
        /// not a LocationTreeItemContent.
        /// </summary>
        public new LocationTreeItemContent ParentContent => (LocationTreeItemContent)base.ParentContent;

        public string RelativeName => Node.RelativeName;

        public override LibraryTreeNodeType NodeType => Node.NodeType;
        public override string DisplayName => Node.NodeName;
        public override string DisplayName2 => string.Empty;
        public override string DisplayName3 => string.Empty;
        public override string ToolTip => Node.RelativeName;

        public override string ImageSource
        {
            get
            {
                switch (Node.NodeType)
                {
                    case LibraryTreeNodeType.Folder:
                        return UICommon.GetImageString(ImageType.Folder);
                    case LibraryTreeNodeType.Library:
                        return UICommon.GetImageString(ImageType.Library);
                    case LibraryTreeNodeType.Document:
                        return UICommon.GetImageString(ImageType.Document);
                    default:
                        return UICommon.GetImageString(ImageType.Location);
                }
            }
        }

        public LibraryTreeNodeContent(LocationTreeItemContent parent, LibraryTreeNode node, string version, LocationTreeType treeType)
            : base(parent)
        {
            Node = node;
            Version = version;
            TreeType = treeType;
            itemView = new LocationTreeItemViewModel(this);
            ViewModel = itemView;
        }

        public SymLocation GetLocation()
        {
            return Node.GetLocation();
        }

        /// <summary>
        /// DisplayName is only announced after Node.Rename returns, so if the move throws, nothing
        /// is announced.
        /// </summary>
        public bool Rename(string newName)
        {
            bool renamed = Node.Rename(newName);
            ViewModel.OnPropertyChanged(nameof(DisplayName));
            return renamed;
        }

        /// <summary>
        /// A library is included when the document references it.
        /// </summary>
        internal override void SetIncluded(HashSet<LibraryKey> referenceKeys)
        {
            if (Node.NodeType == LibraryTreeNodeType.Library)
            {
                SymLocation location = GetLocation();
                // A library is identified by its location's URI plus its relative name. When the
                // location is not configured, the library is never included.
                IsIncluded = location != null && referenceKeys.Contains(new LibraryKey(location.LocationUri, Node.RelativeName));
                ViewModel.OnPropertyChanged("IncludedImageSource");
            }
            // The base call comes last, so the children are set and this node expands when any of
            // them is included.
            base.SetIncluded(referenceKeys);
        }

        protected override bool ProcessEndEditing(string newName)
        {
            // An unchanged name closes the edit box without a command.
            if (newName == Node.NodeName)
                return true;
            // The rename goes through the command so the data provider processes it. Returning
            // true always closes the edit box.
            ProcessCommand(new RenameLocationNodeCommand(this, newName));
            return true;
        }
    }
}
