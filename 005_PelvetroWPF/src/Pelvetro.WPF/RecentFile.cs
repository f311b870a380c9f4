/*
 * Represents one entry of the recent-files list: it wraps a SymFileInfo and adds a tooltip and XML
 * persistence. ToXml stores the file name as the element text and writes the OnlineDoc, Url and
 * Version attributes only when they differ from false or empty. FromXml reads them back and
 * restores those defaults for missing attributes, so a round trip rebuilds the same four values.
 */
using Pelvetro.Engine;
using System.Xml.Linq;

namespace Pelvetro.WPF
{
    public class RecentFile : XMLRegistered
    {
        public SymFileInfo FileInfo { get; private set; }

        public string FileName => FileInfo.FileName;
        public bool OnlineDoc => FileInfo.OnlineDoc;
        public string URL => FileInfo.URL;
        public string Version => FileInfo.Version;
        public string DisplayName => FileInfo.Title;

        /// <summary>
        /// Online documents show their URL; local ones show their file name.
        /// </summary>
        public string ToolTip
        {
            get
            {
                string toolTip = FileName;

                if (OnlineDoc)
                {
                    toolTip = URL;
                }

                return toolTip;
            }
        }

        /// <summary>
        /// Leaves FileInfo unset until FromXml assigns it, so the forwarding properties must not be
        /// read before then.
        /// </summary>
        public RecentFile()
        {

        }

        public RecentFile(SymFileInfo fileInfo)
        {
            FileInfo = fileInfo;
        }

        public RecentFile(string fileName)
        {
            FileInfo = new SymFileInfo(fileName, false, string.Empty);
        }

        public override XElement ToXml()
        {
            var element = base.ToXml();
            element.Value = FileName;

            if (OnlineDoc)
            {
                //If OnlineDoc is false, this doesn't need to be stored
                element.Add(new XAttribute("OnlineDoc", OnlineDoc));
            }
            if (URL != string.Empty)
            {
                //If URL is empty, this doesn't need to be stored
                element.Add(new XAttribute("Url", URL));
            }

            if (Version != string.Empty)
            {
                element.Add(new XAttribute("Version", Version));
            }

            return element;
        }

        public override void FromXml(XElement xml)
        {
            string fileName = xml.Value;

            var attr = xml.Attribute("OnlineDoc");
            bool onlineDoc = false;

            if (attr != null)
            {
                //If the OnlineDoc attribute doesn't exist, this is false
                onlineDoc = bool.Parse(attr.Value);
            }

            attr = xml.Attribute("Url");

            string url = string.Empty;
            if (attr != null)
            {
                url = attr.Value;
            }

            attr = xml.Attribute("Version");
            string version = string.Empty;

            if (attr != null)
            {
                version = attr.Value;
            }

            FileInfo = new SymFileInfo(fileName, onlineDoc, url, version);

        }

        public override string ToString()
        {
            return $"RecentFile: {DisplayName}";
        }
    }
}
