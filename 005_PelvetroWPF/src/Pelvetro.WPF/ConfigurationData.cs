/*
 * Holds the application's user settings and converts them to and from XML. LoadFromSetting reads
 * them from a string and Load reads them from a file, each through XMLHelper.BuildObject. When
 * nothing usable is read, both fall back to a fresh instance with default locations and a newly
 * generated ID, and both then append the fixed list of example files. ToXml writes back the stored
 * subset; ExampleFiles and DefaultReferences are never written and are rebuilt from
 * PublisherAddress on each load. Recent files feed the taskbar jump list, which is rebuilt on the
 * UI thread whenever the current file changes.
 */
using Pelvetro.DataController;
using Pelvetro.Engine;
using Pelvetro.VisualDisplay;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Shell;
using System.Xml.Linq;

namespace Pelvetro.WPF
{
    public class ConfigurationData : XMLRegistered, IConfigurationData
    {
        /// <summary>
        /// Element names shared by FromXml and ToXml. If one is renamed, settings saved under the
        /// old name are no longer found, and the reader applies that value's default.
        /// </summary>
        private const string idXmlElement = "ID";
        private const string documentsDirectoryXmlElement = "DocumentsDirectory";
        private const string screenConfigDirectoryXmlElement = "ScreenConfigDirectory";
        private const string exportDirectoryXmlElement = "ExportDirectory";
        private const string defaultTypeInferencingXmlElement = "DefaultTypeInferencing";
        private const string fixTypeErrorsEnabledXmlElement = "FixTypeErrorsEnabled";
        private const string showGettingStartedXmlElement = "ShowGettingStarted";
        private const string semanticScholarAddressXmlElement = "SemanticScholarAddress";
        private const string publisherAddressXmlElement = "PublisherAddress";

        /// <summary>
        /// The DontShowList element wraps one DontShow child for each key in DontShowMessages.
        /// </summary>
        private const string dontShowListXmlElement = "DontShowList";
        private const string dontShowXmlElement = "DontShow";

        /// <summary>
        /// FromXml never reads SaveLayout and ToXml never writes it, so it is false again after
        /// every load.
        /// </summary>
        public bool SaveLayout = false;
        /// <summary>
        /// A freshly constructed instance leaves ID null. The load fallbacks give it a new GUID
        /// string, and FromXml sets it to null when the ID element is absent.
        /// </summary>
        public string ID;

        /// <summary>
        /// Builds settings from an XML string rather than a file. An empty string skips parsing.
        /// Any exception while building is swallowed and control goes to the default path below,
        /// with no message box, unlike Load. A null configStr throws before the try, because Length
        /// is read on it.
        /// </summary>
        public static ConfigurationData LoadFromSetting(string configStr, IContentEditor controller)
        {
            ConfigurationData configuration = null;
            if (configStr.Length > 0)
            {
                try
                {
                    using StringReader reader = new StringReader(configStr);
                    // Only the document's first node is used, cast to an element.
                    configuration = XMLHelper.BuildObject<ConfigurationData>(XDocument.Load(reader).FirstNode as XElement);
                    // Default references are built after the settings are read, so they use the
                    // stored PublisherAddress rather than the field initializer's value.
                    configuration.BuildDefaultReferences();
                }
                catch
                {
                    // Clearing the result here sends any half-built object to the default path
                    // below.
                    configuration = null;
                }
            }

            if (configuration == null)
            {
                // the configuration file doesn't exist or didn't load correctly
                configuration = new ConfigurationData();
                // Order matters here: references and locations are built from PublisherAddress,
                // which on a fresh instance still holds its initializer value,
                // NameManager.LocationUrl.
                configuration.BuildDefaultReferences();
                configuration.BuildDefaultLocations();
                // A new instance never sets ID, so in this branch the test always passes. Every
                // fallback therefore creates a new GUID and reports a new-install event to the
                // controller.
                if (configuration.ID == null)
                {
                    configuration.ID = Guid.NewGuid().ToString();
                    string message = "New install - " + configuration.ID;
                    controller.SubmitEvent(message);
                }
            }

            // Runs after both paths, so the example URIs use the final PublisherAddress. A second
            // call on the same instance would list each example twice.
            configuration.BuildExampleFileList();

            return configuration;
        }

