/*
 * Represents one library location (a local folder, a development folder or a public web address)
 * and builds a tree of the documents, libraries and plugins it offers across versions. The static
 * factories set the type and URIs; the development and public ones also set Status through
 * ValidateURL. Validate loads the SymList index from the Published folder or the server and marks
 * the location Valid. Initialize then merges that index with a scan of the editable directory into
 * the node map and the RootNode tree. GetLibraryIdentifier and DownloadAndExtract resolve a
 * version to a file, either in the editable directory or in a per-location cache of extracted zip
 * archives.
 */
using RestEase;
using Pelvetro.Engine;
using System.IO;
using System.IO.Compression;
using System.Windows;
using System.Xml.Linq;

namespace Pelvetro.WPF
{
    public class SymLocation : XMLRegistered
    {
        /// <summary>
        /// Base for the first development version: with no SymList yet, Validate and Initialize set
        /// DevelopmentVersion to initialVersion + 1, which is 1.
        /// </summary>
        private const int initialVersion = 0;
        // Static members.
        public static SymLocation CreateLocalLocation(string locationName, string directory)
        {
            SymLocation result = new SymLocation(locationName, LocationType.Local);
            result.LocationUri = MakeUriFromGuid(result.folderID);
            if (Uri.TryCreate(directory, UriKind.Absolute, out Uri redirectUri) && redirectUri.Scheme == "file")
            {
                // This is a directory link.
                result.RedirectUri = redirectUri;
            }
            else
            {
                result.Status = LocationStatus.Error;
            }
            return result;
        }

        /// <summary>
        /// Combines a server address, checked by ValidateURL, with a local working directory; any
        /// absolute URI is accepted for the directory here, unlike the file-only check for local
        /// locations.
        /// </summary>
        public static SymLocation CreateDevelopmentLocation(string locationName, string locationURL, string directory)
        {
            SymLocation result = new SymLocation(locationName, LocationType.Development);
            result.ValidateURL(locationURL);
            if (Uri.TryCreate(directory, UriKind.Absolute, out Uri developmentUri))
            {
                result.DevelopmentUri = developmentUri;
            }
            else
            {
                result.Status = LocationStatus.Error;
            }
            return result;
        }

        /// <summary>
        /// Public locations are read-only and are defined by the server address alone, so their
        /// Status comes entirely from ValidateURL.
        /// </summary>
        public static SymLocation CreatePublicLocation(string locationName, string locationURL)
        {
            var result = new SymLocation(locationName, LocationType.Public);
            result.ValidateURL(locationURL);
            return result;
        }

        /// <summary>
        /// Resolves the address and fetches the SymList index from it straight away. A readable
        /// index replaces LocationName with the name it carries and sets Uninitialized. A failed
        /// fetch sets NewLocation, which Validate also accepts as needing validation. An address
        /// that does not resolve sets Error.
        /// </summary>
        private void ValidateURL(string locationURL)
        {
            Uri? locationUri = HTTPComm.GetUri(locationURL);
            if (locationUri != null)
            {
                LocationUri = locationUri;
                symList = new SymList(LocationUri);
                if (symList.Error == null)
                {
                    LocationName = symList.LocationName;
                    Status = LocationStatus.Uninitialized;
                }
                else
                {
                    Status = LocationStatus.NewLocation;
                }
            }
            else
            {
                Status = LocationStatus.Error;
            }
        }

        private static Uri MakeUriFromGuid(string guidStr)
        {
            return new Uri($"sym://{guidStr}/", UriKind.Absolute);
        }

        // Instance members
        private string folderID = "";
        /// <summary>
        /// The parsed index for this location. It is null until ValidateURL, Validate or
        /// UpdateSymList loads one, and Refresh resets it to null.
        /// </summary>
        private SymList? symList;
        /// <summary>
        /// Maps each relative file name, normalized by FixString, to its tree node; Initialize
        /// rebuilds it and MakeTree consumes it.
        /// </summary>
        private Dictionary<string, LibraryTreeNode>? nodes;

