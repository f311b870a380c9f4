/*
 * Holds per-document options and round-trips them through XML: a version string, the notation name
 * ID for each kind of module, the copy exporter and paste importer names, a location version list
 * and plugin configuration. ToXml and FromXml use the same element names, with each notation
 * stored as a Member element renamed for its module kind. Page margins are built only in the
 * constructor and never serialized. GetExporters and GetImporters ask the engine for the available
 * names and always add the default name when the engine does not return it.
 */
using System.Collections.Generic;
using Pelvetro.Engine;
using System.Xml.Linq;

namespace Pelvetro.VisualDisplay
{
    public class DocumentSettings : XMLRegistered
    {
        #region private data
        /// <summary>
        /// These names tie ToXml to FromXml, so renaming one stops previously saved documents from
        /// supplying that value.
        /// </summary>
        private const string documentVersionXmlElement = "DocumentVersion";
        private const string objectModuleNotationXmlElement = "ObjectModuleNotation";
        private const string unitTestModuleNotationXmlElement = "UnitTestModuleNotation";
        private const string documentModuleNotationXmlElement = "DocumentModuleNotation";
        private const string copyExporterXmlElement = "CopyExporter";
        private const string pasteImporterXmlElement = "PasteImporter";
        /// <summary>
        /// Margins are not part of the XML form, so their values come only from the constructor.
        /// </summary>
        private readonly PageMargins documentModuleMargins;
        private readonly PageMargins otherMargins;
        #endregion
        #region public fields
        public const string DefaultCopyExporter = "Default";
        public const string DefaultPasteImporter = "Default";
        public string DocumentVersion;
        public int ObjectModuleNotationID;
        public int UnitTestModuleNotationID;
        public int DocumentModuleNotationID;
        public string CopyExporter;
        public string PasteImporter;
        /// <summary>
        /// FromXml replaces this whole list when a LocationVersionList element exists and otherwise
        /// keeps the current one.
        /// </summary>
        public LocationVersionList Versions = new LocationVersionList();
        private PluginConfigurationData pluginConfigurationData;
        #endregion

        public DocumentSettings()
        {
            DocumentVersion = "1";
            ObjectModuleNotationID = NamesNotation.Standard;
            UnitTestModuleNotationID = NamesNotation.Standard;
            DocumentModuleNotationID = NamesNotation.Document;
            CopyExporter = DefaultCopyExporter;
            PasteImporter = DefaultPasteImporter;
            documentModuleMargins = new PageMargins(ResourceManager.DocumentPageMargins);
            otherMargins = new PageMargins(0.0, 100);
            pluginConfigurationData = new PluginConfigurationData();
        }

        /// <summary>
        /// Every member type other than DocumentModule receives the same otherMargins instance.
        /// </summary>
        public PageMargins GetMargins(MemberType whichMember)
        {
            if (whichMember == MemberType.DocumentModule)
            {
                return documentModuleMargins;
            }

            return otherMargins;
        }

        /// <summary>
        /// Lookup goes through the configuration data set in the constructor or replaced by
        /// FromXml.
        /// </summary>
        public PluginConfigurationSet GetPluginConfigurationData(PluginContainer plugin)
        {
            return pluginConfigurationData.GetConfigurationData(plugin);
        }

        public static IEnumerable<string> GetExporters(IObjectDataProvider dataProvider)
        {
            return GetNameList(NamesCode.GetExporters, DefaultCopyExporter, dataProvider);
        }

        public static IEnumerable<string> GetImporters(IObjectDataProvider dataProvider)
        {
            return GetNameList(NamesCode.GetImporters, DefaultPasteImporter, dataProvider);
        }

        /// <summary>
        /// This is a lazy iterator, so the engine function is called only when the sequence is
        /// enumerated, and again on each new enumeration. A list result yields one name per item,
        /// any other non-null result yields one name, and a null result yields nothing from the
        /// engine. The default is appended last only when the engine did not return it, so a result
        /// of two other names produces three names with the default third.
        /// </summary>
        private static IEnumerable<string> GetNameList(int functionNameId, string defaultName,
            IObjectDataProvider dataProvider)
        {
            bool hasDefault = false;
            MathInfo result = MathContext.ProcessFunction(functionNameId, null, dataProvider,
                dataProvider.TypeComparer);
            if (result != null)
            {
                if (result.NameID == NamesCode.List)
                {
                    foreach (MathInfo item in result)
                    {
                        string exportItem = GetExportItem(item);
                        yield return exportItem;
                        if (exportItem == defaultName) hasDefault = true;
                    }
                }
                else
                {
                    string exportItem = GetExportItem(result);
                    yield return exportItem;
                    if (exportItem == defaultName) hasDefault = true;
                }
            }

            if (!hasDefault)
            {
                yield return defaultName;
            }
        }

