/*
 * Stores plugin settings as name/value pairs grouped per plugin, so they can be saved and loaded
 * as xml. PluginConfigurationData finds a plugin's set by a key built from its container.
 * SetConfigurationData creates that set on first use and replaces its whole item list. Each class
 * writes its own fields after base.ToXml and reads them back after base.FromXml. A missing
 * attribute reads back as null and a missing list element as an empty list.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Pelvetro.Engine;

namespace Pelvetro.VisualDisplay
{
    /// <summary>
    /// One configuration setting of a plugin.
    /// </summary>
    public class PluginConfigurationItem : XMLRegistered
    {
        public string Name { get; set; }
        public string Value { get; set; }

        public PluginConfigurationItem() { }

        public PluginConfigurationItem(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public override XElement ToXml()
        {
            XElement xml = base.ToXml();
            // Null is written as an empty string, so a null Name or Value is read back as ""
            // rather than null.
            xml.Add(new XAttribute(nameof(Name), Name ?? string.Empty));
            xml.Add(new XAttribute(nameof(Value), Value ?? string.Empty));
            return xml;
        }

        public override void FromXml(XElement xml)
        {
            base.FromXml(xml);
            // Null only when the attribute is absent.
            Name = xml.Attribute(nameof(Name))?.Value;
            Value = xml.Attribute(nameof(Value))?.Value;
        }
    }

    /// <summary>
    /// The configuration settings of one plugin.
    /// </summary>
    public class PluginConfigurationSet : XMLRegistered
    {
        private const string itemsXmlElement = "Items";

        public string PluginName { get; set; }
        public List<PluginConfigurationItem> Items { get; set; } = new List<PluginConfigurationItem>();

        public override XElement ToXml()
        {
            XElement xml = base.ToXml();
            xml.Add(new XAttribute(nameof(PluginName), PluginName ?? string.Empty));
            xml.Add(XMLHelper.SerializeList(Items, itemsXmlElement));
            return xml;
        }

        public override void FromXml(XElement xml)
        {
            base.FromXml(xml);
            PluginName = xml.Attribute(nameof(PluginName))?.Value;
            XElement itemsXml = xml.Element(itemsXmlElement);
            // An absent Items element yields a new empty list rather than keeping the old one.
            Items = itemsXml != null ? XMLHelper.DeserializeList<PluginConfigurationItem>(itemsXml) : new List<PluginConfigurationItem>();
        }
    }

    /// <summary>
    /// The configuration settings of all plugins, kept with the document or the program settings.
    /// </summary>
    public class PluginConfigurationData : XMLRegistered
    {
        private const string setsXmlElement = "ConfigurationSets";

        private List<PluginConfigurationSet> configurationSets = new List<PluginConfigurationSet>();

        public PluginConfigurationSet GetConfigurationData(PluginContainer plugin)
        {
            string pluginName = GetPluginName(plugin);
            // The first set with a matching name wins; null when none matches.
            return configurationSets.FirstOrDefault(set => set.PluginName == pluginName);
        }

        public void SetConfigurationData(PluginContainer plugin, IEnumerable<PluginConfigurationItem> configurationItems)
        {
            PluginConfigurationSet configurationSet = GetConfigurationData(plugin);
            if (configurationSet == null)
            {
                // The key is taken once, when the set is created. A plugin stored under its file
                // name while unloaded gets a different key after it loads, so a second set is
                // created for it then.
                configurationSet = new PluginConfigurationSet { PluginName = GetPluginName(plugin) };
                configurationSets.Add(configurationSet);
            }
            // ToList makes a new list, so the stored items replace the previous ones completely;
            // nothing is merged.
            configurationSet.Items = configurationItems.ToList();
        }

        // A plugin is known by its namespace and name, or by its file while it isn't loaded.
        private static string GetPluginName(PluginContainer plugin)
        {
            // Example: Namespace "A" and Name "B" give "A.B"; an unloaded plugin from
            // "plugins/x.dll" gives "x.dll".
            return plugin.Plugin != null ? plugin.Plugin.Namespace + "." + plugin.Plugin.Name : Path.GetFileName(plugin.PluginFileName);
        }

        public override XElement ToXml()
        {
            XElement xml = base.ToXml();
            xml.Add(XMLHelper.SerializeList(configurationSets, setsXmlElement));
            return xml;
        }

        public override void FromXml(XElement xml)
        {
            base.FromXml(xml);
            XElement setsXml = xml.Element(setsXmlElement);
            // Absent sets leave the list empty, so every GetConfigurationData call then returns
            // null.
            configurationSets = setsXml != null ? XMLHelper.DeserializeList<PluginConfigurationSet>(setsXml) : new List<PluginConfigurationSet>();
        }
    }
}