        /// <summary>
        /// Path of the index inside the editable directory, for example
        /// &lt;EditablePath&gt;\Published\SymList.xml; null for public locations.
        /// </summary>
        private string? LocalSymListFile
        {
            get
            {
                if (!Editable)
                    return null;
                return Path.Combine(EditablePath, "Published", "SymList.xml");
            }
        }

        public string LocationName { get; set; } = "";

        public LocationType LocationType { get; private set; }

        public Uri LocationUri { get; private set; }

        public Uri? DevelopmentUri { get; private set; }

        public Uri? RedirectUri { get; set; }

        /// <summary>
        /// The lower-cased absolute URI serves as the dictionary key in SymLocationList and as the
        /// location key on tree nodes, so two addresses that differ only in letter case collide.
        /// </summary>
        public string Key { get => LocationUri.AbsoluteUri.ToLower(); }

        public bool Editable => this.LocationType == LocationType.Local || this.LocationType == LocationType.Development;

        /// <summary>
        /// Gets the directory associated with this location for local and development SymLocation types.  Returns null if the SymLocation
        /// is neither a local or development type.
        /// </summary>
        public string? EditablePath
        {
            get
            {
                if (this.LocationType == LocationType.Local)
                    return RedirectUri.LocalPath;
                else if ((this.LocationType == LocationType.Development))
                    return DevelopmentUri.LocalPath;
                else return null;
            }
        }

        public int DevelopmentVersion { get; private set; }

        public string? Error { get; private set; }

        public LocationStatus Status { get; private set; }

        public LibraryTreeNode RootNode { get; private set; }

        public bool HasDocuments { get { return RootNode != null && RootNode.HasNodeType(LibraryTreeNodeType.Document); } }

        public bool HasLibraries { get { return RootNode != null && RootNode.HasNodeType(LibraryTreeNodeType.Library); } }

        /// <summary>
        /// Always four digits, because D4 zero-pads (12 becomes "0012"). A development location
        /// reports the version being edited, which is one past the last published version; other
        /// locations report the index's last version, or "0000" when there is no index.
        /// </summary>
        public string LastVersion
        {
            get
            {
                if (this.LocationType == LocationType.Development)
                    return DevelopmentVersion.ToString("D4");
                else if (symList != null)
                    return symList.LastVersion.ToString("D4");
                else
                    return 0.ToString("D4");
            }
        }

        /// <summary>
        /// Lists the working version first (DevelopmentVersion for development, 0 for local), then
        /// the published versions from the index, newest first. For example, DevelopmentVersion 4
        /// with published versions 1 and 3 gives 4, 3, 1.
        /// </summary>
        public IEnumerable<int> Versions
        {
            get
            {
                if (this.LocationType == LocationType.Development)
                    yield return DevelopmentVersion;
                else if (this.LocationType == LocationType.Local)
                    yield return 0;

                if (symList != null)
                {
                    foreach (int ver in symList.Versions.OrderByDescending(ver => ver))
                        yield return ver;
                }
            }
        }

        /// <summary>
        /// The same published list, newest first, without the working-version entry.
        /// </summary>
        public IEnumerable<int> OnlineVersions
        {
            get
            {
                if (symList != null)
                {
                    foreach (int ver in symList.Versions.OrderByDescending(ver => ver))
                        yield return ver;
                }
            }
        }

        /// <summary>
        /// Development locations show an empty string, local ones the path of their directory link
        /// and public ones the path part of the server address; any other type gives null.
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
        /// Leaves folderID empty and LocationUri null until FromXml fills them in.
        /// </summary>
        public SymLocation()
        {
        }

        private SymLocation(string locationName, LocationType locType)
        {
            folderID = Guid.NewGuid().ToString();
            LocationName = locationName;
            this.LocationType = locType;
        }

        /// <summary>
        /// A local location accepts any version and a public one none. A development location
        /// accepts only the exact four-digit working version: with DevelopmentVersion 4, "0004" is
        /// editable but "4" and "0003" are not.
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

        /// <summary>
        /// Resetting Status to Uninitialized is what lets Validate run again, and clearing symList
        /// makes it re-read the index instead of reusing the old one; Initialize then rebuilds the
        /// tree from scratch.
        /// </summary>
        internal void Refresh()
        {
            Status = LocationStatus.Uninitialized;
            symList = null;
            Clear();
            Validate();
            Initialize();
        }

