/*
 * Default IXMLRegistered base: reading does nothing, and writing emits an empty element named for
 * the runtime type.
 */
using System.Xml.Linq;

namespace Zenlavik.Engine
{
    public class XMLRegistered : IXMLRegistered, IDebug
    {
        public virtual void FromXml(XElement xml)
        {
        }

        public virtual XElement ToXml()
        {
            return XMLHelper.BuildXElement(this.GetType());
        }

        public virtual XElement ToDebugXml()
        {
            return this.ToXml();
        }
    }
}
