/*
 * Holds a tree of library, folder and document nodes. Each node is tied to a configured location
 * by its key and keeps a path relative to that location's editable folder. Rename moves the file
 * or directory on disk and then updates the node's name and relative path. ValidateReferences
 * walks the tree depth-first, loading each library or document and adding reference problems to
 * that node's own ErrorList. Errors yields every node's messages in the same order, and
 * ClearErrorLists empties them all, so it belongs before a new validation pass.
 */
using Zenlavik.Core;
using Zenlavik.Engine;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zenlavik.WPF
{
    public class LibraryTreeNode
    {
        public List<LibraryTreeNode> ChildNodes = new List<LibraryTreeNode>();
        public List<int> Versions = new List<int>();
        public LibraryTreeNodeType NodeType { get; private set; }
        public string LocationKey { get; private set; }
        public string NodeName { get; private set; }
        /// <summary>
        /// Filename relative to location base
        /// </summary>
        public string RelativeName { get; private set; }
        /// <summary>
        /// Checks this node first, then recurses into the children and stops at the first match; a
        /// leaf matches only on its own type.
        /// </summary>
        public bool HasNodeType(LibraryTreeNodeType whichType)
        {
            if (NodeType == whichType)
                return true;
            foreach (var item in ChildNodes)
            {
                if (item.HasNodeType(whichType))
                    return true;
            }
            return false;
        }

        readonly public List<string> ErrorList = new List<string>(); 

        public LibraryTreeNode(string nodeName, LibraryTreeNodeType nodeType, string locationKey, string relativeName = "")
        {
            NodeType = nodeType;
            NodeName = nodeName;
            this.LocationKey = locationKey;
            this.RelativeName = relativeName;
        }
        /// <summary>
        /// Only Library and Folder nodes are renamed, and any other type returns false without
        /// touching disk. newName is joined to the current parent directory. If MoveTo throws, the
        /// name and path stay unchanged.
        /// </summary>
        public bool Rename(string newName)
        {
            var location = GetLocation();
            if (NodeType == LibraryTreeNodeType.Library)
            {
                var fi = new System.IO.FileInfo(System.IO.Path.Combine(location.EditablePath, RelativeName));
                var newPath = System.IO.Path.Combine(fi.Directory.FullName, newName);
                fi.MoveTo(newPath);
                NodeName = newName;
                RelativeName = FileUtilities.MakeRelativePath2(newPath, location.EditablePath);
                return true;
            }
            else if (NodeType == LibraryTreeNodeType.Folder)
            {
                var di = new System.IO.DirectoryInfo(System.IO.Path.Combine(location.EditablePath, RelativeName));
                var newPath = System.IO.Path.Combine(di.Parent.FullName, newName);
                di.MoveTo(newPath);
                NodeName = newName;
                RelativeName = FileUtilities.MakeRelativeDirPath(newPath, location.EditablePath);
                return true;
            }
            return false;
        }
        /// <summary>
        /// Callers here use the result directly, so LocationKey must match a configured location.
        /// </summary>
        public SymLocation GetLocation()
        {
            return UICommon.Configuration.SymLocations.Items.FirstOrDefault(loc => loc.Key == LocationKey);
        }

        internal void ValidateReferences()
        {
            switch (NodeType)
            {
                case LibraryTreeNodeType.Library:
                    ValidateLibraryReferences();
                    break;
                case LibraryTreeNodeType.Document:
                    ValidateDocumentReferences();
                    break;
                default:
                    break;
            }
            foreach (var item in ChildNodes)
            {
                item.ValidateReferences();
            }
        }

        private void ValidateDocumentReferences()
        {
            var location = GetLocation();
            string libFilename = System.IO.Path.Combine(location.EditablePath, RelativeName);
            // LoadFile adds its problems to ErrorList, and the link check below runs only while
            // that list is still empty.
            var doc = XMLHelper.LoadFile<DataController.ActiveDocument>(libFilename, ErrorList);
            if (ErrorList.Count == 0)
            {
                foreach (var mc in doc.ActiveLinkList.GetContainerList(MemberType.Library))
                {
                    foreach (var linkError in LocationValidator.ValidateReference(mc, NodeName))
                    {
                        ErrorList.Add(linkError);
                    }
                }
            }
        }

        private void ValidateLibraryReferences()
        {
            var location = GetLocation();
            string libFilename = System.IO.Path.Combine(location.EditablePath, this.RelativeName);
            // A library is loaded only when its Versions include the location's
            // DevelopmentVersion; otherwise it is skipped and no error is recorded.
            if (this.Versions.Contains(location.DevelopmentVersion))
            {
                try
                {
                    var lib = XMLHelper.LoadFile<DataController.LibraryContent>(libFilename, ErrorList);
                    if (lib != null)
                    {
                        foreach (var mc in lib.ContainerList)
                        {
                            foreach (var linkError in LocationValidator.ValidateReference(mc.Member, NodeName))
                            {
                                ErrorList.Add(linkError);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // A load exception becomes one message naming the file, so the walk still goes
                    // on to the rest of the tree.
                    ErrorList.Add(string.Format("Error loading {0}: {1}", libFilename, e.Message));
                }
            }
        }

        /// <summary>
        /// Lazily yields this node's messages, then each child's in turn, in the same order that
        /// ValidateReferences visits the nodes.
        /// </summary>
        internal IEnumerable<string> Errors()
        {
            foreach (var item in ErrorList)
            {
                yield return item;
            }
            foreach (var child in ChildNodes)
            {
                foreach (var item in child.Errors())
                {
                    yield return item;
                }
            }
        }

        internal void ClearErrorLists()
        {
            ErrorList.Clear();
            foreach (var child in ChildNodes)
            {
                child.ClearErrorLists();
            }
        }

    public override string ToString()
        {
            return string.Format("{0} ({1})", NodeName, NodeType);
        }
    }
}
