using System;

namespace Pelvetro.VisualDisplay
{
    /// <summary>
    /// Names the XML element under which a class of the document is stored.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class XMLRegistrationAttribute : Attribute
    {
        public string ElementName { get; }

        public XMLRegistrationAttribute(string elementName)
        {
            ElementName = elementName;
        }
    }
}
