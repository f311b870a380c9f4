/*
 * Reads, validates, builds and writes SymList.xml, whose SymList root carries a name attribute and
 * holds Version elements with integer ids. A list is loaded from a local file, from the Published
 * subfolder of a file URI, or by HTTP download. Problems are recorded in Error and leave
 * SymListXML null rather than throwing, but exceptions from XElement.Load are not caught.
 * UpdateSymList needs SymListXML set by Initialize or a successful load, and Save writes it out.
 * VerifyConsistency compares a local copy with a public one, version by version.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Pelvetro.WPF
{
    public class SymList
    {
        public const string SymListFileName = "SymList.xml";
        public string? Error { get; private set; }
        public XElement? SymListXML { get; private set; }
        public string? LocationName { get; private set; }

        public int LastVersion
        {
            get
            {
                // Starts at 0, so an empty list, or one whose ids are all negative, gives 0; ids
                // 3, 7 and 5 give 7.
                int lastVersion = 0;

                foreach (var version in Versions)
                {
                    if (version > lastVersion)
                    {
                        lastVersion = version;
                    }
                }

                return lastVersion;
            }
        }

        public IEnumerable<int> Versions
        {
            get
            {
                if (SymListXML != null)
                {
                    // Only direct Version children whose id parses as an int are yielded; others
                    // are skipped without error.
                    foreach (var versionElement in SymListXML.Elements("Version"))
                    {
                        var attr = versionElement.Attribute("id");
                        if (attr != null)
                        {
                            if (int.TryParse(attr.Value, out int version))
                            {
                                yield return version;
                            }
                        }
                    }
                }
            }
        }

        public Uri? Uri { get; private set; }

        /// <summary>
        /// Every public Version must exist locally with the exact same date text, the same id, and
        /// the same counts of child elements and attributes. Extra local versions are allowed, and
        /// a public list with no children passes.
        /// </summary>
        internal static bool VerifyConsistency(SymList symListLocal, SymList symListPublic)
        {
            if (symListLocal == null || symListPublic == null)
            {
                return false;
            }

            if (symListLocal.Error != null || symListPublic.Error != null)
            {
                return false;
            }

            // The null-forgiving access relies on a null Error, which the constructors and
            // Initialize leave only when SymListXML is set.
            foreach (var publicVersion in symListPublic.SymListXML!.Elements())
            {
                if (publicVersion.Name != "Version")
                {
                    return false;
                }

                var dateAttr = publicVersion.Attribute("date");
                if (dateAttr == null)
                {
                    return false;
                }

                string dateValue = dateAttr.Value;
                // Versions are paired by date string rather than id, so a local entry with the
                // same id but a different date counts as missing.
                var localVersion = symListLocal.SymListXML!.Elements().FirstOrDefault(nxt => GetDateAttr(nxt) == dateValue);

                if (localVersion == null)
                {
                    return false;
                }

                if (localVersion.Name != "Version")
                {
                    return false;
                }

                // A missing id on either side also fails the check.
                if (!SameXMLAttribute(localVersion, publicVersion, "id"))
                {
                    return false;
                }

                if (!SameXML(publicVersion, localVersion))
                {
                    return false;
                }
            }

            return true;
        }

        private static bool SameXMLAttribute(XElement xml1, XElement xml2, string attrName)
        {
            var attr1 = xml1.Attribute(attrName);
            var attr2 = xml2.Attribute(attrName);

            if (attr1 == null || attr2 == null)
            {
                return false;
            }

            return attr1.Value == attr2.Value;
        }

        /// <summary>
        /// Compares names plus counts only; attribute values other than id and date, and child
        /// contents, are not compared.
        /// </summary>
        private static bool SameXML(XElement version1, XElement version2)
        {
            if (version1.Name != version2.Name)
            {
                return false;
            }

            if (!SameXMLElements(version1, version2))
            {
                return false;
            }

            if (!SameXMLAttributes(version1, version2))
            {
                return false;
            }

            return true;
        }

        private static bool SameXMLAttributes(XElement version1, XElement version2)
        {
            return version1.Attributes().Count() == version2.Attributes().Count();
        }

        private static bool SameXMLElements(XElement version1, XElement version2)
        {
            return version1.Elements().Count() == version2.Elements().Count();
        }

        private static string? GetDateAttr(XElement verElement)
        {
            return verElement.Attribute("date")?.Value;
        }

        public SymList(FileInfo symListFile)
        {
            if (!symListFile.Exists)
            {
                Error = $"The file {symListFile.FullName} doesn't exist.";
                return;
            }

            // XElement.Load throws on unreadable or malformed XML, and that exception reaches the
            // caller.
            SymListXML = XElement.Load(symListFile.FullName);
            if (!ParseSymListXML())
            {
                Error = "The SymList.xml file is invalid";
                SymListXML = null;
            }
        }

        public SymList(Uri uri)
        {
            if (uri.Scheme == "file")
            {
                // A file URI names a folder, and the list is read from that folder's Published
                // subfolder.
                var symListFile = new FileInfo(Path.Combine(uri.LocalPath, "Published", SymListFileName));
                SetupFile(symListFile);
            }
            else
            {
                Setup(uri);
            }
        }

        private void SetupFile(FileInfo symListFile)
        {
            if (!symListFile.Exists)
            {
                Error = $"The file {symListFile.FullName} doesn't exist.";
                return;
            }

            SymListXML = XElement.Load(symListFile.FullName);
            if (!ParseSymListXML())
            {
                Error = "The SymList.xml file is invalid";
                SymListXML = null;
            }
        }

        private void Setup(Uri siteUri)
        {
            if (siteUri != null)
            {
                Uri = siteUri;
                // Example: a site path of /lib becomes /lib/SymList.xml, while host, port and
                // query stay as given.
                var symListUri = BuildSymListUri(Uri);
                //If the file does not parse, it is invalid, but we might not need this information and only redirect to the web page
                SymListXML = GetXMLFile(symListUri);

                if (SymListXML != null)
                {
                    if (!ParseSymListXML())
                    {
                        Error = $"The SymList.xml file at {siteUri.AbsoluteUri} is invalid.";
                        SymListXML = null;
                    }
                }
                else
                {
                    // Overwrites any more detailed message that GetXMLFile stored in Error.
                    Error = $"A SymList.xml file could not be downloaded from {siteUri.AbsoluteUri}.";
                    SymListXML = null;
                    return;
                }
            }
            else
            {
                Error = $"Invalid URL: {siteUri.AbsoluteUri}";
            }
        }

        public void Initialize(string locationName)
        {
            // Clears any earlier load error and replaces whatever list was loaded with an empty
            // root. This must therefore come before UpdateSymList when no valid file was read.
            Error = null;

            SymListXML = new XElement("SymList");
            SymListXML.Add(new XAttribute("name", locationName));
        }

        public void UpdateSymList(List<PublishedFile> includedFiles, string version, string zipFileName)
        {
            if (SymListXML == null)
            {
                throw new Exception("SymListXML can't be null");
            }

            bool exists = false;

            foreach (var versionElement in SymListXML.Elements("Version"))
            {
                var attr = versionElement.Attribute("id");
                if (attr != null && attr.Value == version)
                {
                    exists = true;
                }
            }

            // A new Version element is appended on every call, after any existing ones.
            var lastVersion = new XElement("Version");
            lastVersion.Add(new XAttribute("id", version));

            lastVersion.Add(new XAttribute("fileName", zipFileName));
            // The date is stored as text, and VerifyConsistency later matches versions by this
            // exact text.
            lastVersion.Add(new XAttribute("date", DateTime.Now));

            foreach (var file in includedFiles)
            {
                // DLLs are left out. Every other file goes to BuildFileXML, which accepts only
                // .eql and .equ and throws for anything else.
                if (file.Info.Extension != ".dll")
                {
                    lastVersion.Add(BuildFileXML(file));
                }
            }

            SymListXML.Add(lastVersion);
        }

        public void Save(string fileName)
        {
            if (SymListXML != null)
            {
                var file = new FileInfo(fileName);
                // Creates the target folder if needed; nothing is written when there is no list.
                if (!file.Directory.Exists)
                {
                    file.Directory.Create();
                }
                SymListXML.Save(fileName);
            }
        }

        internal string GetZipFileName(string version)
        {
            string fileName = "";
            // If several Version elements share the id, the last one's fileName wins; no match
            // gives an empty string.
            foreach (var versionElement in SymListXML.Elements("Version"))
            {
                var attr = versionElement.Attribute("id");
                if (attr != null && attr.Value == version)
                {
                    var zipAttr = versionElement.Attribute("fileName");
                    if (zipAttr != null)
                    {
                        fileName = zipAttr.Value;
                    }
                }
            }

            return fileName;
        }

        private static Uri BuildSymListUri(Uri uri)
        {
            var symUri = new UriBuilder(uri);
            symUri.Path = symUri.Path + "/SymList.xml";
            return symUri.Uri;
        }

        private XElement? GetXMLFile(Uri symUri)
        {
            XElement? symListXML = null;
            try
            {
                // Running the async download on a thread-pool thread keeps its continuations off
                // the caller's synchronization context, so blocking on Wait from the UI thread
                // does not deadlock.
                var task = Task.Run(() => HTTPComm.DownloadXMLAsync(symUri));
                task.Wait();
                symListXML = task.Result;

                if (symListXML == null)
                {
                    Error = $"The file {symUri.AbsoluteUri} could not be downloaded";
                }
            }
            catch (Exception ex)
            {
                // Wait wraps failures in an AggregateException, so this is that wrapper's message.
                Error = ex.Message;
            }

            return symListXML;
        }

        private bool ParseSymListXML()
        {
            // The root must be SymList, named, and hold only Version children with integer ids;
            // the first failure sets Error and returns false.
            if (SymListXML.Name != "SymList")
            {
                Error = $"Invalid element in SymList.xml. Expected SymList element rather than {SymListXML.Name}";
                return false;
            }

            // The name is read only when no earlier error is recorded; a missing name fails the
            // parse and leaves LocationName unset.
            if (Error == null)
            {
                var attribute = SymListXML.Attribute("name");
                if (attribute != null)
                {
                    this.LocationName = attribute.Value;
                }
                else
                {
                    Error = "SymList element: name attribute is missing";
                    return false;
                }
            }

            foreach (var element in SymListXML.Elements())
            {
                if (element.Name != "Version")
                {
                    Error = $"Invalid element in SymList.xml. Expected Version element rather than {element.Name}";
                    return false;
                }

                var attr = element.Attribute("id");
                if (attr == null)
                {
                    Error = $"Invalid version number. The id attribute on the Version element is missing.";
                    return false;
                }

                string version = attr.Value;

                if (!int.TryParse(version, out int versionNum))
                {
                    Error = $"Invalid version number in SymList.xml. Version = {version} isn't valid, versions have to be integers";
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Builds the SymList element for a published .eql or .equ file
        /// </summary>
        /// <param name="file">Published file</param>
        /// <returns>The XML element in SymList</returns>
        private static XElement BuildFileXML(PublishedFile file)
        {
            // Both element kinds carry the same two attributes: name from file.Info.Name and
            // fileName from the file's relative path.
            if (file.Info.Extension == ".eql")
            {
                var lib = new XElement("Library");
                lib.Add(new XAttribute("name", file.Info.Name));
                lib.Add(new XAttribute("fileName", file.RelativePath));

                return lib;
            }
            else if (file.Info.Extension == ".equ")
            {
                var doc = new XElement("Document");
                doc.Add(new XAttribute("name", file.Info.Name));
                doc.Add(new XAttribute("fileName", file.RelativePath));

                return doc;
            }
            throw new NotImplementedException("Only .eql files and .equ files should be added to the XML");
        }
    }
}
