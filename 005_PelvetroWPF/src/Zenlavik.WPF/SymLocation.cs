/*
 * Models one library location of three kinds: Local (a working folder only), Development (a
 * working folder plus published versions) and Public (published versions on a server only).
 * Locations are saved and restored through FromXml and ToXml. Callers create a location with a
 * factory method or FromXml, then call Validate to load or fetch the SymList and prepare folders,
 * then Initialize to build the tree of library and document nodes; Refresh runs that sequence
 * again. The SymList, the nodes dictionary, folderID and DevelopmentVersion are shared state
 * between these steps. GetLibraryIdentifier turns a library key and a version into a file path.
 * That path is either the editable working file or a read-only copy extracted from a version zip
 * into a cache folder named after folderID.
 */
using Zenlavik.Core;
using Zenlavik.Engine;
using Zenlavik.WPF.Virtual;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;

namespace Zenlavik.WPF
{
    // Version 0 is the default editable version and does not have a SymList.xml entry
    // unless it was copied from the server version.
    public class SymLocation : XMLRegistered
    {
        /// <summary>
        /// Version number of the local working copy; formatted with "D4" it reads "0000".
        /// </summary>
        private const int initialVersion = 0;
        /// <summary>
        /// Null until ValidateURL, Validate or UpdateSymList loads it, and reset by Refresh; most
        /// members treat null as "no published versions".
        /// </summary>
        private SymList symList;
        /// <summary>
        /// Keyed by FixString of the relative file name, so "Libs/A.eql" and "libs\a.eql" share one
        /// node; it is rebuilt on each Initialize and must be filled before MakeTree reads it.
        /// </summary>
        private Dictionary<string, LibraryTreeNode> nodes;
        /// <summary>
        /// Null until Clear or Initialize runs, which is why HasDocuments and HasLibraries check it
        /// first.
        /// </summary>
        public LibraryTreeNode RootNode { get; private set; }
        public string LocationName { get; set; } = "";
        public bool HasDocuments { get { return RootNode != null && RootNode.HasNodeType(LibraryTreeNodeType.Document); } }
        public bool HasLibraries { get { return RootNode != null && RootNode.HasNodeType(LibraryTreeNodeType.Library); } }

        public SymLocation() { }
        private SymLocation(string locationName, LocationType locType)
        {
            folderID = Guid.NewGuid().ToString();
            LocationName = locationName;
            LocationType = locType;
        }
        public static SymLocation CreateLocalLocation(string locationName, string directory)
        {
            var loc = new SymLocation(locationName, LocationType.Local);
            loc.LocationUri = MakeUriFromGuid(loc.folderID);
            if (Uri.TryCreate(directory, UriKind.Absolute, out Uri uri) && uri.Scheme == "file")
                loc.RedirectUri = uri;
            else
                loc.Status = LocationStatus.Error;
            return loc;
        }
        /// <summary>
        /// The server URL is checked first, which may fetch a SymList and rename the location; an
        /// invalid working folder then overrides that status with Error. Any absolute URI is
        /// accepted here, not only a file URI.
        /// </summary>
        public static SymLocation CreateDevelopmentLocation(string locationName, string locationURL, string directory)
        {
            var loc = new SymLocation(locationName, LocationType.Development);
            loc.ValidateURL(locationURL);
            if (Uri.TryCreate(directory, UriKind.Absolute, out Uri uri))
                loc.DevelopmentUri = uri;
            else
                loc.Status = LocationStatus.Error;
            return loc;
        }
        /// <summary>
        /// A Public location has only a server URL and is never editable.
        /// </summary>
        public static SymLocation CreatePublicLocation(string locationName, string locationURL)
        {
            var loc = new SymLocation(locationName, LocationType.Public);
            loc.ValidateURL(locationURL);
            return loc;
        }
        /// <summary>
        /// When the URL parses, it becomes LocationUri and a SymList is read from it. A readable
        /// list supplies the location name and leaves Status Uninitialized; an unreadable list
        /// gives NewLocation. Validate acts on both statuses but skips Error.
        /// </summary>
        private void ValidateURL(string locationURL)
        {
            if (HTTPComm.GetUri(locationURL) is Uri uri)
            {
                LocationUri = uri;
                symList = new SymList(LocationUri);
                if (symList.Error == null)
                {
                    LocationName = symList.LocationName;
                    Status = LocationStatus.Uninitialized;
                }
                else
                    Status = LocationStatus.NewLocation;
            }
            else
                Status = LocationStatus.Error;
        }