        /// <summary>
        /// Same flow as LoadFromSetting, but reads a file. A missing file goes quietly to the
        /// default path; a file that exists but fails to build shows a message box first.
        /// </summary>
        public static ConfigurationData Load(string fileName, IContentEditor controller)
        {
            ConfigurationData configuration = null;

            if (File.Exists(fileName))
            {
                try
                {
                    configuration = XMLHelper.BuildObject<ConfigurationData>(XDocument.Load(fileName).FirstNode as XElement);
                    configuration.BuildDefaultReferences();
                }
                catch
                {
                    // The catch does not reset configuration. It is still null when BuildObject
                    // threw, and that null is what routes control to the default path below.
                    MessageBox.Show($"The configuration file \"{fileName}\" did not load. An empty configuration file will be created.", "Configuration file error");
                }
            }

            if (configuration == null)
            {
                // the configuration file doesn't exist or didn't load correctly
                configuration = new ConfigurationData();
                configuration.BuildDefaultReferences();
                configuration.BuildDefaultLocations();
                if (configuration.ID == null)
                {
                    configuration.ID = Guid.NewGuid().ToString();
                    string message = "New install - " + configuration.ID;
                    controller.SubmitEvent(message);
                }
            }

            configuration.BuildExampleFileList();

            return configuration;
        }

        /// <summary>
        /// Recent-file history. FromXml replaces it completely when a RecentFileList element
        /// exists; otherwise this empty list is kept.
        /// </summary>
        public RecentFileList RecentList = new RecentFileList();
        public bool DefaultTypeInferencing { get; set; } = false;
        public bool ShowGettingStarted { get; set; } = true;
        public bool EnableTypeErrorFix { get; set; } = true;

        /// <summary>
        /// A fixed value; it is not read from or written to the settings XML.
        /// </summary>
        public long MaxCacheSize => 2000000L;

        /// <summary>
        /// Keys of messages the user chose to hide. FromXml adds to this set without clearing it,
        /// and because it is a set, duplicate DontShow entries collapse into one.
        /// </summary>
        public HashSet<string> DontShowMessages { get; } = new HashSet<string>();
        /// <summary>
        /// Chooses the folder a document dialog starts in. It uses the path of the current document
        /// in RecentList if there is one, else DocumentsDirectory. It falls back to
        /// DocumentsDirectory when the chosen path lies under the cached library directory, does
        /// not exist, or cannot be checked.
        /// </summary>
        public string InitialDocumentPath
        {
            get
            {
                string returnPath = DocumentsDirectory;

                if (RecentList.CurrentDocumentPath != null)
                {
                    returnPath = RecentList.CurrentDocumentPath.FullName;
                }

                // avoid the cached library directory if possible
                if (returnPath.Length > NameManager.CachedLibraryDirectory.Length)
                {
                    // Compares the path's leading characters with the cached directory, exactly.
                    // For example, with a cached directory C:\Cache and a path C:\Cache\Lib, the
                    // first eight characters match and DocumentsDirectory is returned.
                    string temp = returnPath.Substring(0, NameManager.CachedLibraryDirectory.Length);
                    if (NameManager.CachedLibraryDirectory == temp)
                    {
                        // this file is in the cached library directory
                        return DocumentsDirectory;
                    }
                }

                // An empty path skips the existence check and is returned unchanged.
                if (returnPath != string.Empty)
                {
                    try
                    {
                        // A path string that DirectoryInfo rejects is handled like a missing
                        // folder.
                        DirectoryInfo checkDirectory = new DirectoryInfo(returnPath);
                        if (!checkDirectory.Exists)
                        {
                            return DocumentsDirectory;
                        }
                    }
                    catch
                    {
                        return DocumentsDirectory;
                    }
                }

                return returnPath;
            }
        }

