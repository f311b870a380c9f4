using System.Collections.Generic;
using System.Xml.Linq;
using Pelvetro.Engine;

namespace Pelvetro.VisualDisplay
{
    public class RenderingDefinition : XMLRegistered
    {
        private const string renderingListXmlElement = "RenderingList";
        private List<ObjectRendering> renderingList = new List<ObjectRendering>();

        /// <summary>
        /// The module item this rendering definition belongs to.
        /// </summary>
        public ModuleItem Item;

        public RenderingDefinition()
            : base()
        {
        }

        /// <summary>
        /// Initializes a RenderingDefinition for the given ModuleItem.
        /// </summary>
        /// <param name="item"></param>
        public RenderingDefinition(ModuleItem item)
        {
            Item = item;
        }

        /// <summary>
        /// Initializes from an exported xml file.
        /// </summary>
        /// <param name="xml">xml element that represents this module item</param>
        /// <returns></returns>
        public override void FromXml(XElement xml)
        {
            base.FromXml(xml);
            var renderingListElement = xml.Element(renderingListXmlElement);
            // A missing RenderingList element yields an empty list. The previous list is not kept.
            renderingList = renderingListElement == null ? new List<ObjectRendering>() : XMLHelper.DeserializeList<ObjectRendering>(renderingListElement);
        }

        /// <summary>
        /// Generates xml for this item.
        /// </summary>
        /// <returns>xml element that represents this item</returns>
        public override XElement ToXml()
        {
            XElement result = base.ToXml();
            // An empty list writes no element. FromXml reads the missing element back as an empty
            // list, so the round trip keeps the empty state.
            if (renderingList.Count > 0)
            {
                var renderingListXml = XMLHelper.SerializeList(renderingList);
                renderingListXml.Name = renderingListXmlElement;
                result.Add(renderingListXml);
            }
            return result;
        }
    }
}