        /// <summary>
        /// The GUID becomes the URI host, which ExtractFolderID later reads back.
        /// </summary>
        private static Uri MakeUriFromGuid(string guidStr)
        {
            return new Uri(string.Format("sym://{0}/", guidStr), UriKind.Absolute);
        }
        /// <summary>
        /// Null for Public locations; otherwise &lt;EditablePath&gt;\Published\SymList.xml, the
        /// local copy of the version list.
        /// </summary>
        private string LocalSymListFile { get { return !Editable ? null : System.IO.Path.Combine(EditablePath, @"Published\SymList.xml"); } }

        public LocationType LocationType { get; private set; }

        /// <summary>
        /// Key lowercases this URI, so it must be set before Key is read; tree nodes store Key as
        /// their location key.
        /// </summary>
        public Uri LocationUri { get; private set; } // serverBaseUrl of location (used to find SymList.xml)
        public Uri DevelopmentUri { get; private set; } 
        public Uri RedirectUri { get; set; }
        public string Key { get { return this.LocationUri.AbsoluteUri.ToLower(); } }

        public bool Editable { get { return LocationType == LocationType.Local || LocationType == LocationType.Development; } }
        /// <summary>
        /// Reads LocalPath from RedirectUri for Local and DevelopmentUri for Development, so the
        /// matching Uri must already be set.
        /// </summary>
        public string EditablePath
        {
            get
            {
                if (LocationType == LocationType.Local)
                    return RedirectUri.LocalPath;
                if (LocationType == LocationType.Development)
                    return DevelopmentUri.LocalPath;
                return null;
            }
        }
        /// <summary>
        /// Number of the next version to publish: the last published number plus 1, or 1 when
        /// nothing has been published. Validate and Initialize set it, and UpdateSymList advances
        /// it.
        /// </summary>
        public int DevelopmentVersion { get; private set; }

        public string Error { get; private set; }
        public LocationStatus Status { get; private set; }

        /// <summary>
        /// For Development this is the in-progress version, not the last published one: with 7
        /// published, DevelopmentVersion is 8 and the result is "0008". Other kinds use the list's
        /// last version, or "0000" without a list.
        /// </summary>
        public string LastVersion { get
            {
                if (LocationType == LocationType.Development)
                    return DevelopmentVersion.ToString("D4");
                else if (symList != null)
                    return symList.LastVersion.ToString("D4");
                return initialVersion.ToString("D4");
            } }

        /// <summary>
        /// The working version comes first, then published versions newest first. For example,
        /// Development with 1, 2 and 3 published yields 4, 3, 2, 1. Public yields only published
        /// versions.
        /// </summary>
        public IEnumerable<int> Versions
        {
            get
            {
                if (LocationType == LocationType.Development) yield return DevelopmentVersion;
                else if (LocationType == LocationType.Local) yield return initialVersion;
                if (symList != null)
                {
                    foreach (var ver in symList.Versions.OrderByDescending(ver => ver))
                        yield return ver;
                }
            }
        }
        /// <summary>
        /// Only versions recorded in the SymList, newest first; it is empty when no list is loaded.
        /// </summary>
        public IEnumerable<int> OnlineVersions
        {
            get
            {
                if (symList != null)
                {
                    foreach (var ver in symList.Versions.OrderByDescending(ver => ver))
                        yield return ver;
                }
            }
        }

        /// <summary>
        /// LocationName and LocationType are written as attributes; the other names are child
        /// elements.
        /// </summary>
        const string locationNameXmlElement = "LocationName";
        const string locationTypeXmlElement = "LocationType";
        const string locationURIXmlElement = "LocationURI";
        const string redirectURIXmlElement = "RedirectURI";
        const string developmentURIXmlElement = "DevelopmentURI";
        const string folderIdXmlElement = "FolderID";
        /// <summary>
        /// Empty after the parameterless constructor until FromXml sets it, and null for a Local
        /// location whose URI carries no GUID; Validate replaces null or empty with a new GUID for
        /// editable locations.
        /// </summary>
        private string folderID = "";
        /// <summary>
        /// Local shows the working folder path and Public the server URL path; Development gives an
        /// empty string and any other type null.
        /// </summary>
        public string ToolTip
        {
            get
            {
                switch (this.LocationType)
                {
                    case LocationType.Development:
                        return $"";
                    case LocationType.Local:
                        return RedirectUri.AbsolutePath;
                    case LocationType.Public:
                        return LocationUri.AbsolutePath;
                    default:
                        return null;
                }
            }
        }