        /// <summary>
        /// Replaced by the built object when a PluginConfigurationData element is read, and always
        /// written back by ToXml.
        /// </summary>
        public PluginConfigurationData PluginConfigurationData = new PluginConfigurationData();
        /// <summary>
        /// The three directories start as NameManager defaults set in the constructor. FromXml
        /// replaces each one through SetupDirectory, and ToXml writes only those that are not
        /// empty.
        /// </summary>
        public string DocumentsDirectory = string.Empty;
        public string ScreenConfigDirectory = string.Empty;
        public string ExportDirectory = string.Empty;
        /// <summary>
        /// FromXml overrides this when its element is present, and ToXml always writes it back.
        /// </summary>
        public string SemanticScholarAddress = "https://api.semanticscholar.org/graph/v1";
        /// <summary>
        /// Base for every default library URI, document location URI and example file URI. These
        /// are formed by plain string concatenation, so this value must end with a separator for
        /// Libraries or Documents to become a path segment.
        /// </summary>
        public string PublisherAddress = NameManager.LocationUrl;

        /// <summary>
        /// Known locations for libraries and documents. A stored SymLocationList replaces this
        /// list; otherwise the default locations are appended to it.
        /// </summary>
        public SymLocationList PelvetroLocations { get; set; } = new SymLocationList();
        /// <summary>
        /// Never written to XML; each load path fills it through BuildExampleFileList.
        /// </summary>
        public List<SymFileInfo> ExampleFiles = new List<SymFileInfo>();
        public List<LibraryKey> DefaultReferences = new List<LibraryKey>();

        /// <summary>
        /// Only the three directories are set here. ID stays null and the lists stay empty until a
        /// load method fills them.
        /// </summary>
        public ConfigurationData()
        {
            DocumentsDirectory = NameManager.SymDocumentsDirectory;
            ScreenConfigDirectory = NameManager.SymScreenConfigDirectory;
            ExportDirectory = NameManager.ExportDirectory;
        }

        /// <summary>
        /// Clears the list first, so calling this again after PublisherAddress changes replaces the
        /// two default library references instead of duplicating them. new Uri throws
        /// UriFormatException if the joined string is not an absolute URI. Inside the load methods'
        /// try blocks, that exception sends control to the fallback path.
        /// </summary>
        private void BuildDefaultReferences()
        {
            DefaultReferences.Clear();
            DefaultReferences.Add(new LibraryKey()
            {
                RelativeFileName = "Math.eql",
                LocationUri = new Uri(PublisherAddress + "Libraries")
            });
            DefaultReferences.Add(new LibraryKey()
            {
                RelativeFileName = "TextFormatting.eql",
                LocationUri = new Uri(PublisherAddress + "Libraries")
            });
        }

        /// <summary>
        /// Appends without clearing: two public locations, for Libraries and Documents under
        /// PublisherAddress, and one local location named Local for the default documents folder.
        /// </summary>
        private void BuildDefaultLocations()
        {
            PelvetroLocations.Add(SymLocation.CreatePublicLocation("", PublisherAddress + "Libraries"));
            PelvetroLocations.Add(SymLocation.CreatePublicLocation("", PublisherAddress + "Documents"));
            PelvetroLocations.Add(SymLocation.CreateLocalLocation("Local", NameManager.SymDocumentsDirectory));
        }

        /// <summary>
        /// Appends fourteen fixed example documents, each located under PublisherAddress plus
        /// Documents. The list is not cleared first.
        /// </summary>
        private void BuildExampleFileList()
        {
            ExampleFiles.Add(new SymFileInfo("GettingStarted.equ", true, PublisherAddress + "Documents", ""));
            ExampleFiles.Add(new SymFileInfo("PelvetroCommands.equ", true, PublisherAddress + "Documents", ""));
            ExampleFiles.Add(new SymFileInfo("MathExamples.equ", true, PublisherAddress + "Documents", ""));
            ExampleFiles.Add(new SymFileInfo("TrigExamples.equ", true, PublisherAddress + "Documents", ""));
            ExampleFiles.Add(new SymFileInfo("CalcExamples.equ", true, PublisherAddress + "Documents", ""));
            ExampleFiles.Add(new SymFileInfo("LinearAlgebraExamples.equ", true, PublisherAddress + "Documents", ""));
            ExampleFiles.Add(new SymFileInfo("GraphAndImageExamples.equ", true, PublisherAddress + "Documents", ""));
            ExampleFiles.Add(new SymFileInfo("MatrixExamples.equ", true, PublisherAddress + "Documents", ""));
            ExampleFiles.Add(new SymFileInfo("VectorExamples.equ", true, PublisherAddress + "Documents", ""));
            ExampleFiles.Add(new SymFileInfo("LaTeXExamples.equ", true, PublisherAddress + "Documents", ""));
            ExampleFiles.Add(new SymFileInfo("HTMLExamples.equ", true, PublisherAddress + "Documents", ""));
            ExampleFiles.Add(new SymFileInfo("ReferenceExamples.equ", true, PublisherAddress + "Documents", ""));
            ExampleFiles.Add(new SymFileInfo("TensorExamples.equ", true, PublisherAddress + "Documents", ""));
            ExampleFiles.Add(new SymFileInfo("UnitsExamples.equ", true, PublisherAddress + "Documents", ""));
        }

