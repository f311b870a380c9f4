/*
 * Wraps a file's info for the recent-files list, exposing its name, online flag, URL, version and
 * title. It serialises to an XML element whose text is the file name. Attributes are written only
 * when they differ from their defaults, and FromXml restores those defaults when they are absent.
 */
using Zenlavik.Engine;
using System;
using System.Xml.Linq;

namespace Zenlavik.WPF
{
    public class RecentFile : XMLRegistered
    {
        /// <summary>
        /// Null after the parameterless constructor until FromXml runs; every getter below reads
        /// through it.
        /// </summary>
        public SymFileInfo FileInfo { get; private set; }

        public string FileName
        {
            get
            {
                return FileInfo.FileName;
            }
        }

        public bool OnlineDoc
        {
            get
            {
                return FileInfo.OnlineDoc;
            }
        }

        public string URL
        {

            get
            {
                return FileInfo.URL;
            }
        }

        public string Version
        {
            get
            {
                return FileInfo.Version;
            }
        }

        public string DisplayName
        {
            get
            {
                return FileInfo.Title;
            }
        }

        /// <summary>
        /// Online documents show their URL, local ones their file name.
        /// </summary>
        public string ToolTip
        {
            get
            {
                string result = FileName;
                if (OnlineDoc)
                {
                    result = URL;
                }
                return result;
            }
        }

        public RecentFile()
        {
        }

        public RecentFile(SymFileInfo fileInfo)
        {
            FileInfo = fileInfo;
        }

        /// <summary>
        /// Local file with no URL and an empty version.
        /// </summary>
        public RecentFile(string fileName)
        {
            FileInfo = new SymFileInfo(fileName, false, String.Empty, "");
        }

        public override XElement ToXml()
        {
            XElement result = base.ToXml();

            result.Value = FileName;
            if (OnlineDoc)
            {
                result.Add(new XAttribute("OnlineDoc", OnlineDoc));
            }
            if (URL != String.Empty)
            {
                result.Add(new XAttribute("Url", URL));
            }
            if (Version != String.Empty)
            {
                result.Add(new XAttribute("Version", Version));
            }
            return result;
        }

        /// <summary>
        /// Boolean.Parse accepts the "true" written by ToXml in any case but throws on other text,
        /// so a malformed OnlineDoc attribute fails the load.
        /// </summary>
        public override void FromXml(XElement xml)
        {
            string fileName = xml.Value;
            XAttribute onlneAttr = xml.Attribute("OnlineDoc");
            bool onlineDoc = false;
            if (onlneAttr != null)
            {
                onlineDoc = Boolean.Parse(onlneAttr.Value);
            }
            XAttribute urlAttr = xml.Attribute("Url");
            string url = String.Empty;
            if (urlAttr != null)
            {
                url = urlAttr.Value;
            }
            XAttribute versionAttr = xml.Attribute("Version");
            string version = String.Empty;
            if (versionAttr != null)
            {
                version = versionAttr.Value;
            }
            FileInfo = new SymFileInfo(fileName, onlineDoc, url, version);
        }

        public override string ToString()
        {
            return string.Format("RecentFile: {0}", DisplayName);
        }
    }
}