        /// <summary>
        /// Local always allows editing and Public never does. Development allows it only for the
        /// in-progress version, for example "0008" when seven versions are published.
        /// </summary>
        public bool EditableNew(string version)
        {
            switch (this.LocationType)
            {
                case LocationType.Local:
                    return true;
                case LocationType.Public:
                    return false;
                case LocationType.Development:
                    return version == LastVersion;
                default:
                    return false;
            }
        }

        public override void FromXml(XElement xml)
        {
            base.FromXml(xml);
            LocationName= xml.Attribute(locationNameXmlElement).Value;
            LocationUri = new Uri(xml.Element(locationURIXmlElement).Value);
            var redirectUriXml = xml.Element(redirectURIXmlElement);
            if (redirectUriXml != null)
                RedirectUri = new Uri(redirectUriXml.Value);
            var locTypeAttr = xml.Attribute(locationTypeXmlElement);
            if (locTypeAttr != null && Enum.TryParse(locTypeAttr.Value, out LocationType locType))
            {
                LocationType = locType;
                switch (LocationType)
                {
                    case LocationType.Local:
                        folderID = ExtractFolderID();
                        break;
                    case LocationType.Public:
                        folderID = xml.Element(folderIdXmlElement).Value;
                        break;
                    case LocationType.Development:
                        folderID = xml.Element(folderIdXmlElement).Value;
                        var devUriXml = xml.Element(developmentURIXmlElement);
                        if (devUriXml != null && Uri.TryCreate(devUriXml.Value, UriKind.Absolute, out Uri uri))
                            DevelopmentUri = uri;
                        break;
                }
            }
        }

        private string ExtractFolderID()
        {
            if (LocationUri != null && (LocationUri.Scheme == "sym" && Guid.TryParse(LocationUri.Host, out Guid uriGuid)))
                return uriGuid.ToString();
            return null;
        }

        public override XElement ToXml()
        {
            XElement result = base.ToXml();
            result.Add(new XAttribute(locationNameXmlElement, LocationName));
            result.Add(new XAttribute(locationTypeXmlElement, LocationType));
            result.Add(new XElement(locationURIXmlElement, LocationUri));
            if (RedirectUri != null)
                result.Add(new XElement(redirectURIXmlElement, RedirectUri));
            if (DevelopmentUri != null)
                result.Add(new XElement(developmentURIXmlElement, DevelopmentUri));
            if (LocationUri.Scheme != "sym")
                result.Add(new XElement(folderIdXmlElement, folderID));
            return result;
        }
        public override string ToString()
        {
            return $"SymLocation - {LocationName}: {LocationType}";
        }

        /// <summary>
        /// Status is reset to Uninitialized so that Validate actually runs, and symList is dropped
        /// so it gets reloaded. Initialize runs even when Validate returns false.
        /// </summary>
        internal void Refresh()
        {
            this.Status = LocationStatus.Uninitialized;
            this.symList = null;
            this.Clear();
            this.Validate();
            this.Initialize();
        }

