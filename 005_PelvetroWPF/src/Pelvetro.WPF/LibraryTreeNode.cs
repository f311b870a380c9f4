/*
 * Models a node in a tree of locations, folders, libraries and documents. Each node is identified
 * by a location key and a path relative to that location's editable folder. Search, reference
 * validation, error listing and error clearing all recurse through ChildNodes, and validation
 * collects messages into each node's own ErrorList. Rename moves the file or folder on disk and
 * then updates the node's names. GetLocation looks the key up in the global configuration on every
 * call.
 */
using Pelvetro.DataController;
using Pelvetro.Engine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Pelvetro.WPF
{
    public class LibraryTreeNode
    {
        public LibraryTreeNodeType NodeType { get; private set; }
        public string LocationKey { get; private set; }
        public string NodeName { get; private set; }
        public string RelativeName { get; private set; }
        /// <summary>
        /// A depth-first search that returns true as soon as this node or any descendant has the
        /// given type.
        /// </summary>
        public bool HasNodeType(LibraryTreeNodeType whichType)
        {
            if (NodeType == whichType)
            {
                return true;
            }

            foreach(LibraryTreeNode nxtNode in ChildNodes)
            {
                if (nxtNode.HasNodeType(whichType))
                {
                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// This class reads the children but never adds any.
        /// </summary>
        public List<LibraryTreeNode> ChildNodes = new List<LibraryTreeNode>();
        /// <summary>
        /// Library references are validated only when this list contains the location's development
        /// version.
        /// </summary>
        public List<int> Versions = new List<int>();
        /// <summary>
        /// Holds messages for this node alone; Errors() adds those of its descendants.
        /// </summary>
        public readonly List<string> ErrorList = new List<string>();

        public LibraryTreeNode(string nodeName, LibraryTreeNodeType nodeType, string locationKey, string relativeName = "")
        {
            this.NodeType = nodeType;
            this.NodeName = nodeName;
            this.LocationKey = locationKey;
            this.RelativeName = relativeName;
        }

        /// <summary>
        /// Renames on disk in place: a library file stays in its directory and a folder stays under
        /// its parent. Other node types return false and nothing changes. MoveTo throws IOException
        /// when the target already exists; NodeName and RelativeName are set only after the move,
        /// so they stay unchanged in that case.
        /// </summary>
        public bool Rename(string newName)
        {
            SymLocation location = this.GetLocation();

            if (this.NodeType == LibraryTreeNodeType.Library)
            {
                FileInfo info = new FileInfo(System.IO.Path.Combine(location.EditablePath, this.RelativeName));
                string newFileName = System.IO.Path.Combine(info.Directory.FullName, newName);
                info.MoveTo(newFileName);
                this.NodeName = newName;
                this.RelativeName = FileUtilities.MakeRelativePath2(newFileName, location.EditablePath);
                return true;
            }
            else if (this.NodeType == LibraryTreeNodeType.Folder)
            {
                DirectoryInfo info = new DirectoryInfo(System.IO.Path.Combine(location.EditablePath, this.RelativeName));
                string newDirName = System.IO.Path.Combine(info.Parent.FullName, newName);
                info.MoveTo(newDirName);
                this.NodeName = newName;
                this.RelativeName = FileUtilities.MakeRelativeDirPath(newDirName, location.EditablePath);
                return true;
            }

            return false;
        }
        /// <summary>
        /// Searches UICommon.Configuration on each call and returns null when no location has this
        /// key.
        /// </summary>
        public SymLocation GetLocation()
        {
            return UICommon.Configuration.PelvetroLocations.Items.FirstOrDefault(loc => loc.Key == this.LocationKey);
        }

        /// <summary>
        /// Validates this node according to its type, then each descendant; folders and other types
        /// only pass the call down. Messages accumulate across runs, so ClearErrorLists must run
        /// before validating again.
        /// </summary>
        internal void ValidateReferences()
        {
            switch (this.NodeType)
            {
                case LibraryTreeNodeType.Library:
                    ValidateLibraryReferences();
                    break;
                case LibraryTreeNodeType.Document:
                    ValidateDocumentReferences();
                    break;
            }

            foreach (LibraryTreeNode nxtNode in this.ChildNodes)
            {
                nxtNode.ValidateReferences();
            }
        }

        /// <summary>
        /// Loads the document, and checks its references only if ErrorList is still empty
        /// afterwards. Errors from loading, or left over from an earlier run, therefore prevent
        /// these checks.
        /// </summary>
        private void ValidateDocumentReferences()
        {
            SymLocation location = GetLocation();
            string fileName = System.IO.Path.Combine(location.EditablePath, this.RelativeName);
            var loadedObject = XMLHelper.LoadFile<ActiveDocument>(fileName, ErrorList);

            if (this.ErrorList.Count == 0)
            {
                var linkList = loadedObject.ActiveLinkList.GetContainerList(MemberType.Reference);
                foreach(Member nxtContainer in linkList)
                {
                    var errorList = LocationValidator.ValidateReference(nxtContainer, this.NodeName);
                    foreach(string nxtError in errorList)
                    {
                        this.ErrorList.Add(nxtError);
                    }
                }
            }
        }

        private void ValidateLibraryReferences()
        {
            SymLocation location = GetLocation();
            string fileName = System.IO.Path.Combine(location.EditablePath, this.RelativeName);
            // A library whose Versions lack the development version is skipped and gets no
            // messages.
            if (this.Versions.Contains(location.DevelopmentVersion))
            {
                try
                {
                    var loadedObject = XMLHelper.LoadFile<LibraryContent>(fileName, ErrorList);
                    if (loadedObject != null)
                    {
                        foreach (MemberContainer nxtContainer in loadedObject.ContainerList)
                        {
                            var errorList = LocationValidator.ValidateReference(nxtContainer.Member, this.NodeName);
                            foreach (string nxtError in errorList)
                            {
                                this.ErrorList.Add(nxtError);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A load exception becomes a single message naming the file, instead of
                    // stopping validation of the other nodes.
                    this.ErrorList.Add(String.Format("Error loading {0}: {1}", fileName, ex.Message));
                }
            }
        }

        /// <summary>
        /// Yields this node's messages first, then each child's, depth-first, as the caller
        /// enumerates.
        /// </summary>
        internal IEnumerable<string> Errors()
        {
            foreach(string nxtError in this.ErrorList)
            {
                yield return nxtError;
            }

            foreach(LibraryTreeNode nxtChild in this.ChildNodes)
            {
                foreach(string nxtChildError in nxtChild.Errors())
                {
                    yield return nxtChildError;
                }
            }
        }

        internal void ClearErrorLists()
        {
            this.ErrorList.Clear();
            foreach(LibraryTreeNode nxtNode in this.ChildNodes)
            {
                nxtNode.ClearErrorLists();
            }
        }

        /// <summary>
        /// Shows the name followed by the type, for example Math.eql (Library).
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0} ({1})", this.NodeName, this.NodeType);
        }
    }
}