        /// <summary>
        /// Works only while Status is Uninitialized or NewLocation; otherwise it returns true
        /// unchanged, so repeated calls cost nothing once the location is Valid. Editable locations
        /// make sure the working directory exists, then load the index from Published\SymList.xml
        /// or try a download. Public locations must fetch the index from the server. A failure sets
        /// the Error text and Status Error, and returns false.
        /// </summary>
        internal bool Validate()
        {
            if (Status == LocationStatus.Uninitialized || Status == LocationStatus.NewLocation)
            {
                if (Editable)
                {
                    // The local directory may not exist. Try to create it.
                    if (!Directory.Exists(EditablePath))
                    {
                        try
                        {
                            Directory.CreateDirectory(EditablePath);
                        }
                        catch (Exception ex)
                        {
                            Error = $"The directory {EditablePath} does not exist and could not be created. \rError:\r    {ex.Message}";
                        }
                        if (Error != null)
                        {
                            Status = LocationStatus.Error;
                            return false;
                        }
                    }

                    // Look for a SymList.xml file in the Published folder.
                    FileInfo symListFileInfo = new FileInfo(LocalSymListFile);
                    // An existing local index takes priority over the server copy, and a local
                    // index that fails to parse stops validation.
                    if (symListFileInfo.Exists)
                    {
                        symList = new SymList(symListFileInfo);
                        if (symList.Error != null)
                        {
                            this.Error = $"Error in SymList.xml file in {symListFileInfo.FullName}. \rError:\r    {symList.Error}";
                            this.Status = LocationStatus.Error;
                            return false;
                        }
                    }
                    else 
                    {
                        if (LocationUri != null && LocationUri.AbsolutePath.Length > 0 && LocationUri.Scheme != "sym")
                        {
                            // If we are not a local file make an attempt to download a symList file from the server.
                            symList = new SymList(LocationUri);
                            // An index whose XML could not be read is dropped, which leaves
                            // symList null and saves nothing.
                            if (symList.SymListXML == null)
                                symList = null;
                            if (symList != null && !symListFileInfo.Exists)
                            {
                                symList.Save(symListFileInfo.FullName);
                                symListFileInfo.Refresh();
                            }
                        }
                    }

                    // A location rebuilt from XML can arrive without a folder ID, because
                    // ExtractFolderID returns null for a non-GUID host; a fresh GUID gives it a
                    // cache directory.
                    if (folderID == null || folderID == string.Empty)
                        folderID = Guid.NewGuid().ToString();
                }
                else
                {
                    // Non-editable locations have no local copy, so the index must come from
                    // LocationUri, and a fetch error makes the location unusable.
                    symList = new SymList(LocationUri);
                    if (symList.Error != null)
                    {
                        Error = $"Error in SymList.xml file at {LocationUri}. \rError:\r    {symList.Error}";
                        Status = LocationStatus.Error;
                        return false;
                    }
                }

                if (this.LocationType == LocationType.Development)
                {
                    // The working version is one past the last published version: a last published
                    // version of 3 gives 4, and no index gives 1.
                    DevelopmentVersion = symList != null ? symList.LastVersion + 1 : initialVersion + 1;
                }

                Status = LocationStatus.Valid;
            }
            return true;
        }

        /// <summary>
        /// Replaces the whole tree with an empty folder node that carries the location's name and
        /// Key.
        /// </summary>
        public void Clear()
        {
            RootNode = new LibraryTreeNode(LocationName, LibraryTreeNodeType.Folder, Key, "");
        }