        /// <summary>
        /// Does work only in the Uninitialized or NewLocation status; for any other status it
        /// returns true without doing anything. On success, Status becomes Valid.
        /// </summary>
        internal bool Validate()
        {
            if (Status == LocationStatus.Uninitialized || Status == LocationStatus.NewLocation)
            {
                if (Editable)
                {
                    if (!Directory.Exists(EditablePath)) // create the editable location directory if it doesn't exist
                    {
                        try
                        {
                            Directory.CreateDirectory(EditablePath);
                        }
                        catch (Exception e)
                        {
                            Error = string.Format("The directory {0} does not exist and could not be created. \rError:\r    {1}", EditablePath, e.Message);
                        }
                        // Error is set only by the catch above, so a failed directory creation
                        // stops validation here.
                        if (Error != null)
                        {
                            Status = LocationStatus.Error;
                            return false;
                        }
                    }
                    // A SymList.xml in the local Published folder takes priority, and a malformed
                    // one is fatal.
                    var symListFile = new System.IO.FileInfo(LocalSymListFile);
                    if (symListFile.Exists)
                    {
                        symList = new SymList(symListFile);
                        if (symList.Error != null)
                        {
                            Error = string.Format("Error in SymList.xml file in {0}. \rError:\r    {1}", symListFile.FullName, symList.Error);
                            Status = LocationStatus.Error;
                            return false;
                        }
                    }
                    else
                    {
                        if (LocationUri != null && LocationUri.AbsolutePath.Length > 0 && LocationUri.Scheme != "sym")
                        {
                            symList = new SymList(this.LocationUri);
                            if (symList.SymListXML == null) // no SymList.xml in server's Published directory
                                symList = null;
                            if (symList != null && !symListFile.Exists) // create the local Published directory and save the SymList.xml file found on the server
                            {
                                symList.Save(symListFile.FullName);
                                symListFile.Refresh();
                            }
                        }
                    }
                    // Editable locations always end validation with a usable cache folder name.
                    if (folderID == null || folderID == string.Empty)
                        folderID = Guid.NewGuid().ToString();
                }
                else
                {
                    // A Public location needs a readable server list; any list error fails
                    // validation.
                    symList = new SymList(LocationUri);
                    if (symList.Error != null)
                    {
                        Error = string.Format("Error in SymList.xml file at {0}. \rError:\r    {1}", LocationUri, symList.Error);
                        Status = LocationStatus.Error;
                        return false;
                    }
                }
                // For example, a last published version of 7 makes 8 the working version; with no
                // list, it is 1.
                if (LocationType == LocationType.Development)
                    DevelopmentVersion = symList != null ? symList.LastVersion + 1 : 1;
                Status = LocationStatus.Valid;
            }
            return true;
        }

        /// <summary>
        /// Replaces the root with an empty folder node named after the location; the nodes
        /// dictionary is not touched.
        /// </summary>
        public void Clear()
        {
            RootNode = new LibraryTreeNode(LocationName, LibraryTreeNodeType.Folder, Key, "");
        }
        /// <summary>
        /// Builds the tree for an editable location from published entries first, then merges files
        /// found on disk by key, so a file that is both published and present on disk gets one
        /// node. Without a list, a non-editable location keeps only the empty root. A Local
        /// location never creates its cache folder here.
        /// </summary>
        public void Initialize()
        {
            var programDataPath = GetProgramDataLibraryPath();
            var programDataDirInfo = new DirectoryInfo(programDataPath);
            if (!programDataDirInfo.Exists && LocationType != LocationType.Local)
                Directory.CreateDirectory(programDataPath);

            Clear();
            if (Editable)
            {
                nodes = new Dictionary<string, LibraryTreeNode>();
                if (symList != null && symList.Error == null && symList.SymListXML != null)
                {
                    ParseLocationXML(symList.SymListXML);
                }
                var dirInfo = new DirectoryInfo(EditablePath);
                if (dirInfo.Exists)
                {
                    var errorList = new List<string>();
                    ProcessDirectory(dirInfo, errorList);
                    // Folders that cannot be read are collected and shown together, one per line,
                    // instead of stopping the scan.
                    if (errorList.Count > 0)
                    {
                        var errMsg = "Errors:";
                        foreach (var item in errorList)
                        {
                            errMsg += "\r    " + item;
                        }
                        System.Windows.MessageBox.Show(errMsg, "Error processing location directory");
                    }
                }
                MakeTree(RootNode);
            }
            else if (symList != null && symList.Error == null)
            {
                nodes = new Dictionary<string, LibraryTreeNode>();
                ParseLocationXML(symList.SymListXML);
                MakeTree(RootNode);
            }
            // Recomputed here so that it matches the symList this call used.
            if (LocationType == LocationType.Development)
                DevelopmentVersion = symList != null ? symList.LastVersion + 1 : 1;
        }

        /// <summary>
        /// Each collected node is attached under the folder chain taken from its relative name.
        /// </summary>
        private void MakeTree(LibraryTreeNode root)
        {
            foreach (var relativeFileName in nodes.Keys)
            {
                var node = nodes[relativeFileName];
                var parentFileNode = ValidateFolders(root, node.RelativeName);
                parentFileNode.ChildNodes.Add(node);
            }
        }

