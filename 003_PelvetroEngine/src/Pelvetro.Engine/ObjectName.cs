/*
 * Stores a name as a single NameID from the shared MathCommon.NameList and reads Name and
 * Namespace back from that list on each access. Constructors, XML loading, renaming and namespace
 * changes all go through RegisterName to get an ID for a name and namespace pair, so the object
 * itself holds no strings.
 */
using System;
using System.Xml.Linq;

namespace Pelvetro.Engine
{
    public class ObjectName : XMLRegistered
    {
        private const string nameXmlElement = "Name";
        private const string namespaceXmlElement = "Namespace";

        public int NameID { get; private set; }

        public string Name { get { return MathCommon.NameList.GetName(NameID); } }

        public string Namespace { get { return MathCommon.NameList.GetNamespaceName(NameID); } }

        public string NamespaceXML { get { return Namespace; } }

        public ObjectName()
        {

        }

        public ObjectName(string name, string namespaceName)
        {
            NameID = MathCommon.NameList.RegisterName(name, namespaceName);
        }

        public override void FromXml(XElement xml)
        {
            base.FromXml(xml);
            // Both the Name and Namespace attributes are required; a missing one makes Attribute
            // return null and .Value throw NullReferenceException.
            var name = xml.Attribute(nameXmlElement).Value;
            var namespaceName = xml.Attribute(namespaceXmlElement).Value;            

            NameID = MathCommon.NameList.RegisterName(name, namespaceName);
        }

        public override XElement ToXml()
        {
            var xml = base.ToXml();
            
            xml.Add(new XAttribute(nameXmlElement, Name));            
            xml.Add(new XAttribute(namespaceXmlElement, Namespace));
            
            return xml;
        }

        public ObjectName(int nameId)
        {
            NameID = nameId;
        }

        public virtual void ChangeNamespace(string newNamespace)
        {
            // Keeps the current name and registers it under the new namespace.
            NameID = MathCommon.NameList.RegisterName(Name, newNamespace);
        }

        public virtual void Rename(string newName)
        {
            // Keeps the current namespace, registers the new name in it, then defers to
            // Rename(int) so overrides of that method also see renames by string.
            Rename(MathCommon.NameList.RegisterName(newName, Namespace));
        }

        public virtual void Rename(int nameId)
        {
            NameID = nameId;
        }

        public override string ToString()
        {
            return String.Format("{0} : {1}.{2}", base.ToString(), Namespace, Name);
        }
    }
}