        /// <summary>
        /// Published entries from the index are parsed first. For editable locations, files found
        /// by scanning the working directory are then merged in, so a file in both places becomes
        /// one node holding published and working versions. Public locations use the index alone;
        /// without a valid index their root stays empty. Scan errors are shown in a message box
        /// rather than thrown.
        /// </summary>
        public void Initialize()
        {   
            string cachedLibraryPath = GetCachedLibraryPath();

            // Make sure the directory exists to download assemblies into.
            var destDirInfo = new DirectoryInfo(cachedLibraryPath);
            // This per-location cache folder receives downloaded zip archives and extracted
            // versions; it is not created here for local locations.
            if (!destDirInfo.Exists && this.LocationType != LocationType.Local)
            {
                Directory.CreateDirectory(cachedLibraryPath);
            }

            Clear();

            // Set information in the root node.
            if (this.Editable)
            {
                nodes = new Dictionary<string, LibraryTreeNode>();

                // Parsing the index first means directory files that are already published reuse
                // their nodes and only gain the working version.
                if (symList != null && symList.Error == null && symList.SymListXML != null)
                {
                    ParseLocationXML(symList.SymListXML);
                }

                DirectoryInfo editDirInfo = new DirectoryInfo(EditablePath);
                if (editDirInfo.Exists)
                {
                    List<string> errorList = new List<string>();
                    ProcessDirectory(editDirInfo, errorList);
                    if (errorList.Count > 0)
                    {
                        string errorString = "Errors:";
                        foreach (string str in errorList)
                            errorString += "\r    " + str;
                        MessageBox.Show(errorString, "Error processing location directory");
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

            if (this.LocationType == LocationType.Development)
            {
                // Recomputed here as well because DownloadAndExtract calls Initialize without
                // going through Validate.
                DevelopmentVersion = symList != null ? symList.LastVersion + 1 : initialVersion + 1;
            }
        }

        /// <summary>
        /// Takes a set of LibraryTreeNode's sorted by thier relative file locations and adds the hierarch
        /// of folders represented by the relative file locations. It adds the hierarch to the root.
        /// </summary>
        /// <param name="root"></param>
        private void MakeTree(LibraryTreeNode root)
        {
            // We get the nodes from the library map because adding nodes sometimes edits the name.
            // This causes a key exception if you iterate through the actual library nodes.
            foreach (string key in nodes.Keys)
            {
                // Each node is placed under the folder chain of its relative name; for example,
                // Sub\Lib.eql goes under a Sub folder node below root, created on first use.
                LibraryTreeNode ltn = nodes[key];

                LibraryTreeNode endParent = ValidateFolders(root, ltn.RelativeName);
                endParent.ChildNodes.Add(ltn);
            }
        }

        /// <summary>
        /// Walks the backslash-separated folder parts from root, reuses a child whose NodeName
        /// matches exactly (case-sensitive) and creates a Folder node otherwise, then returns the
        /// deepest folder. A name without a backslash returns root itself.
        /// </summary>
        private static LibraryTreeNode ValidateFolders(LibraryTreeNode root, string relFileName)
        {
            LibraryTreeNode parent = root;

            string[] folders = relFileName.Split('\\');
            // Last part is the filename.  Skip it, because it can't be a folder.
            string filename = folders[folders.Length - 1];
            string relName = "";
            foreach (string nxtPart in folders.Take(folders.Length - 1))
            {
                LibraryTreeNode nxtParent = parent.ChildNodes.FirstOrDefault(f => f.NodeName == nxtPart);
                if (nxtParent == null)
                {
                    relName = System.IO.Path.Combine(relName, nxtPart);
                    nxtParent = new LibraryTreeNode(nxtPart, LibraryTreeNodeType.Folder, root.LocationKey, relName);
                    parent.ChildNodes.Add(nxtParent);
                }
                parent = nxtParent;
            }
            return parent;
        }

        /// <summary>
        /// Registers each Library, Document and Plugin entry of every Version element that has an
        /// id. A file listed in several versions gets one node, built from its first occurrence,
        /// and collects every numeric version id: Lib.eql in versions 1 and 2 gives one node with
        /// Versions 1 and 2. Entries without fileName are skipped, and a non-numeric id still
        /// creates the node but adds no version.
        /// </summary>
        private void ParseLocationXML(XElement locationXml)
        {
            foreach (XElement version in locationXml.Elements("Version"))
            {
                var verAtt = version.Attribute("id");
                if (verAtt != null)
                {
                    foreach (XElement node in LibrariesAndDocuments(version))
                    {
                        var pathAtt = node.Attribute("fileName");
                        if (pathAtt != null)
                        {
                            var pathVal = pathAtt.Value;
                            string lowPath = FixString(pathVal);

                            if (!nodes.TryGetValue(lowPath, out LibraryTreeNode? ltn))
                            {
                                var type = GetType(node);
                                var nameVal = node.Attribute("name").Value;
                                ltn = new LibraryTreeNode(nameVal, type, Key, pathVal);
                                nodes.Add(lowPath, ltn);
                            }

                            if (int.TryParse(verAtt.Value, out int versionId))
                            {
                                ltn.Versions.Add(versionId);
                            }
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Any element name other than the three expected ones throws, although
        /// LibrariesAndDocuments yields only those three.
        /// </summary>
        private static LibraryTreeNodeType GetType(XElement nodeElement)
        {
            var nodeName = nodeElement.Name.ToString();
            switch (nodeName)
            {
                case "Document":
                    return LibraryTreeNodeType.Document;
                case "Library":
                    return LibraryTreeNodeType.Library;
                case "Plugin":
                    return LibraryTreeNodeType.Plugin;
                default:
                    throw new Exception($"Invalid node name {nodeName}");
            }
        }

        /// <summary>
        /// Yields libraries, then documents, then plugins, so within one version the library entry
        /// decides the type of a file listed under two kinds.
        /// </summary>
        private static IEnumerable<XElement> LibrariesAndDocuments (XElement versionXml)
        {
            foreach (XElement node in versionXml.Elements("Library"))
                yield return node;
            foreach (XElement node in versionXml.Elements("Document"))
                yield return node;
            foreach (XElement node in versionXml.Elements("Plugin"))
                yield return node;

        }

        /// <summary>
        /// Recursively scans for .equ documents, .eql libraries and .dll files. It adds a node for
        /// each new file and stamps every match, whether new or already known from the index, with
        /// the working version. A .dll gets a node only if PluginValidator returns a plugin for it.
        /// Access errors are collected per directory, so one unreadable folder does not stop the
        /// rest of the scan.
        /// </summary>
        private void ProcessDirectory(DirectoryInfo dirInfo, List<string> errorList)
        {
            // Process the file names of relevant files.
            try
            {
                var validator = new PluginValidator();
                dirInfo.Refresh();
                foreach (var info in dirInfo.GetFiles())
                {
                    // The extension is lower-cased, so Lib.EQL matches as well.
                    string ext = info.Extension.ToLower();
                    if (ext == ".equ" || ext == ".eql" || ext == ".dll")
                    {
                        // Keys use the path relative to EditablePath, normalized so they match
                        // index entries written with forward slashes or different casing.
                        string relFilename = FileUtilities.MakeRelativePath2(info.FullName, EditablePath);
                        string lowPath = FixString(relFilename);

                        LibraryTreeNode? ltn = null;
                        if (nodes.TryGetValue(lowPath, out LibraryTreeNode? value))
                        {
                            ltn = value;
                        }
                        else
                        {
                            // Folder serves here as the "not recognised" marker and never becomes
                            // a node.
                            var type = LibraryTreeNodeType.Folder;
                            if (ext == ".equ")
                                type = LibraryTreeNodeType.Document;
                            else if (ext == ".eql")
                                type = LibraryTreeNodeType.Library;

                            else if (ext == ".dll")
                            {
                                if (validator.GetPlugin(info.FullName) != null)
                                {
                                    type = LibraryTreeNodeType.Plugin;
                                }
                            }

                            if (type != LibraryTreeNodeType.Folder)
                            {
                                ltn = new LibraryTreeNode(info.Name, type, Key, relFilename);
                                nodes.Add(lowPath, ltn);
                            }
                        }

                        if (ltn != null)
                        {
                            if (this.LocationType == LocationType.Development)
                            {
                                ltn.Versions.Add(DevelopmentVersion);
                            }
                            else if (this.LocationType == LocationType.Local)
                            {
                                ltn.Versions.Add(0);
                            }
                        }
                    }
                }
                validator.UnloadAssemblies();
            }
            catch (UnauthorizedAccessException uae)
            {
                errorList.Add(uae.Message);
            }

            // Recurse through any sub-directories.
            try
            {
                foreach (var subDir in dirInfo.GetDirectories())
                    ProcessDirectory(subDir, errorList);
            }
            catch (UnauthorizedAccessException uae)
            {
                errorList.Add(uae.Message);
            }
        }

        /// <summary>
        /// Each location's cache lives in its own folder, named by folderID, under
        /// NameManager.CachedLibraryDirectory.
        /// </summary>
        private string GetCachedLibraryPath()
        {
            return Path.Combine(NameManager.CachedLibraryDirectory, folderID);
        }

        /// <summary>
        /// Deletes the cache folder together with all extracted versions and zip archives.
        /// </summary>
        internal void RemoveProgramDataLibraryPath()
        {
            var cachedDirInfo = new DirectoryInfo(GetCachedLibraryPath());
            if (cachedDirInfo.Exists)
                cachedDirInfo.Delete(true);
        }

        internal IEnumerable<string> Errors ()
        {
            return RootNode.Errors();
        }

        /// <summary>
        /// Earlier error lists are cleared first, so the results reflect only this validation pass.
        /// </summary>
        internal void ValidateReferences ()
        {
            RootNode.ClearErrorLists();
            RootNode.ValidateReferences();
        }

        /// <summary>
        /// Records a newly published zip in the index and saves it to Published\SymList.xml. A
        /// missing index is created at that path and initialized with the location name first. For
        /// a development location the working version then moves up by one: publishing while
        /// DevelopmentVersion is 4 makes it 5.
        /// </summary>
        internal void UpdateSymList(string version, FileInfo zipFileInfo, List<PublishedFile> zipFiles)
        {
            if (symList == null)
            {
                FileInfo nsymListInfo = new FileInfo(LocalSymListFile);
                symList = new SymList(nsymListInfo);
            }

            if (symList.SymListXML == null) symList.Initialize(LocationName);

            symList.UpdateSymList(zipFiles, version, zipFileInfo.Name);
            symList.Save(LocalSymListFile);

            if (this.LocationType == LocationType.Development)
                DevelopmentVersion += 1;
        }

        /// <summary>
        /// Local locations and the development working version resolve directly into the editable
        /// directory and are editable. Any other named version is fetched into the cache as a
        /// read-only copy, and with no version or no index the result is marked missing. For
        /// example, with DevelopmentVersion 5, "0005" maps to the working file and "0003" maps to
        /// Version0003 in the cache.
        /// </summary>
        internal Pelvetro.Engine.LibraryIdentifier GetLibraryIdentifier(Pelvetro.Engine.LibraryKey locationId, Pelvetro.Engine.LocationVersion version)
        {
            LibraryIdentifier result = new LibraryIdentifier()
            {
                LibraryKey = locationId
            };

            // Get Specific Version requested
            string selVersion = string.Empty;
            if (version != null)
                selVersion = version.SelectedVersion;

            // Get editable version in Development folder.
            string editVersion = DevelopmentVersion.ToString("D4");

            if (this.LocationType == LocationType.Local)
            {
                result.LibraryVersion = selVersion;
                SetFullFileName(locationId, result);
            }
            else if (this.LocationType == LocationType.Development && selVersion == editVersion)
            {
                result.LibraryVersion = selVersion;
                SetFullFileName(locationId, result);
            }
            else if (symList != null && selVersion != string.Empty)
            {
                FileInfo foundFile = DownloadAndExtract(selVersion, locationId.RelativeFileName);
                result.FullFileName = foundFile.FullName;
                result.LibraryVersion = selVersion;
                result.Editable = false;
                // The path is filled in even when extraction fails, so callers get the expected
                // cache location along with the missing flag.
                if (!foundFile.Exists)
                    result.SetMissing();
            }
            else
            {
                result.SetMissing();
            }
            return result;
        }

        private void SetFullFileName(Pelvetro.Engine.LibraryKey locationId, LibraryIdentifier result)
        {
            // Keys may use forward slashes: Sub/Lib.eql becomes <EditablePath>\Sub\Lib.eql.
            string relPath = locationId.RelativeFileName.Replace("/", "\\");
            result.FullFileName = Path.Combine(EditablePath, relPath);
            result.Editable = true;
        }

        /// <summary>
        /// The cache layout is &lt;cache&gt;\Version&lt;version&gt;\&lt;relative file&gt;; for
        /// example, version 0003 and Sub\Lib.eql give ...\Version0003\Sub\Lib.eql. A file already
        /// there is returned as is. Otherwise the version's zip is fetched into the cache, the
        /// requested file is extracted to that path, and every .dll in the archive is copied flat
        /// into the version folder.
        /// </summary>
        public FileInfo DownloadAndExtract (string currentVersion, string relativeFileName)
        {
            string libVersionDir = $"Version{currentVersion}";
            string cachedLibraryPath = GetCachedLibraryPath();
            string libVersionPath = Path.Combine(cachedLibraryPath, libVersionDir);
            var result = new FileInfo(Path.Combine(libVersionPath, relativeFileName));

            // If it doesn't already exist in the cache, download and extract it.
            if (!result.Exists)
            {
                if (symList == null)
                {
                    this.Initialize();
                }
                // Get the zip folder, if found extract assemblies.
                var zipFileName = symList.GetZipFileName(currentVersion);
                // An empty name from GetZipFileName skips fetching and extraction, so the returned
                // file does not exist.
                if (zipFileName.Length > 0)
                { 
                    var zipFileInProgramData = new FileInfo(Path.Combine(cachedLibraryPath, zipFileName));
                    GetZipFile(zipFileInProgramData);

                    if (zipFileInProgramData.Exists)
                    {
                        ExtractFileFromZipArchive(zipFileInProgramData, relativeFileName, result);
                        ExtractDLLFilesFromZipArchive(zipFileInProgramData, libVersionPath);
                        result.Refresh();
                    }
                }
            }

            return result;
        }



        /// <summary>
        /// Copies each .dll entry into the version folder under its bare file name, ignoring
        /// folders inside the archive, and never overwrites a file already there.
        /// </summary>
        private static void ExtractDLLFilesFromZipArchive(FileInfo zipFile, string directory)
        {
            if (zipFile.Exists)
            {
                using (ZipArchive archive = ZipFile.OpenRead(zipFile.FullName))
                {
                    foreach (ZipArchiveEntry entry in archive.Entries)
                    {
                        if (IsDLLFile(entry.Name))
                        {
                            var exportFile = new FileInfo(Path.Combine(directory, entry.Name));
                            if (!exportFile.Exists)
                            {
                                entry.ExtractToFile(exportFile.FullName);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The comparison is case-sensitive, so an entry named X.DLL is not treated as a DLL.
        /// </summary>
        private static bool IsDLLFile(string name)
        {
            var info = new FileInfo(name);
            if (info.Extension == ".dll")
                return true;
            return false;
        }

        /// <summary>
        /// Finds the entry whose normalized full path equals the normalized relative name
        /// (Sub/Lib.eql in the archive matches Sub\LIB.eql), creates the target folder and extracts
        /// the file there. Returns false when the zip or the entry is missing.
        /// </summary>
        private static bool ExtractFileFromZipArchive(FileInfo zipFile, string relativeFileName, FileInfo destinationFile)
        {
            if (zipFile.Exists)
            {
                using (ZipArchive archive = System.IO.Compression.ZipFile.OpenRead(zipFile.FullName))
                {
                    string lowPath = FixString(relativeFileName);
                    foreach (ZipArchiveEntry entry in archive.Entries)
                    {
                        if (FixString(entry.FullName) == lowPath)
                        {
                            if (!destinationFile.Directory.Exists)
                            {
                                destinationFile.Directory.Create();
                            }
                            entry.ExtractToFile(destinationFile.FullName);
                            destinationFile.Refresh();
                            return destinationFile.Exists;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Normalizes paths for keys and comparisons: forward slashes become backslashes and
        /// letters become lower case, so Sub/Lib.EQL becomes sub\lib.eql.
        /// </summary>
        private static string FixString(string relativeFileName)
        {
            return (relativeFileName.Replace("/", "\\").ToLower());
        }

        /// <summary>
        /// A development location first copies the zip from its own Published folder. If the zip is
        /// still absent, any non-local location downloads it from its server address plus the zip
        /// name. Download errors are swallowed, and the final Refresh lets the caller check Exists
        /// for the outcome.
        /// </summary>
        private void GetZipFile(FileInfo zipFileInProgramData)
        { 
            if (!zipFileInProgramData.Exists)
            {
                if (this.LocationType == LocationType.Development)
                {
                    CopyFromPublishedDirectory(zipFileInProgramData);
                }

                if (!zipFileInProgramData.Exists)
                {
                    if (this.LocationType != LocationType.Local)
                    {
                        UriBuilder publicUri = new UriBuilder(LocationUri);
                        publicUri.Path += "/" + zipFileInProgramData.Name;
                        try
                        {
                            // The async download runs on the thread pool and is waited on, so this
                            // call blocks until it finishes or fails.
                            Task.Run(() => HTTPComm.DownloadFile(publicUri.Uri, zipFileInProgramData.FullName)).Wait();
                        }
                        catch
                        {
                        }
                    }
                }
                zipFileInProgramData.Refresh();
            }
        }

        private bool CopyFromPublishedDirectory(FileInfo zipFileInProgramData)
        {
            string copyFromFileName = Path.Combine(EditablePath, "Published", zipFileInProgramData.Name);
            var copyFromFileInfo = new FileInfo (copyFromFileName);
            if (copyFromFileInfo.Exists)
            {
                File.Copy(copyFromFileName, zipFileInProgramData.FullName);
                zipFileInProgramData.Refresh();
                return true;
            }
            return false;
        }

        public override void FromXml(XElement xml)
        {
            base.FromXml(xml);

            this.LocationName = xml.Attribute(locationNameXmlElement).Value;
            this.LocationUri = new Uri(xml.Element(locationURIXmlElement).Value);


            XElement redirect = xml.Element(redirectURIXmlElement);
            if (redirect != null)
            {
                this.RedirectUri = new Uri(redirect.Value);
            }

            var locType = xml.Attribute(locationTypeXmlElement);
            if (locType != null) {
                if (Enum.TryParse<LocationType>(locType.Value, out LocationType locationType))
                {
                    this.LocationType = locationType;

                    switch (this.LocationType)
                    {
                        case LocationType.Local:
                            folderID = ExtractFolderID();
                            break;
                        case LocationType.Public:
                            folderID = xml.Element(folderIdXmlElement).Value;
                            break;
                        case LocationType.Development:
                            folderID = xml.Element(folderIdXmlElement).Value;
                            XElement devURIInR = xml.Element(developmentURIXmlElement);
                            if (devURIInR != null && Uri.TryCreate(devURIInR.Value, UriKind.Absolute, out Uri devURIout))
                            {
                                DevelopmentUri = devURIout;
                            }
                            break;
                    }
                }
            }
        }

        private string ExtractFolderID()
        {
            if (LocationUri != null && LocationUri.Scheme == "sym" && Guid.TryParse(LocationUri.Host, out Guid guid))
                return guid.ToString();
            return null;
        }

        private const string locationNameXmlElement = "LocationName";
        private const string locationTypeXmlElement = "LocationType";
        private const string locationURIXmlElement = "LocationURI";
        private const string redirectURIXmlElement = "RedirectURI";
        private const string developmentURIXmlElement = "DevelopmentURI";
        private const string folderIdXmlElement = "FolderID";


        public override XElement ToXml()
        {
            var result = base.ToXml();
            result.Add(new XAttribute(locationNameXmlElement, LocationName));
            result.Add(new XAttribute(locationTypeXmlElement, LocationType));

            result.Add(new XElement(locationURIXmlElement, LocationUri));
            if (RedirectUri != null)
            {
                result.Add(new XElement(redirectURIXmlElement, RedirectUri));
            }

            if (DevelopmentUri != null) 
            {
                result.Add(new XElement(developmentURIXmlElement, DevelopmentUri));
            }

            if (LocationUri.Scheme != "sym")
            {
                result.Add(new XElement(folderIdXmlElement, folderID));
            }
            return result;
        }

        public override string ToString()
        {
            return $"{ nameof(SymLocation)} - {LocationName}: {LocationType}";
        }
    }
}
