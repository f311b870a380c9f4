/*
 * Holds the settings of one document: a version string, notation name IDs for object, unit-test
 * and document modules, the names of the chosen copy exporter and paste importer, a location
 * version list, and page margins. GetExporters and GetImporters run an engine function through
 * MathContext and turn its result into names, and the default name is added whenever the result
 * did not already produce it. FromXml and ToXml round-trip these fields. Each notation ID is
 * stored as a serialized Member element renamed to its own fixed element name.
 */
#region Using Directives

using System.Collections.Generic;
using Zenlavik.Engine;
using Zenlavik.Engine.Moments;
using System.Xml.Linq;

#endregion Using Directives

namespace Zenlavik.VisualDisplay
{
  public class DocumentSettings : XMLRegistered
  {
    #region Public Fields
    public string DocumentVersion;
    public int ObjectModuleNotationID;
    public int UnitTestModuleNotationID;
    public int DocumentModuleNotationID;
    public string CopyExporter;
    public string PasteImporter;
    public LocationVersionList Versions = new LocationVersionList();
    #endregion Public Fields

    #region Construction
    public DocumentSettings()
    {
      DocumentVersion = "1";
      ObjectModuleNotationID = NamesNotation.Standard;
      UnitTestModuleNotationID = NamesNotation.Standard;
      DocumentModuleNotationID = NamesNotation.Document;
      CopyExporter = DefaultCopyExporter;
      PasteImporter = DefaultPasteImporter;
      // Document modules take their margins from ResourceManager; every other member type shares
      // margins built from the values 0.0 and 100.0.
      documentModuleMargins = new PageMargins(ResourceManager.DocumentPageMargins);
      otherMargins = new PageMargins(0.0, 100.0);
    }
    #endregion Construction

    /// <summary>
    /// Only MemberType.DocumentModule gets the document margins; any other member type falls
    /// through to the shared other margins.
    /// </summary>
    public PageMargins GetMargins(MemberType whichMember)
    {
      if(whichMember == MemberType.DocumentModule)
      {
        return documentModuleMargins;
      }

      return otherMargins;
    }
    
    public IEnumerable<string> GetExporters(IObjectDataProvider dataProvider)
    {
      return GetNameList(NamesCode.GetExporters, DefaultCopyExporter, dataProvider);
    }

    public IEnumerable<string> GetImporters(IObjectDataProvider dataProvider)
    {
      return GetNameList(NamesCode.GetImporters, DefaultPasteImporter, dataProvider);
    }

    /// <summary>
    /// This is a lazy iterator, so ProcessFunction runs only when enumeration starts, and again on
    /// each new enumeration; a null dataProvider fails at that point, not at the call. A List
    /// result yields one name per element, any other non-null result yields a single name, and null
    /// yields nothing from the function. The default comes last unless it already appeared: a
    /// result of Html and Default yields just those two, while Html alone yields Html then Default.
    /// </summary>
    private IEnumerable<string> GetNameList(int functionNameId, string defaultName, IObjectDataProvider dataProvider)
    {
      bool hasDefault = false;
      MathInfo result = MathContext.ProcessFunction(functionNameId, null, dataProvider, dataProvider.TypeComparer);
      if(result != null)
      {
        if(result.NameID == NamesCode.List)
        {
          foreach(MathInfo nxt in result)
          {
            var exportType = GetExportItem(nxt);
            yield return exportType;
            if(exportType == defaultName)
            {
              hasDefault = true;
            }
          }
        }
        else
        {
          var exportType = GetExportItem(result);
          yield return exportType;
          if(exportType == defaultName)
          {
            hasDefault = true;
          }
        }
      }
      if(!hasDefault)
      {
        yield return defaultName;
      }
    }