        public LibraryIdentifier GetLibraryIdentifier(LibraryKey libraryId, LocationVersionList versions)
        {
            return PelvetroLocations.GetLibraryIdentifier(libraryId, versions);
        }
        /// <summary>
        /// Checks each stored version choice against the known locations, and corrects bad ones
        /// while reporting them. This is a lazy iterator: nothing is checked or changed until the
        /// caller enumerates it, and only entries reached so far are corrected. Callers must
        /// consume the whole sequence to apply every correction.
        /// </summary>
        public IEnumerable<IErrorMessage> ValidateVersions(LocationVersionList versions)
        {
            // The keys are copied to a list first, so Set and Remove below can change versions
            // while the loop runs.
            foreach (string nxtKey in versions.Keys.ToList())
            {
                LocationVersion location = versions.Get(nxtKey);

                SymLocation locationVersions = this.PelvetroLocations.GetLocation(nxtKey);
                if (locationVersions != null)
                {
                    // A choice that is not an integer is tested as version 0. For example, "abc"
                    // is tested as 0, and unless the location lists 0, it is reported and reset.
                    int testVersion = 0;
                    if (int.TryParse(location.SelectedVersion, out int intVer))
                    {
                        testVersion = intVer;
                    }

                    if (!locationVersions.Versions.Contains(testVersion))
                    {
                        string message = "The location \"{0}\" is set to version \"{1}\", but version \"{1}\" isn't in the list of versions for this location.";
                        message = string.Format(message, locationVersions.LocationName, location.SelectedVersion);
                        yield return new ErrorMessage(message);

                        // This runs only when the caller moves past the yielded error, and it
                        // replaces the choice with the location's LastVersion.
                        versions.Set(nxtKey, locationVersions.LastVersion);
                    }
                }
                else
                {
                    string message = "The location key \"{0}\" wasn't found. This setting has been removed.";
                    message = string.Format(message, nxtKey);
                    yield return new ErrorMessage(message);
                    // An unknown location key is dropped from the version choices entirely.
                    versions.Remove(nxtKey);
                }
            }
        }

        /// <summary>
        /// Records the file in the recent list, then rebuilds the jump list on the UI thread.
        /// Dispatcher.Invoke blocks until that work runs. With no WPF Application, only the recent
        /// list is updated. includeCurrent is false, so the current file gets no jump item of its
        /// own.
        /// </summary>
        public void SetCurrentFile(SymFileInfo fileInfo)
        {
            RecentList.SetCurrentFile(fileInfo);

            Application.Current?.Dispatcher.Invoke(new Action(() =>
            {
                UpdateJumpList(false);
            }));

        }

        /// <summary>
        /// Update the Jump List in the Taskbar 
        /// </summary>
        public static void UpdateJumpList(bool includeCurrent)
        {
            // With no running WPF Application there is no jump list to update, so the call does
            // nothing.
            if (Application.Current != null)
            {
                // Windows Task Bar (Jump List)
                JumpList jump = JumpList.GetJumpList(Application.Current);
                // The first call creates the list with the shell's own Recent and Frequent
                // categories turned off, so the custom Recent tasks built here are the only ones
                // shown.
                if (jump == null)
                {
                    // first time, create it
                    jump = new JumpList { ShowRecentCategory = false, ShowFrequentCategory = false };
                    BuildRecentJumpItems(jump, includeCurrent);

                    JumpList.SetJumpList(Application.Current, jump);
                }
                else
                {
                    // Later calls reuse the registered list: its items are cleared and rebuilt,
                    // and Apply pushes the change to the shell.
                    jump.JumpItems.Clear();
                    BuildRecentJumpItems(jump, includeCurrent);
                    jump.Apply();
                }
            }
        }

