/*
 * Holds the application's per-user settings and converts them to and from XML: document and export
 * folders, the recent-file list, feature flags, an install ID and the locations from which
 * libraries and documents are fetched. LoadFromSetting and Load read a settings string or a file.
 * On any failure they fall back to a fresh instance with default locations and a new GUID as its
 * ID, and report that ID to the controller as a new install. Both paths then rebuild the default
 * library references and append the fixed list of example documents, neither of which ToXml
 * writes. ToXml and FromXml stay in step only through the shared element-name constants below.
 */
using Zenlavik.DataController;
using Zenlavik.Engine;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Windows;

namespace Zenlavik.WPF
{
    public class ConfigurationData : XMLRegistered, IConfigurationData
    {
        /// <summary>
        /// Element names shared by ToXml and FromXml; renaming one changes the stored format, so
        /// settings saved under the old name are read back as missing and take their defaults.
        /// </summary>
        private const string idXmlElement = "ID";
        private const string documentsDirectoryXmlElement = "DocumentsDirectory";
        private const string exportDirectoryXmlElement = "ExportDirectory";
        private const string defaultTypeInferencingXmlElement = "DefaultTypeInferencing";
        private const string fixTypeErrorsEnabledXmlElement = "FixTypeErrorsEnabled";
        private const string showGettingStartedXmlElement = "ShowGettingStarted";

        public bool SaveLayout = false;
        /// <summary>
        /// Null until assigned; FromXml sets it to null when the ID element is absent, and the
        /// fallback path of the load methods replaces null with a new GUID string.
        /// </summary>
        public string ID = null;
        

        /// <summary>
        /// Build the configuration from a settings string
        /// The configStr could be empty
        /// </summary>
        public static ConfigurationData LoadFromSetting(string configStr, IContentEditor controller)
        {
            ConfigurationData config = null;
            // An empty string skips parsing and goes straight to the fallback below.
            if (configStr.Length > 0)
            {
                // Any exception from parsing or building the object is swallowed without a
                // message, unlike Load, and leads to the fallback.
                try
                {
                    using (StringReader stringReader = new StringReader(configStr))
                    {
                        XDocument xDoc = XDocument.Load(stringReader);
                        // The document's first node is taken as the settings root element.
                        XElement xml = xDoc.FirstNode as XElement;
                        config = XMLHelper.BuildObject<ConfigurationData>(xml);
                        // Default references are rebuilt after every successful parse because
                        // ToXml does not write them; the method clears the list first, so entries
                        // are not duplicated.
                        config.BuildDefaultReferences();
                    }
                }
                catch
                {
                    config = null;
                }
            }
            if (config == null)
            {
                config = new ConfigurationData();
                config.BuildDefaultReferences();
                config.BuildDefaultLocations();
                // A brand-new instance starts with a null ID and nothing above sets it, so this
                // branch runs on every fallback and each fresh configuration is reported as a new
                // install.
                if (config.ID == null)
                {
                    config.ID = Guid.NewGuid().ToString();
                    string msg = "New install - " + config.ID;
                    controller.SubmitEvent(msg);
                }

            }
            // Appended without clearing, so calling it a second time on the same instance would
            // list each example twice; each load method calls it exactly once.
            config.BuildExampleFileList();
            return config;
        }

        /// <summary>
        /// Same flow as LoadFromSetting but reads from a file: a missing file quietly yields the
        /// default configuration, while a file that exists and fails to parse shows a message box
        /// before falling back. The method itself writes no file.
        /// </summary>
        public static ConfigurationData Load(string fileName, IContentEditor controller)
        {
            ConfigurationData config = null;

            if (File.Exists(fileName))
            {
                try
                {
                    XDocument xDoc = XDocument.Load(fileName);
                    XElement xml = xDoc.FirstNode as XElement;
                    config = XMLHelper.BuildObject<ConfigurationData>(xml);
                    config.BuildDefaultReferences();
                }
                catch
                {
                    MessageBox.Show(string.Format("The configuration file \"{0}\" did not load. An empty configuration file will be created.", fileName), "Configuration file error");
                }
            }
            if (config == null)
            {
                config = new ConfigurationData();
                config.BuildDefaultReferences();
                config.BuildDefaultLocations();
                if (config.ID == null)
                {
                    config.ID = Guid.NewGuid().ToString();
                    string msg = "New install - " + config.ID;
                    controller.SubmitEvent(msg);
                }

            }
            config.BuildExampleFileList();
            return config;
        }