    /// <summary>
    /// A text item with no parameters contributes its own text; anything else contributes the name
    /// registered for its NameID.
    /// </summary>
    private string GetExportItem(MathInfo result)
    {
      if(result.NameID == NamesText.Text && result.ParameterCount == 0)
      {
        return result.GetText();
      }

      return MathCommon.NameList.GetName(result.NameID);
    }
    #region Xml
    #region Xml Implementation
    public override void FromXml(XElement xml)
    {
      // The base part is read first, then this class's elements by name.
      base.FromXml(xml);

      // The DocumentVersion element must be present, since its Value is read without a null check.
      DocumentVersion = xml.Element(documentVersionXmlElement).Value;

      XElement xVersions = XMLHelper.GetElement("LocationVersionList", xml);
      // Without a LocationVersionList element, the existing Versions list is kept.
      if(xVersions != null) { Versions = XMLHelper.BuildObject<LocationVersionList>(xVersions); }

      // A missing notation element falls back to the same defaults the constructor uses.
      ObjectModuleNotationID = GetNotationNameID(xml.Element(objectModuleNotationXmlElement), NamesNotation.Standard);
      UnitTestModuleNotationID = GetNotationNameID(xml.Element(unitTestModuleNotationXmlElement), NamesNotation.Standard);
      DocumentModuleNotationID = GetNotationNameID(xml.Element(documentModuleNotationXmlElement), NamesNotation.Document);

      // The exporter and importer keep their current values when their elements are absent, which
      // is "Default" for a freshly constructed instance.
      var xCopyExporter = xml.Element(copyExporterXmlElement);
      if(xCopyExporter != null)
      {
        CopyExporter = xCopyExporter.Value;
      }

      var xPasteImporter = xml.Element(pasteImporterXmlElement);
      if(xPasteImporter != null)
      {
        PasteImporter = xPasteImporter.Value;
      }
    }

    /// <summary>
    /// Writes the version, the version list, three notation elements, then exporter and importer;
    /// FromXml finds each one by its element name.
    /// </summary>
    public override XElement ToXml()
    {
      XElement beginning = base.ToXml();

      beginning.Add(new XElement(documentVersionXmlElement, DocumentVersion));

      XElement versions = Versions.ToXml();
      beginning.Add(versions);

      beginning.Add(ToNotationXml(ObjectModuleNotationID, objectModuleNotationXmlElement));
      beginning.Add(ToNotationXml(UnitTestModuleNotationID, unitTestModuleNotationXmlElement));
      beginning.Add(ToNotationXml(DocumentModuleNotationID, documentModuleNotationXmlElement));
      beginning.Add(new XElement(copyExporterXmlElement, CopyExporter));
      beginning.Add(new XElement(pasteImporterXmlElement, PasteImporter));

      return beginning;
    }

    /// <summary>
    /// Only the NameID of the deserialized Member is kept; any other Member data in the element is
    /// dropped.
    /// </summary>
    private int GetNotationNameID(XElement xmlModuleNotation, int defaultNameId)
    {
      if(xmlModuleNotation == null) { return defaultNameId; }

      Member objNotation = new Member();
      objNotation.FromXml(xmlModuleNotation);
      return objNotation.NameID;
    }

    /// <summary>
    /// The Member is serialized for the ID and its root is renamed, so the three notations become
    /// distinct elements that FromXml can look up separately.
    /// </summary>
    private XElement ToNotationXml(int notationId, string notationName)
    {
      XElement result = new Member(notationId).ToXml();
      result.Name = notationName;
      return result;
    }
    #endregion Xml Implementation
    private const string documentVersionXmlElement = "DocumentVersion";
    private const string objectModuleNotationXmlElement = "ObjectModuleNotation";
    private const string unitTestModuleNotationXmlElement = "UnitTestModuleNotation";
    private const string documentModuleNotationXmlElement = "DocumentModuleNotation";
    private const string copyExporterXmlElement = "CopyExporter";
    private const string pasteImporterXmlElement = "PasteImporter";
    /// <summary>
    /// GetNameList compares produced names against these defaults to decide whether to append them.
    /// </summary>
    public const string DefaultCopyExporter = "Default";
    public const string DefaultPasteImporter = "Default";
    #endregion Xml
    private readonly PageMargins documentModuleMargins;
    private readonly PageMargins otherMargins;
    
  }
}