        /// <summary>
        /// Adds one JumpTask per recent file. Each task relaunches this executable with a quoted
        /// argument of the form f= plus the file name. Nothing is added unless the process path is
        /// known and UICommon.Configuration is a ConfigurationData. The optional current-file task
        /// is not counted, so the list holds at most thirteen tasks: the current one plus twelve
        /// from RecentList.Items.
        /// </summary>
        private static void BuildRecentJumpItems(JumpList jumpList, bool includeCurrent)
        {
            int recentCount = 0;
            if (Environment.ProcessPath is string processPath && UICommon.Configuration is ConfigurationData config)
            {
                if ((config.RecentList.CurrentFile is RecentFile current) && includeCurrent)
                {
                    JumpTask currentTask = new JumpTask
                    {
                        Title = current.DisplayName,
                        ApplicationPath = processPath,
                        Arguments = "\"f=" + current.FileInfo.FileName + "\"",
                        IconResourcePath = processPath,
                        IconResourceIndex = 0,
                        CustomCategory = "Recent"
                    };
                    jumpList.JumpItems.Add(currentTask);
                }

                foreach (RecentFile recent in config.RecentList.Items)
                {
                    JumpTask jumpTask = new()
                    {
                        Title = recent.DisplayName,
                        ApplicationPath = processPath,
                        Arguments = "\"f=" + recent.FileInfo.FileName + "\"",
                        IconResourcePath = processPath,
                        IconResourceIndex = 0,
                        CustomCategory = "Recent"
                    };

                    jumpList.JumpItems.Add(jumpTask);
                    ++recentCount;

                    // Caps recent entries at twelve. For example, with twenty recent files, the
                    // thirteenth and later ones are left out.
                    if (recentCount >= 12)
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the directory stored under tagName, creating it on disk when it does not exist.
        /// A missing element, or a creation that throws, yields defaultDir. A folder that already
        /// exists is returned unchanged.
        /// </summary>
        private static string SetupDirectory(XElement xml, string tagName, string defaultDir)
        {
            string returnValue = String.Empty;
            XElement element = xml.Element(tagName);
            if (element != null)
            {
                returnValue = element.Value;
                DirectoryInfo di = new DirectoryInfo(returnValue);
                if (!di.Exists)
                {
                    try
                    {
                        di.Create();
                    }
                    catch
                    {
                        returnValue = string.Empty;
                    }
                }
            }

            if (returnValue == string.Empty)
            {
                returnValue = defaultDir;
            }

            return returnValue;
        }

        /// <summary>
        /// Reads each setting from its element and falls back to a default when the element is
        /// absent or cannot be parsed. PublisherAddress is read before the location list, so the
        /// fallback BuildDefaultLocations uses the stored address.
        /// </summary>
        public override void FromXml(XElement xml)
        {
            base.FromXml(xml);

            // An absent ID element leaves ID null; this method never generates one.
            XElement idElement = xml.Element(idXmlElement);
            if (idElement != null)
            {
                ID = idElement.Value;
            }
            else
            {
                ID = null;
            }

            XElement recentElement = XMLHelper.GetElement("RecentFileList", xml);
            if (recentElement != null)
            {
                RecentList = XMLHelper.BuildObject<RecentFileList>(recentElement);
            }
            // Each directory goes through SetupDirectory, so reading settings can create folders
            // on disk.
            DocumentsDirectory = SetupDirectory(xml, documentsDirectoryXmlElement, NameManager.SymDocumentsDirectory);
            ScreenConfigDirectory = SetupDirectory(xml, screenConfigDirectoryXmlElement, NameManager.SymScreenConfigDirectory);
            ExportDirectory = SetupDirectory(xml, exportDirectoryXmlElement, NameManager.ExportDirectory);

            // The boolean settings accept whatever bool.TryParse accepts, which is true or false
            // in any letter case. Anything else restores the default shown in the else branch.
            XElement typeInferencingElement = xml.Element(defaultTypeInferencingXmlElement);
            if ((typeInferencingElement != null) && (bool.TryParse(typeInferencingElement.Value, out bool value)))
            {
                DefaultTypeInferencing = value;
            }
            else
            {
                DefaultTypeInferencing = false;
            }

            XElement enableTypeErrorFix = xml.Element(fixTypeErrorsEnabledXmlElement);
            if ((enableTypeErrorFix != null) && (bool.TryParse(enableTypeErrorFix.Value, out bool value2)))
            {
                EnableTypeErrorFix = value2;
            }
            else
            {
                EnableTypeErrorFix = true;
            }

            XElement publisherElement = xml.Element(publisherAddressXmlElement);
            if (publisherElement != null)
            {
                PublisherAddress = publisherElement.Value;
            }

            // A stored location list replaces the current one completely. Without one, the default
            // locations are appended.
            XElement locationListElement = XMLHelper.GetElement("SymLocationList", xml);
            if (locationListElement != null)
            {
                PelvetroLocations = XMLHelper.BuildObject<SymLocationList>(locationListElement);
            }
            else
            {
                BuildDefaultLocations();
            }

            XElement showIntroElement = xml.Element(showGettingStartedXmlElement);
            if ((showIntroElement != null) && (bool.TryParse(showIntroElement.Value, out bool value3)))
            {
                ShowGettingStarted = value3;
            }
            else
            {
                ShowGettingStarted = true;
            }

            // The text of each child becomes one hidden-message key; child element names are not
            // checked.
            XElement dontShowListElement = xml.Element(dontShowListXmlElement);
            if (dontShowListElement != null)
            {
                foreach (XElement dontShowElement in dontShowListElement.Elements())
                {
                    DontShowMessages.Add(dontShowElement.Value);
                }
            }

            XElement semanticScholarElement = xml.Element(semanticScholarAddressXmlElement);
            if (semanticScholarElement != null)
            {
                SemanticScholarAddress = semanticScholarElement.Value;
            }

            XElement pluginElement = XMLHelper.GetElement("PluginConfigurationData", xml);
            if (pluginElement != null)
            {
                PluginConfigurationData = XMLHelper.BuildObject<PluginConfigurationData>(pluginElement);
            }

        }

        /// <summary>
        /// Builds the element that FromXml reads back, in this order: base content, ID, the recent
        /// list, non-empty directories, flags, locations, hidden messages, both addresses and
        /// plugin settings. Elements are found by name when read, so this order is not required for
        /// reading.
        /// </summary>
        public override XElement ToXml()
        {
            XElement xml = base.ToXml();

            xml.Add(new XElement(idXmlElement, ID));
            xml.Add(RecentList.ToXml());

            // Empty directories are left out, so on reload SetupDirectory falls back to the
            // NameManager default.
            if (DocumentsDirectory.Length > 0)
            {
                xml.Add(new XElement(documentsDirectoryXmlElement, DocumentsDirectory));
            }

            if (ScreenConfigDirectory.Length > 0)
            {
                xml.Add(new XElement(screenConfigDirectoryXmlElement, ScreenConfigDirectory));
            }

            if (ExportDirectory.Length > 0)
            {
                xml.Add(new XElement(exportDirectoryXmlElement, ExportDirectory));
            }

            xml.Add(new XElement(defaultTypeInferencingXmlElement, DefaultTypeInferencing));
            xml.Add(new XElement(fixTypeErrorsEnabledXmlElement, EnableTypeErrorFix));
            xml.Add(PelvetroLocations.ToXml());
            xml.Add(new XElement(showGettingStartedXmlElement, ShowGettingStarted));

            // The wrapper is written only when at least one message is hidden; FromXml treats a
            // missing wrapper as an empty list.
            if (DontShowMessages.Count > 0)
            {
                XElement dontShowList = new XElement(dontShowListXmlElement);
                foreach (string nxtShouldCheck in DontShowMessages)
                {
                    dontShowList.Add(new XElement(dontShowXmlElement, nxtShouldCheck));
                }
                xml.Add(dontShowList);
            }

            xml.Add(new XElement(semanticScholarAddressXmlElement, SemanticScholarAddress));
            xml.Add(new XElement(publisherAddressXmlElement, PublisherAddress));

            xml.Add(PluginConfigurationData.ToXml());

            return xml;
        }
    }
}
