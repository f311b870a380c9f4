/*
 * Contract for objects that can produce an XElement for debugging.
 */
using System.Xml.Linq;

namespace Zenlavik.Engine
{
    public interface IDebug
    {
        XElement ToDebugXml();
    }
}
