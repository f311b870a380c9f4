/*
 * Contract for objects that write themselves to an XElement and read themselves back from one.
 */
using System.Xml.Linq;

namespace Zenlavik.Engine
{
    public interface IXMLRegistered
    {
        void FromXml(XElement xml);
        XElement ToXml();
    }
}