        /// <summary>
        /// A text item with no parameters supplies its literal text, and any other item is named by
        /// looking up its name ID in the shared name list.
        /// </summary>
        private static string GetExportItem(MathInfo result)
        {
            if (result.NameID == NamesText.Text && result.ParameterCount == 0)
            {
                return result.GetText();
            }

            return MathCommon.NameList.GetName(result.NameID);

        }
        #region public methods
        /// <summary>
        /// Missing exporter, importer, version-list or plugin elements leave those fields at their
        /// current values, while a missing notation element resets that notation to its default
        /// rather than keeping it. DocumentVersion is read without a null check, so that element
        /// must be present.
        /// </summary>
        public override void FromXml(XElement xml)
        {
            base.FromXml(xml);
            DocumentVersion = xml.Element(documentVersionXmlElement).Value;
            XElement xmlVersionsElement = XMLHelper.GetElement("LocationVersionList", xml);
            if (xmlVersionsElement != null)
            {
                Versions = XMLHelper.BuildObject<LocationVersionList>(xmlVersionsElement);
            }
            ObjectModuleNotationID = GetNotationNameID(xml.Element(objectModuleNotationXmlElement),
                NamesNotation.Standard);
            UnitTestModuleNotationID = GetNotationNameID(xml.Element(unitTestModuleNotationXmlElement),
                NamesNotation.Standard);
            DocumentModuleNotationID = GetNotationNameID(xml.Element(documentModuleNotationXmlElement),
                NamesNotation.Document);
            XElement copyExporterElement = xml.Element(copyExporterXmlElement);
            if (copyExporterElement != null)
            {
                CopyExporter = copyExporterElement.Value;
            }
            XElement pasteImporterElement = xml.Element(pasteImporterXmlElement);
            if (pasteImporterElement != null)
            {
                PasteImporter = pasteImporterElement.Value;
            }

            XElement pluginData = XMLHelper.GetElement("PluginConfigurationData", xml);
            if (pluginData != null)
            {
                pluginConfigurationData = XMLHelper.BuildObject<PluginConfigurationData>(pluginData);
            }
        }

        /// <summary>
        /// Writes every field except the margins under the names FromXml reads. The exporter and
        /// importer are always written, so a saved document always carries them.
        /// </summary>
        public override XElement ToXml()
        {
            XElement xmlElement = base.ToXml();
            xmlElement.Add(new XElement(documentVersionXmlElement, DocumentVersion));
            xmlElement.Add(Versions.ToXml());
            xmlElement.Add(ToNotationXml(ObjectModuleNotationID, objectModuleNotationXmlElement));
            xmlElement.Add(ToNotationXml(UnitTestModuleNotationID, unitTestModuleNotationXmlElement));
            xmlElement.Add(ToNotationXml(DocumentModuleNotationID, documentModuleNotationXmlElement));
            xmlElement.Add(new XElement(copyExporterXmlElement, CopyExporter));
            xmlElement.Add(new XElement(pasteImporterXmlElement, PasteImporter));
            xmlElement.Add(pluginConfigurationData.ToXml());

            return xmlElement;
        }
        #endregion

        #region private methods

        /// <summary>
        /// Reads the element through Member.FromXml, the reverse of ToNotationXml, and keeps only
        /// the resulting name ID.
        /// </summary>
        private static int GetNotationNameID(XElement xmlModuleNotation, int defaultNameId)
        {
            if (xmlModuleNotation == null) return defaultNameId;
            Member memberNotation = new Member();
            memberNotation.FromXml(xmlModuleNotation);
            return memberNotation.NameID;
        }

        /// <summary>
        /// Serializes a Member for the ID, then renames the element so the three module notations
        /// share one Member layout but stay distinguishable by element name.
        /// </summary>
        private static XElement ToNotationXml(int notationId, string notationName)
        {
            XElement xmlElement = new Member(notationId).ToXml();
            xmlElement.Name = notationName;
            return xmlElement;
        }
        #endregion
    }
}