        /// <summary>
        /// Splits the path on backslashes only and walks every part except the file name, creating
        /// missing folder nodes by exact name. For example, "a\b\x.eql" creates or reuses the
        /// folders a and a\b and returns b.
        /// </summary>
        private LibraryTreeNode ValidateFolders(LibraryTreeNode root, string relFileName)
        {
            var parentNode = root;
            var parts = relFileName.Split(new char[] { '\\' });
            var parentFolderName = "";
            foreach (var nxtPart in parts.Take(parts.Length - 1))
            {
                parentFolderName = Path.Combine(parentFolderName, nxtPart);
                var folder = parentNode.ChildNodes.FirstOrDefault(f => f.NodeName == nxtPart);
                if (folder == null)
                {
                    folder = new LibraryTreeNode(nxtPart, LibraryTreeNodeType.Folder, root.LocationKey, parentFolderName);
                    parentNode.ChildNodes.Add(folder);
                }
                parentNode = folder;
            }
            return parentNode;
        }

        /// <summary>
        /// For every Version element with an id, each Library or Document entry that has a fileName
        /// is looked up by key. The first occurrence creates the node, which requires a name
        /// attribute, and every occurrence adds the numeric id. For example, a.eql in versions 1
        /// and 3 gives one node with Versions {1, 3}; an id that is not a number adds nothing.
        /// </summary>
        private void ParseLocationXML(XElement locationXml)
        {
            foreach (var xmlVersions in locationXml.Elements("Version"))
            {
                var versionAttr = xmlVersions.Attribute("id");
                if (versionAttr != null)
                {
                    foreach (var node in LibrariesAndDocuments(xmlVersions))
                    {
                        var fileNameAttr = node.Attribute("fileName");
                        if (fileNameAttr != null)
                        {
                            var key = FixString(fileNameAttr.Value);
                            if (!nodes.ContainsKey(key))
                            {
                                var nodeType = GetType(node);
                                var locNode = new LibraryTreeNode(node.Attribute("name").Value, nodeType, Key, fileNameAttr.Value);
                                nodes.Add(key, locNode);
                            }
                            var locNodeAdd = nodes[key];
                            if (int.TryParse(versionAttr.Value, out int version))
                                locNodeAdd.Versions.Add(version);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// LibrariesAndDocuments yields only these two element names, so the throwing branch is not
        /// reached from ParseLocationXML.
        /// </summary>
        private LibraryTreeNodeType GetType(XElement nodeElement)
        {
            var name = nodeElement.Name.ToString();
            switch (name)
            {
                case "Document":
                    return LibraryTreeNodeType.Document;
                case "Library":
                    return LibraryTreeNodeType.Library;
                default:
                    throw new Exception($"Invalid node name {name}");
            }
        }

        /// <summary>
        /// Within one version, libraries are yielded before documents.
        /// </summary>
        private IEnumerable<XElement> LibrariesAndDocuments(XElement versionXml)
        {
            foreach (var lib in versionXml.Elements("Library"))
            {
                yield return lib;
            }
            foreach (var doc in versionXml.Elements("Document"))
            {
                yield return doc;
            }
        }

        /// <summary>
        /// Recursively scans for .eql files (libraries) and .equ files (documents), matching the
        /// extension without regard to case. A file that is already known from the published list
        /// gets the working version added instead of a second node. Access errors on files and on
        /// subfolders are caught separately, so one can fail while the other still proceeds.
        /// </summary>
        void ProcessDirectory(DirectoryInfo dirInfo, List<string> errorList)
        {
            try
            {
                dirInfo.Refresh();
                foreach (var fi in dirInfo.GetFiles())
                {
                    var ext = fi.Extension.ToLower();
                    if (ext == ".eql" || ext == ".equ")
                    {
                        var relativeFileName = FileUtilities.MakeRelativePath2(fi.FullName, EditablePath);
                        var key = FixString(relativeFileName);
                        LibraryTreeNode treeNode;
                        if (nodes.ContainsKey(key))
                        {
                            treeNode = nodes[key];
                        }
                        else
                        {
                            var nodeType = LibraryTreeNodeType.Document;
                            if (ext == ".eql")
                            {
                                nodeType = LibraryTreeNodeType.Library;
                            }
                            treeNode = new LibraryTreeNode(fi.Name, nodeType, this.Key, relativeFileName);
                            nodes.Add(key, treeNode);
                        }
                        
                        if (LocationType == LocationType.Development)
                            treeNode.Versions.Add(DevelopmentVersion);
                        else if (LocationType == LocationType.Local)
                            treeNode.Versions.Add(initialVersion);
                    }
                }
            }
            catch (UnauthorizedAccessException e)
            {
                errorList.Add(e.Message);
            }
            try
            {
                foreach (var di in dirInfo.GetDirectories())
                {
                    ProcessDirectory(di, errorList);
                }
            }
            catch (UnauthorizedAccessException e)
            {
                errorList.Add(e.Message);
            }
        }

        /// <summary>
        /// The cache folder is CachedLibraryDirectory\folderID, so folderID must be set before this
        /// is called.
        /// </summary>
        private string GetProgramDataLibraryPath()
        {
            return Path.Combine(NameManager.CachedLibraryDirectory, folderID);
        }
        /// <summary>
        /// Removes the whole cache folder tree, including any downloaded zips and extracted
        /// versions.
        /// </summary>
        internal void RemoveProgramDataLibraryPath()
        {
            var currentLibraryDir = new DirectoryInfo(GetProgramDataLibraryPath());
            if (currentLibraryDir.Exists)
                currentLibraryDir.Delete(true);
        }

        internal IEnumerable<string> Errors()
        {
            return RootNode.Errors();
        }

        /// <summary>
        /// Error lists are cleared before references are validated again; Errors reads what the
        /// tree collected.
        /// </summary>
        internal void ValidateReferences()
        {
            RootNode.ClearErrorLists();
            RootNode.ValidateReferences();
        }

        /// <summary>
        /// Records a newly published version. It loads or creates the local list, seeds an empty
        /// list with the location name, adds the files with the zip name and saves the list. For
        /// Development, publishing "0008" moves DevelopmentVersion to 9.
        /// </summary>
        internal void UpdateSymList(string version, FileInfo zipFileInfo, List<PublishedFile> zipFiles)
        {
            if (symList == null)
            {
                System.IO.FileInfo symListFile = new System.IO.FileInfo(LocalSymListFile);
                symList = new SymList(symListFile);
            }

            if (symList.SymListXML == null)
                this.symList.Initialize(LocationName);
            symList.UpdateSymList(zipFiles, version, zipFileInfo.Name);
            symList.Save(LocalSymListFile);
            if (LocationType == LocationType.Development)
                DevelopmentVersion++;
        }

        /// <summary>
        /// Local always resolves to the working file, whatever version is asked for. Development
        /// resolves to the working file only for the in-progress version, for example "0008" when
        /// DevelopmentVersion is 8. Other versions resolve to a read-only cached copy when a list
        /// exists, and the identifier is marked missing if that copy could not be produced. A null
        /// version becomes empty, which is missing except for Local.
        /// </summary>
        internal LibraryIdentifier GetLibraryIdentifier(LibraryKey locationId, LocationVersion version)
        {
            LibraryIdentifier result = new LibraryIdentifier() { LibraryKey = locationId };
            string theVersion = string.Empty;
            if (version != null)
            {
                theVersion = version.SelectedVersion;
            }
            string indevelopmentVersion = this.DevelopmentVersion.ToString("D4");
            if (LocationType == LocationType.Local)
            {
                result.LibraryVersion = theVersion;
                SetFullFileName(locationId, result);
            }
            else if (LocationType == LocationType.Development && theVersion == indevelopmentVersion)
            {
                result.LibraryVersion = theVersion;
                SetFullFileName(locationId, result);
            }
            else if (this.symList != null && theVersion != string.Empty)
            {
                FileInfo info = DownloadAndExtract(theVersion, locationId.RelativeFileName);
                result.FullFileName = info.FullName;
                result.LibraryVersion = theVersion;
                result.Editable = false;
                if (!info.Exists)
                {
                    result.SetMissing();
                }
            }
            else
            {
                result.SetMissing();
            }
            return result;
        }

        /// <summary>
        /// Converts forward slashes to backslashes and joins the result to the working folder; the
        /// file is then editable.
        /// </summary>
        private void SetFullFileName(LibraryKey locationId, LibraryIdentifier result)
        {
            string localRelative = locationId.RelativeFileName.Replace("/", @"\");
            result.FullFileName = Path.Combine(EditablePath, localRelative);
            result.Editable = true;
        }

        /// <summary>
        /// Builds the cache path &lt;cache&gt;\Version&lt;ver&gt;\&lt;relative&gt;; for example,
        /// "0003" and "lib\a.eql" give &lt;cache&gt;\Version0003\lib\a.eql. A relative name that
        /// resolves outside the cache throws ArgumentException. A missing file is fetched by asking
        /// the list for that version's zip, getting the zip and extracting one entry. An empty zip
        /// name, or a zip path outside the cache, returns the path unchanged, and callers check
        /// Exists.
        /// </summary>
        public FileInfo DownloadAndExtract(string currentVersion, string relativeFileName)
        {
            var versionFolder = "Version" + currentVersion;
            var programDataLibraryPath = GetProgramDataLibraryPath();
            var versionFile = new FileInfo(Path.Combine(programDataLibraryPath, versionFolder, relativeFileName));
            if (!IsInsideDirectory(programDataLibraryPath, versionFile.FullName))
                throw new ArgumentException(string.Format("The file {0} of version {1} is outside the library cache directory.", relativeFileName, currentVersion));
            if (!versionFile.Exists)
            {
                if (symList == null)
                    Initialize();
                var zipFileName = this.symList.GetZipFileName(currentVersion);
                if (zipFileName.Length > 0)
                {
                    var zipFile = new FileInfo(Path.Combine(programDataLibraryPath, zipFileName));
                    if (!IsInsideDirectory(programDataLibraryPath, zipFile.FullName))
                        return versionFile;
                    GetZipFile(zipFile);
                    ExtractFileFromZipArchive(zipFile, relativeFileName, versionFile);
                    versionFile.Refresh();
                }
            }
            return versionFile;
        }
        /// <summary>
        /// Entry names are compared after FixString, so case and slash style do not matter, and
        /// only the first match is extracted. Returns true only when the destination exists
        /// afterwards; it returns false when the zip is missing or has no matching entry.
        /// </summary>
        private static bool ExtractFileFromZipArchive(FileInfo zipFile, string relativeFileName, FileInfo destinationFile)
        {
            if (zipFile.Exists)
            {
                using (ZipArchive archive = System.IO.Compression.ZipFile.OpenRead(zipFile.FullName))
                {
                    string fixedName = FixString(relativeFileName);
                    foreach (ZipArchiveEntry entry in archive.Entries)
                    {
                        if (FixString(entry.FullName) == fixedName)
                        {
                            if (!destinationFile.Directory.Exists)
                                destinationFile.Directory.Create();
                            System.IO.Compression.ZipFileExtensions.ExtractToFile(entry, destinationFile.FullName);
                            destinationFile.Refresh();
                            return destinationFile.Exists;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// The base gets exactly one trailing separator, so "C:\cache\abc" does not match
        /// "C:\cache\abcd\x". Both paths are fully resolved first, so ".." segments are taken into
        /// account, and the comparison ignores case.
        /// </summary>
        private static bool IsInsideDirectory(string baseDirectory, string fullPath)
        {
            var basePath = Path.GetFullPath(baseDirectory).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(fullPath).StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// For example, "Lib/A.EQL" becomes "lib\a.eql".
        /// </summary>
        private static string FixString(string relativeFileName)
        {
            return relativeFileName.Replace('/', '\\').ToLower();
        }

        /// <summary>
        /// Development first tries its own Published folder. Any non-Local location then downloads
        /// the zip from the server URL if it is still missing, and Local relies only on a zip
        /// already in the cache. The final Refresh keeps Exists current for the caller.
        /// </summary>
        private void GetZipFile(FileInfo zipFileInProgramData)
        {
            if (!zipFileInProgramData.Exists)
            {
                if (LocationType == LocationType.Development)
                    CopyFromPublishedDirectory(zipFileInProgramData);
                if (!zipFileInProgramData.Exists && LocationType != LocationType.Local)
                {
                    var uriBuilder = new UriBuilder(this.LocationUri);
                    uriBuilder.Path += '/' + zipFileInProgramData.Name;
                    HTTPComm.DownloadFile(uriBuilder.Uri, zipFileInProgramData.FullName);
                }
                zipFileInProgramData.Refresh();
            }

        }

        /// <summary>
        /// Looks for &lt;working folder&gt;\Published\&lt;zip name&gt; and copies it into the
        /// cache. Returns true when it copied the file, but the caller re-checks Exists instead of
        /// using that value.
        /// </summary>
        private bool CopyFromPublishedDirectory(FileInfo zipFileInProgramData)
        {
            var sourceZipInfo = new FileInfo(System.IO.Path.Combine(EditablePath, "Published", zipFileInProgramData.Name));
            if (sourceZipInfo.Exists)
            {
                System.IO.File.Copy(sourceZipInfo.FullName, zipFileInProgramData.FullName);
                zipFileInProgramData.Refresh();
                return true;
            }
            return false;
        }
    }
}