        public RecentFileList RecentList = new RecentFileList();

        public string DocumentsDirectory = string.Empty;

        public string ExportDirectory = string.Empty;

        /// <summary>
        /// Filled only by BuildExampleFileList; neither read from nor written to XML.
        /// </summary>
        public List<PelvetroFileInfo> ExampleFiles = new List<PelvetroFileInfo>();

        /// <summary>
        /// Both load methods replace its contents with the two built-in library references; it is
        /// not persisted.
        /// </summary>
        public List<LibraryKey> DefaultReferences = new List<LibraryKey>();

        public bool DefaultTypeInferencing { get; set; }

        /// <summary>
        /// Starts empty; FromXml replaces it from the PelvetroLocationList element or, when that
        /// element is absent, appends the default locations.
        /// </summary>
        public PelvetroLocationList PelvetroLocations { get; set; } = new PelvetroLocationList();

        public bool ShowGettingStarted { get; set; }

        public ConfigurationData()
        {
        }

        /// <summary>
        /// Clears first, so repeated calls leave exactly the two library references at the
        /// published libraries location.
        /// </summary>
        private void BuildDefaultReferences()
        {
            DefaultReferences.Clear();
            DefaultReferences.Add(new LibraryKey() { RelativeFileName = "Math.eql", LocationUri = new Uri("http://mathdocs.example/Locations/Published/Libraries") });
            DefaultReferences.Add(new LibraryKey() { RelativeFileName = "TextFormatting.eql", LocationUri = new Uri("http://mathdocs.example/Locations/Published/Libraries") });
        }

        /// <summary>
        /// Appends two public locations with empty names and one local location named Local at the
        /// default documents directory; it does not clear the list first.
        /// </summary>
        private void BuildDefaultLocations()
        {
            PelvetroLocations.Add(PelvetroLocation.CreatePublicLocation("", "http://mathdocs.example/Locations/Published/Libraries"));
            PelvetroLocations.Add(PelvetroLocation.CreatePublicLocation("", "http://mathdocs.example/Locations/Published/Documents"));
            PelvetroLocations.Add(PelvetroLocation.CreateLocalLocation("Local", NameManager.PelvetroDocumentsDirectory));
        }

        /// <summary>
        /// Adds fourteen example documents, each passing true, the published documents location and
        /// an empty final argument.
        /// </summary>
        private void BuildExampleFileList()
        {
            ExampleFiles.Add(new PelvetroFileInfo("GettingStarted.equ", true, "http://mathdocs.example/Locations/Published/Documents", ""));
            ExampleFiles.Add(new PelvetroFileInfo("PelvetroCommands.equ", true, "http://mathdocs.example/Locations/Published/Documents", ""));
            ExampleFiles.Add(new PelvetroFileInfo("MathExamples.equ", true, "http://mathdocs.example/Locations/Published/Documents", ""));
            ExampleFiles.Add(new PelvetroFileInfo("TrigExamples.equ", true, "http://mathdocs.example/Locations/Published/Documents", ""));
            ExampleFiles.Add(new PelvetroFileInfo("CalcExamples.equ", true, "http://mathdocs.example/Locations/Published/Documents", ""));
            ExampleFiles.Add(new PelvetroFileInfo("LinearAlgebraExamples.equ", true, "http://mathdocs.example/Locations/Published/Documents", ""));
            ExampleFiles.Add(new PelvetroFileInfo("GraphAndImageExamples.equ", true, "http://mathdocs.example/Locations/Published/Documents", ""));
            ExampleFiles.Add(new PelvetroFileInfo("MatrixExamples.equ", true, "http://mathdocs.example/Locations/Published/Documents", ""));
            ExampleFiles.Add(new PelvetroFileInfo("VectorExamples.equ", true, "http://mathdocs.example/Locations/Published/Documents", ""));
            ExampleFiles.Add(new PelvetroFileInfo("LaTeXExamples.equ", true, "http://mathdocs.example/Locations/Published/Documents", ""));
            ExampleFiles.Add(new PelvetroFileInfo("HTMLExamples.equ", true, "http://mathdocs.example/Locations/Published/Documents", ""));
            ExampleFiles.Add(new PelvetroFileInfo("ReferenceExamples.equ", true, "http://mathdocs.example/Locations/Published/Documents", ""));
            ExampleFiles.Add(new PelvetroFileInfo("TensorExamples.equ", true, "http://mathdocs.example/Locations/Published/Documents", ""));
            ExampleFiles.Add(new PelvetroFileInfo("UnitsExamples.equ", true, "http://mathdocs.example/Locations/Published/Documents", ""));
        }

