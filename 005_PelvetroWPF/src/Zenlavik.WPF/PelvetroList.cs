using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Zenlavik.WPF
{
    /// <summary>
    /// Reads and builds the PelvetroList.xml that lists published versions. Load and download
    /// failures are reported through Error, not thrown, apart from what XElement.Load itself
    /// throws.
    /// </summary>
    public class PelvetroList
    {
        public const string PelvetroListFileName = "PelvetroList.xml";

        public string Error { get; private set; }

        public XElement PelvetroListXML { get; private set; }

        public string LocationName { get; private set; }

        /// <summary>
        /// Never below 0: with no versions, or only negative ids, the result is 0.
        /// </summary>
        public int LastVersion
        {
            get
            {
                int version = 0;
                foreach (var newVersion in Versions)
                {
                    if (newVersion > version)
                        version = newVersion;
                }

                return version;
            }
        }

        /// <summary>
        /// Evaluated again on every enumeration. Version elements without an integer id are
        /// skipped, and a null PelvetroListXML yields nothing.
        /// </summary>
        public IEnumerable<int> Versions
        {
            get
            {
                if (PelvetroListXML != null)
                {
                    foreach (var version in PelvetroListXML.Elements("Version"))
                    {
                        var id = version.Attribute("id");
                        if (id != null && int.TryParse(id.Value, out int vernum))
                        {
                            yield return vernum;
                        }
                    }
                }
            }
        }

        public Uri Uri { get; private set; }

        /// <summary>
        /// Creates a new PelvetroList object based on the FileInfo located at the
        /// param pelvetroListFile location.
        /// 
        /// To determine sucess or failure to load this file and make it valid,
        /// check the Error property for null ( sucess ) or not null ( failure ).
        /// 
        /// </summary>
        /// <param name="pelvetroListFile"></param>
        public PelvetroList(FileInfo pelvetroListFile)
        {
            if(!pelvetroListFile.Exists)
            {
                Error = string.Format("The file {0} doesn't exist.", pelvetroListFile.FullName);
                return;
            }

            PelvetroListXML = XElement.Load(pelvetroListFile.FullName);
            if(ParsePelvetroListXML() == false)
            {
                Error = "The PelvetroList.xml file is invalid";
                // Clearing the XML on failure makes Versions empty and LastVersion 0.
                PelvetroListXML = null;
            }
        }

        public PelvetroList(Uri uri)
        {
            if (uri.Scheme == "file")
            {
                var notationFile = new FileInfo(Path.Combine(uri.LocalPath, @"Published", PelvetroListFileName));
                SetupFile(notationFile);
            }
            else Setup(uri);
        }

        private void SetupFile(FileInfo pelvetroListFile)
        {
            if (!pelvetroListFile.Exists)
            {
                Error = string.Format("The file {0} doesn't exist.", pelvetroListFile.FullName);
                return;
            }

            PelvetroListXML = XElement.Load(pelvetroListFile.FullName);
            if (ParsePelvetroListXML() == false)
            {
                Error = "The PelvetroList.xml file is invalid";
                PelvetroListXML = null;
            }
        }

        private void Setup(Uri siteUri)
        {
            if (siteUri != null)
            {
                Uri = siteUri;

                var pelvetroUri = BuildPelvetroListUri(Uri);
                PelvetroListXML = GetXMLFile(pelvetroUri);
                if (PelvetroListXML != null)
                {
                    if(ParsePelvetroListXML() == false)
                    {
                        Error = string.Format("The PelvetroList.xml file at {0} is invalid.", siteUri.AbsoluteUri);
                        PelvetroListXML = null;
                    }
                }
                else
                {
                    // GetXMLFile may already have set Error; this message replaces it.
                    Error = string.Format("A PelvetroList.xml file could not be downloaded from {0}.", siteUri.AbsoluteUri);
                    PelvetroListXML = null;
                }
            }
            else Error = string.Format("Invalid URL: {0}", siteUri.AbsoluteUri);
        }

        /// <summary>
        /// Set this PelvetroList object to a new list with the location of locationName.
        /// This sets up the new version 1 PelvetroList object.
        /// </summary>
        /// <param name="locationName"></param>
        public void Initialize(string locationName)
        {
            Error = null;
            // Replaces any loaded content and clears Error. The new list has no Version elements,
            // so LastVersion is 0.
            PelvetroListXML = new XElement("PelvetroList");
            PelvetroListXML.Add(new XAttribute("name", locationName));
        }

        /// <summary>
        /// Adds an element version element to the PelvetroList with the details
        /// of the network published files contained in the network version of the
        /// locaiton represented by this PelvetroList object.
        /// </summary>
        /// <param name="includedFiles"></param>
        /// <param name="version"></param>
        /// <param name="zipFileName"></param>
        public void UpdatePelvetroList(List<PublishedFile> includedFiles, string version, string zipFileName)
        {
            if (PelvetroListXML == null) throw new Exception("PelvetroListXML can't be null");

            bool versionExists = false;
            foreach (var element in PelvetroListXML.Elements("Version"))
            {
                var idatt = element.Attribute("id");
                if (idatt != null && idatt.Value == version)
                {
                    versionExists = true;
                }
            }

            // A version id that is already present still gets a new element. GetZipFileName then
            // returns the file name of the last one.
            var versionElem = new XElement("Version");
            versionElem.Add(new XAttribute("id", version));
            versionElem.Add(new XAttribute("fileName", zipFileName));
            // This date text is what VerifyConsistency uses to pair local and public versions.
            versionElem.Add(new XAttribute("date", DateTime.Now));
            // BuildFileXML throws for an unsupported extension. versionElem is attached only after
            // this loop, so the list is then left unchanged.
            foreach (var file in includedFiles)
            {
                versionElem.Add(BuildFileXML(file));
            }
            PelvetroListXML.Add(versionElem);   

        }

        /// <summary>
        /// Save the contents of PelvetroList to a file located at fileName.
        /// </summary>
        /// <param name="fileName"></param>
        public void Save(string fileName)
        {
            // Does nothing when no XML is loaded. A missing target directory is created before
            // saving.
            if (PelvetroListXML != null)
            {
                var dirInfo = new FileInfo(fileName);
                if (!dirInfo.Directory.Exists)
                {
                    dirInfo.Directory.Create();
                }
                PelvetroListXML.Save(fileName);
            }
        }

        /// <summary>
        /// Searches this PelvetroList for a Version with an id attribute equal to version. 
        /// Once located, it returns the Zip File Name associated with that version.
        /// An empty string if this version doesn't exist.
        /// </summary>
        /// <param name="version"></param>
        /// <returns></returns>
        internal string GetZipFileName(string version)
        {
            // Requires PelvetroListXML to be non-null. When several versions match, the last one's
            // fileName wins; a match without fileName keeps the earlier value.
            string zipFile = "";

            foreach (var element in PelvetroListXML.Elements("Version"))
            {
                var idatt = element.Attribute("id");
                if (idatt != null && idatt.Value == version)
                {
                    var fileName = element.Attribute("fileName");
                    if(fileName != null)
                    {
                        zipFile = fileName.Value;
                    }
                }
            }

            return zipFile;
        }

        private Uri BuildPelvetroListUri(Uri uri)
        {
            var builder = new UriBuilder(uri);
            // Appends the file name to the path, e.g. /pub becomes /pub/PelvetroList.xml. Host and
            // query are kept.
            builder.Path = builder.Path + "/" + PelvetroListFileName;

            return builder.Uri;
        }

        /// <summary>
        /// Does not throw: on failure it returns null and leaves the reason in Error.
        /// </summary>
        private XElement GetXMLFile(Uri pelvetroUri)
        {
            XElement xml = null;
            try
            {
                xml = HTTPComm.DownloadXML(pelvetroUri);
                if (xml == null)
                {
                    Error = string.Format("The file {0} could not be downloaded", pelvetroUri.AbsoluteUri);
                }
            }
            catch (Exception e)
            {
                Error = e.Message;
            }
            return xml;
        }


        /// <summary>
        /// The root must be PelvetroList with a name attribute, and every child a Version with an
        /// integer id. The first violation sets Error and returns false. Duplicate ids are not
        /// rejected.
        /// </summary>
        private bool ParsePelvetroListXML()
        {
            if (PelvetroListXML.Name != "PelvetroList")
            {
                Error = $"Invalid element in {PelvetroListFileName}. Expected PelvetroList element rather than {PelvetroListXML.Name}";
                return false;
            }

            if (Error == null)
            {
                var nameAtt = PelvetroListXML.Attribute("name");
                if (nameAtt != null)
                {
                    LocationName = nameAtt.Value;
                }
                else
                {
                    Error = "PelvetroList element: name attribute is missing";
                    return false;
                }
            }

            foreach (var node in PelvetroListXML.Elements())
            {
                if (node.Name != "Version")
                {
                    Error = $"Invalid element in {PelvetroListFileName}. Expected Version element rather than {node.Name}";
                    return false;
                }

                var idNode = node.Attribute("id");
                if (idNode == null)
                {
                    Error = $"Invalid version number. The id attribute on the Version element is missing.";
                    return false;
                }

                var version = idNode.Value;
                if (!int.TryParse(version, out int result))
                {
                    Error = $"Invalid version number in {PelvetroListFileName}. Version = {version} isn't valid, versions have to be integers";
                    return false;
                }
            }

            return true;
        }

        private XElement BuildFileXML(PublishedFile file)
        {
            // The comparison is case-sensitive and includes the dot, so ".EQL" falls through to
            // the exception.
            if (file.Info.Extension == ".eql")
            {
                var elem = new XElement("Library");
                elem.Add(new XAttribute("name", file.Info.Name));
                elem.Add(new XAttribute("fileName", file.RelativePath));
                return elem;
            }
            if(file.Info.Extension == ".equ")
            {
                var elem = new XElement("Document");
                elem.Add(new XAttribute("name", file.Info.Name));
                elem.Add(new XAttribute("fileName", @file.RelativePath));
                return elem;
            }

            throw new NotImplementedException();
        }

        /// <summary>
        /// compares the equality of two XML files.
        /// can return false even if the two XML files are syntactically exactly equivalent,
        /// this method simply checks if the major parts are the same.
        /// </summary>
        /// <param name="version1"></param>
        /// <param name="version2"></param>
        /// <returns></returns>
        private static bool SameXML(XElement version1, XElement version2)
        {
            // Only the names and the counts of child elements and attributes are compared, not
            // their values. The caller checks id separately.
            if (version1.Name != version2.Name)
                return false;
            if (!SameXMLElements(version1, version2))
                return false;
            if (!SameXMLAttributes(version1, version2))
                return false;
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

        private static string GetDateAttr(XElement verElement)
        {
            var xle = verElement.Attribute("date");
            return xle?.Value;
        }

        private static bool SameXMLAttribute(XElement xml1, XElement xml2, string attrName)
        {
            var xml1att = xml1.Attribute(attrName);
            var xml2att = xml2.Attribute(attrName);
            // A missing attribute on either side counts as a difference, even when both sides lack
            // it.
            if (xml1att == null || xml2att == null)
                return false;
            return xml1att.Value == xml2att.Value;
        }

        /// <summary>
        /// The XML file at pelvetroListPublic represents the state at the publish destination.
        /// pelvetroListLocal represents the local state waiting to be published to the destination location.
        ///
        /// Consider that the contents of pelvetroListPublic are assumed to be correct and consistent.
        ///
        /// The destination location may have new versions beyond the versions in pelvetroListLocal, 
        /// this is considered OK.
        /// 
        /// </summary>
        /// <param name="pelvetroListLocal"></param>
        /// <param name="pelvetroListPublic"></param>
        /// <returns></returns>
        internal static bool VerifyConsistency(PelvetroList pelvetroListLocal, PelvetroList pelvetroListPublic)
        {
            // Every public element must be a Version with a date, paired with a local Version that
            // has the same date, the same id and the same counts. Local versions absent from the
            // public list are allowed, and an empty public list passes.
            if (pelvetroListLocal == null || pelvetroListPublic == null)
                return false;

            if (pelvetroListLocal.Error != null || pelvetroListPublic.Error != null)
                return false;


            var pubs = pelvetroListPublic.PelvetroListXML.Elements();
            foreach (var pubnxt in pubs)
            {
                if (pubnxt.Name != "Version")
                    return false;

                var pubnxtDateAttr = pubnxt.Attribute("date");
                if (pubnxtDateAttr != null)
                {
                    string pnxtAttr = pubnxtDateAttr.Value;
                    // Pairs by the date string. The first local element with that date is used,
                    // and local elements without a date never match.
                    var locnxt = pelvetroListLocal.PelvetroListXML.Elements().FirstOrDefault(nxt => GetDateAttr(nxt) == pnxtAttr);
                    if (locnxt == null)
                        return false;

                    if (locnxt.Name != "Version")
                        return false;

                    if (!SameXMLAttribute(locnxt, pubnxt, "id"))
                        return false;

                    if (!SameXML(pubnxt, locnxt))
                        return false;
                }
                else return false;
            }

            return true;
        }
    }
}
