/*
 * List of object properties that round-trips through XML. It is saved as a list of the properties'
 * expressions, under the element name looked up for this type.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Zenlavik.Engine
{
    public class ObjectProperties : List<ObjectProperty>, IXMLRegistered
    {
        #region IXMLRegistered Members

        public System.Xml.Linq.XElement ToXml()
        {
            var tag = XMLHelper.LookupXMLElementName(typeof(ObjectProperties).Name);

            return XMLHelper.SerializeList(this.Select(objProp => objProp.Expression), tag);
        }

        public void FromXml(System.Xml.Linq.XElement xml)
        {
            // Loaded properties are appended, so loading into a non-empty list keeps the entries
            // already there.
            var loadedExpression = XMLHelper.DeserializeList<MathOnlyObj>(xml);
            foreach (var expr in loadedExpression)
            {
                this.Add(new ObjectProperty(expr));
            }
        }

        #endregion
    }
}