        /// <summary>
        /// Passes the key and the per-location versions to the location list, which does the
        /// resolving.
        /// </summary>
        public LibraryIdentifier GetLibraryIdentifier(LibraryKey libraryId, LocationVersionList versions)
        {
            return PelvetroLocations.GetLibraryIdentifier(libraryId, versions);
        }

        /// <summary>
        /// Iterator: nothing is checked or changed until the caller enumerates, and versions is
        /// corrected in place as each error is yielded, so stopping early leaves later keys
        /// untouched. Keys are copied with ToList first so Set and Remove can change the list
        /// during the loop.
        /// </summary>
        public IEnumerable<IErrorMessage> ValidateVersions(LocationVersionList versions)
        {
            foreach (string nxtKey in versions.Keys.ToList())
            {
                LocationVersion version = versions.Get(nxtKey);
                PelvetroLocation location = PelvetroLocations.GetLocation(nxtKey);
                if (location != null)
                {
                    // A SelectedVersion that is not an integer is checked as version 0. Example:
                    // location versions {1, 2} with selected "3" yields an error and resets the
                    // selection to the location's LastVersion.
                    int numVer = 0;
                    if (int.TryParse(version.SelectedVersion, out int parseNum))
                    {
                        numVer = parseNum;
                    }
                    if (!location.Versions.Contains(numVer))
                    {
                        string msg = "The location \"{0}\" is set to version \"{1}\", but version \"{1}\" isn't in the list of versions for this location.";
                        msg = string.Format(msg, location.LocationName, version.SelectedVersion);
                        yield return new ErrorMessage(msg);
                        versions.Set(nxtKey, location.LastVersion);
                    }
                }
                else
                {
                    // Keys with no matching location are reported and then removed from versions.
                    string msg = "The location key \"{0}\" wasn't found. This setting has been removed.";
                    msg = string.Format(msg, nxtKey);
                    yield return new ErrorMessage(msg);
                    versions.Remove(nxtKey);
                }
            }
        }

        /// <summary>
        /// Fixed value; this setting is neither read from nor written to XML.
        /// </summary>
        public long MaxCacheSize
        {
            get
            {
                return 2000000;
            }
        }

        /// <summary>
        /// Starts from the current recent document's path, or DocumentsDirectory when there is
        /// none. Example: with cache directory D:\Cache, a recent path D:\Cache\Lib\a.eql begins
        /// with it, so DocumentsDirectory is returned instead.
        /// </summary>
        public string InitialDocumentPath
        {
            get
            {
                string fileName = DocumentsDirectory;
                if (RecentList.CurrentDocumentPath != null)
                {
                    fileName = RecentList.CurrentDocumentPath.FullName;
                }
                // The prefix test is a case-sensitive string comparison and needs the path to be
                // strictly longer than the cache directory; a path equal to it is not caught here.
                if (fileName.Length > NameManager.CachedLibraryDirectory.Length)
                {
                    string recentFileStart = fileName.Substring(0, NameManager.CachedLibraryDirectory.Length);
                    if (NameManager.CachedLibraryDirectory == recentFileStart)
                    {
                        return DocumentsDirectory;
                    }
                }
                // DirectoryInfo.Exists is false for anything but an existing directory, and an
                // invalid path makes the constructor throw; both fall back to DocumentsDirectory.
                // An empty fileName is returned as it is.
                if (fileName != string.Empty)
                {
                    try
                    {
                        DirectoryInfo recentDir = new DirectoryInfo(fileName);
                        if (!recentDir.Exists)
                        {
                            return DocumentsDirectory;
                        }
                    }
                    catch
                    {
                        return DocumentsDirectory;
                    }
                }
                return fileName;
            }
        }

        /// <summary>
        /// Passes through to the recent list, which ToXml persists.
        /// </summary>
        public void SetCurrentFile(PelvetroFileInfo fileInfo)
        {
            RecentList.SetCurrentFile(fileInfo);
        }

        /// <summary>
        /// Defaults to true, matching what FromXml assigns when the element is absent.
        /// </summary>
        public bool EnableTypeErrorFix {get;set;} = true;

