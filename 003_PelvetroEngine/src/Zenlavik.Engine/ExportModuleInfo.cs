/*
 * Holds an export target file and exporter name and tracks whether either has changed. Both are
 * read and written as XML child elements next to the base element's content.
 */
using System.IO;
using System.Xml.Linq;

namespace Zenlavik.Engine
{
  public class ExportModuleInfo : XMLRegistered
  {
    const string exportFileXmlElement = "ExportFile";
    const string exportNameXmlElement = "ExportName";

    private FileInfo exportFile;
    private string exporter;

    /// <summary>
    /// Starts true, so a new instance counts as changed until ClearChanged is called.
    /// </summary>
    public bool Changed { get; private set; } = true;

    public FileInfo ExportFile
    {
      get { return exportFile; }
      set
      {
        // Files are compared by full path. Setting null, or setting any value while the file is
        // null, marks a change, even from null to null.
        if (exportFile == null || value == null || value.FullName != exportFile.FullName)
        {
          Changed = true;
        }

        exportFile = value;
      }
    }

    public string Exporter
    {
      get { return exporter; }
      set
      {
        if (exporter == null || value == null || value != exporter)
        {
          Changed = true;
        }

        exporter = value;
      }
    }

    public void ClearChanged()
    {
      Changed = false;
    }

    public override XElement ToXml()
    {
      var element = base.ToXml();

      if (ExportFile != null)
      {
        element.Add(new XElement(exportFileXmlElement, ExportFile.FullName));
      }

      if (Exporter != null)
      {
        element.Add(new XElement(exportNameXmlElement, exporter));
      }

      return element;
    }

    public override void FromXml(XElement xml)
    {
      base.FromXml(xml);

      var exportFileXml = xml.Element(exportFileXmlElement);
      if (exportFileXml != null)
      {
        // Goes through the ExportFile setter, so loading a path marks Changed, while the exporter
        // below is set through its field and does not.
        ExportFile = new FileInfo(exportFileXml.Value);
      }

      var exporterXml = xml.Element(exportNameXmlElement);
      if (exporterXml != null)
      {
        exporter = exporterXml.Value;
      }
    }
  }
}
