/*
 * Holds the file and exporter name for an export and round-trips them through XML on top of the
 * base XMLRegistered element. It also tracks whether either value has changed since the last
 * ClearChanged call. Changed starts true, so a new instance counts as modified until cleared.
 */
using System.Xml.Linq;
using System.IO;
namespace Pelvetro.Engine
{
    public class ExportModuleInfo : XMLRegistered
    {
        private const string exportFileXmlElement = "ExportFile";
        private const string exportNameXmlElement = "ExportName";
        private FileInfo exportFile = null;
        private string exporter = null;

        public FileInfo ExportFile
        {
            get { return exportFile; }
            set {
                // Compares by full path rather than by FileInfo reference. Assigning null, or
                // assigning when no file is set yet, always flags a change even if nothing
                // differs.
                if (exportFile == null || value == null || value.FullName != exportFile.FullName)
                    Changed = true;
                exportFile = value;
            }
        }

        public string Exporter
        {
            get { return exporter; }
            set
            {
                // Same rule as ExportFile: assigning null, even over null, marks the object as
                // changed.
                if (exporter == null || value == null || value != exporter)
                    Changed = true;
                exporter = value;
            }
        }
        public bool Changed { get; private set; } = true;

        public void ClearChanged()
        { Changed = false; }
        public override XElement ToXml()
        {
            XElement retVal = base.ToXml();
            // Each element is written only when its value is set, and FromXml leaves a value
            // untouched when its element is missing.
            if (ExportFile != null)
                retVal.Add(new XElement(exportFileXmlElement, ExportFile.FullName));
            if (Exporter != null)
                retVal.Add(new XElement(exportNameXmlElement, exporter));
            return retVal;
        }

        public override void FromXml(XElement xml)
        {
            base.FromXml(xml);
            var xFile = xml.Element(exportFileXmlElement);
            if (xFile != null)
                ExportFile = new FileInfo(xFile.Value);
            var xExporter = xml.Element(exportNameXmlElement);
            // Assigned to the field, bypassing the setter, so unlike ExportFile above this does
            // not set Changed.
            if (xExporter != null)
                exporter = xExporter.Value;
        }
    }

}