        /// <summary>
        /// Returns the directory named by the tagName child if it exists or can be created, else
        /// defaultDir. A missing element or a failed Create both yield defaultDir; a directory
        /// created here remains even if the settings are never saved.
        /// </summary>
        private string SetupDirectory(XElement xml, string tagName, string defaultDir)
        {
            string result = string.Empty;
            XElement dirNode = xml.Element(tagName);
            if (dirNode != null)
            {
                result = dirNode.Value;
                DirectoryInfo dirInfo = new DirectoryInfo(result);
                if (!dirInfo.Exists)
                {
                    try
                    {
                        dirInfo.Create();
                    }
                    catch
                    {
                        result = string.Empty;
                    }
                }
            }
            if (result == string.Empty)
            {
                result = defaultDir;
            }
            return result;
        }

        /// <summary>
        /// Each missing element takes a default. Booleans go through bool.TryParse, so an
        /// unparseable value becomes false even for settings whose missing-element default is true,
        /// such as EnableTypeErrorFix and ShowGettingStarted.
        /// </summary>
        public override void FromXml(XElement xml)
        {
            base.FromXml(xml);

            XElement idElem = xml.Element(idXmlElement);
            if (idElem != null)
            {
                ID = idElem.Value;
            }
            else
            {
                ID = null;
            }

            // RecentList keeps its current value when the element is absent.
            XElement fileListXml = XMLHelper.GetElement("RecentFileList", xml);
            if (fileListXml != null)
            {
                RecentList = XMLHelper.BuildObject<RecentFileList>(fileListXml);
            }

            DocumentsDirectory = SetupDirectory(xml, documentsDirectoryXmlElement, NameManager.PelvetroDocumentsDirectory);

            ExportDirectory = SetupDirectory(xml, exportDirectoryXmlElement, NameManager.ExportDirectory);

            XElement sourceTypInfNode = xml.Element(defaultTypeInferencingXmlElement);
            if (sourceTypInfNode != null)
            {
                bool.TryParse(sourceTypInfNode.Value, out bool defaultTypInf);
                DefaultTypeInferencing = defaultTypInf;
            }
            else
            {
                DefaultTypeInferencing = false;
            }

            var fixTypeErrorsEnabledNode = xml.Element(fixTypeErrorsEnabledXmlElement);
            if (fixTypeErrorsEnabledNode != null)
            {
                bool.TryParse(fixTypeErrorsEnabledNode.Value, out bool fixTypeErrorsEnabled);
                EnableTypeErrorFix = fixTypeErrorsEnabled;
            }
            else
            {
                EnableTypeErrorFix = true;
            }

            XElement pelvetroLocXml = XMLHelper.GetElement("PelvetroLocationList", xml);
            if (pelvetroLocXml != null)
            {
                PelvetroLocations = XMLHelper.BuildObject<PelvetroLocationList>(pelvetroLocXml);
            }
            else
            {
                BuildDefaultLocations();
            }

            var showGettingStartedNode = xml.Element(showGettingStartedXmlElement);
            if (showGettingStartedNode != null)
            {
                bool.TryParse(showGettingStartedNode.Value, out bool showGettingStarted);
                ShowGettingStarted = showGettingStarted;
            }
            else
            {
                ShowGettingStarted = true;
            }
        }

        /// <summary>
        /// Writes the ID, recent list, non-empty directories, the three flags and the location list
        /// under the base element; directories left empty are omitted and read back as the
        /// NameManager defaults.
        /// </summary>
        public override XElement ToXml()
        {
            var result = base.ToXml();

            result.Add(new XElement(idXmlElement, ID));
            result.Add(RecentList.ToXml());
            
            //Add documents directory
            if (DocumentsDirectory.Length > 0)
            {
                result.Add(new XElement(documentsDirectoryXmlElement, DocumentsDirectory));
            }
            if (ExportDirectory.Length > 0)
            {
                result.Add(new XElement(exportDirectoryXmlElement, ExportDirectory));
            }

            result.Add(new XElement(defaultTypeInferencingXmlElement, DefaultTypeInferencing));

            // Add type error fix enabled
            result.Add(new XElement(fixTypeErrorsEnabledXmlElement, EnableTypeErrorFix));

            result.Add(PelvetroLocations.ToXml());

            result.Add(new XElement(showGettingStartedXmlElement, ShowGettingStarted));

            return result;
        }
    }
}
