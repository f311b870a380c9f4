/*
 * Converts between objects and XML, driven by two kinds of static registration. Per-version name
 * maps translate XML element names to type names and back. RegisteredTypeList instances added
 * through AddObjectLookup resolve those type names to concrete classes found by reflection.
 * Writing uses CurrentFileVersion: ToXml implementations build elements with BuildXElement, and
 * Store stamps the root with that version. Reading records the file's version in FileVersion, and
 * later BuildObject calls map names with that version's table.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Zenlavik.Engine
{
    /// <summary>
    /// Holds one version's element-to-type and type-to-element tables. Unmapped names pass through
    /// unchanged in both directions, so only names that differ need entries.
    /// </summary>
    public class XMLNameMapper
    {
        /// <summary>
        /// Adds both directions. Dictionary.Add throws ArgumentException if either name is already
        /// present.
        /// </summary>
        public void AddLookup(string xmlElementName, string typeName)
        {
            this.elementToType.Add(xmlElementName, typeName);
            this.typeToElement.Add(typeName, xmlElementName);
        }

        /// <summary>
        /// One-way entry: extra element names read as a type while writing keeps the AddLookup
        /// name. Example: AddLookup("Sum", "SumNode") then AddConversion("Add", "SumNode") reads
        /// both "Sum" and "Add" as SumNode but writes "Sum".
        /// </summary>
        public void AddConversion(string xmlElementName, string typeName)
        {
            this.elementToType.Add(xmlElementName, typeName);
        }

        public string LookupXMLElementName(string typeName)
        {
            return this.typeToElement.ContainsKey(typeName) ? this.typeToElement[typeName] : typeName;
        }

        public string LookupTypeName(string xmlElementName)
        {
            return this.elementToType.ContainsKey(xmlElementName) ? this.elementToType[xmlElementName] : xmlElementName;
        }

        private readonly Dictionary<string, string> elementToType = new Dictionary<string, string>();
        private readonly Dictionary<string, string> typeToElement = new Dictionary<string, string>();
    }

    /// <summary>
    /// Maps fixed simple type names to Type. It covers each concrete class implementing
    /// IXMLRegistered in the assemblies loaded when the instance is built. Assemblies loaded
    /// afterwards are not seen.
    /// </summary>
    public class RegisteredTypeList
    {
        private readonly Dictionary<string, Type> registeredTypes = new Dictionary<string, Type>();

        public RegisteredTypeList()
        {
            foreach (var theCurrentAssembly in AppDomain.CurrentDomain.GetAssemblies())
                this.RegisterAssemblyTypes(theCurrentAssembly);
        }

        /// <summary>
        /// Maps the element's local name through the given version's table, then resolves it;
        /// unregistered names throw. With a generic attribute of any value, it reads gParam0,
        /// gParam1 and onward until one is missing. It then closes the type over those registered
        /// arguments. Example: &lt;Foo_1 generic="1" gParam0="Bar"/&gt; yields Foo&lt;Bar&gt;.
        /// </summary>
        public Type LookupObjectType(XElement xml, int version)
        {
            string typeName = XMLHelper.LookupTypeName(xml.Name.LocalName, version);

            Type objectType = this.GetRegisteredType(typeName);

            if (xml.Attribute("generic") != null)
            {
                List<Type> genericArgs = new List<Type>();
                XAttribute attr;
                int i = 0;

                do
                {
                    // Post-increment makes each pass read the next index. A gap such as gParam0
                    // then gParam2 stops after gParam0.
                    attr = xml.Attribute(GenericAttributeName(i++));
                    if (attr != null)
                        genericArgs.Add(this.GetRegisteredType(attr.Value));

                } while (attr != null);

                // MakeGenericType throws ArgumentException if the number of arguments read doesn't
                // match the definition's type parameters.
                objectType = objectType.MakeGenericType(genericArgs.ToArray());
            }

            return objectType;
        }

        private void RegisterAssemblyTypes(System.Reflection.Assembly currentAssembly)
        {
            // GetTypes throws ReflectionTypeLoadException when some types in an assembly fail to
            // load, which aborts the constructor.
            var types = from myType in currentAssembly.GetTypes()
                        where myType.IsClass && !myType.IsAbstract
                        select myType;

            foreach (Type t in types)
            {
                // GetInterfaces includes interfaces inherited from base classes, so subclasses of
                // XMLRegistered are registered, and so is XMLRegistered itself.
                if (t.GetInterfaces().Contains(typeof(IXMLRegistered)))
                    this.RegisterType(t);
            }
        }

        private Type GetRegisteredType(string typeName)
        {
            if (!this.registeredTypes.ContainsKey(typeName))
                throw new Exception(string.Format("Invalid xml element found - {0}", typeName));

            return this.registeredTypes[typeName];
        }
        /// <summary>
        /// Keyed by simple name without namespace. Two qualifying classes with the same name in
        /// different namespaces make Dictionary.Add throw during construction.
        /// </summary>
        private void RegisterType(Type objectType)
        {
            this.registeredTypes.Add(XMLHelper.FixTypeName(objectType.Name), objectType);
        }

        /// <summary>
        /// Shared by BuildXElement and LookupObjectType so written and read attribute names match.
        /// </summary>
        public static string GenericAttributeName(int i)
        {
            return string.Format("gParam{0}", i);
        }
    }


    public static class XMLHelper
    {
        /// <summary>
        /// Version that Store stamps on files, also used for every write-side name lookup.
        /// </summary>
        public const int CurrentFileVersion = 2;

        // There are translations between XML element names and object names. However not all XML element names
        // create a nice object name. Therefore there is a mapping in this file to convert the XML names into
        // the object names. Why not just convert the element name into a new object name? Well, there are
        // more than one XML element name that loads objects of the same type. In these cases a single object
        // name maps to multiple XML element names.
        private static readonly Dictionary<int, XMLNameMapper> registeredNameMaps = new Dictionary<int, XMLNameMapper>();

        // All these functions deal with Tags and object names
        public static void AddTagNameLookup(string xmlElementName, string typeName, int version)
        {
            XMLNameMapper nameMap;

            // Creates the version's mapper on first use, so mappings for any version can be added
            // in any order.
            if (!registeredNameMaps.TryGetValue(version, out nameMap))
            {
                nameMap = new XMLNameMapper();
                registeredNameMaps.Add(version, nameMap);
            }

            nameMap.AddLookup(xmlElementName, typeName);
        }

        public static void AddTagNameConversion(string xmlElementName, string typeName, int version)
        {
            XMLNameMapper nameMap;

            if (!registeredNameMaps.TryGetValue(version, out nameMap))
            {
                nameMap = new XMLNameMapper();
                registeredNameMaps.Add(version, nameMap);
            }

            nameMap.AddConversion(xmlElementName, typeName);
        }

        // Conversion routines 
        internal static string LookupTypeName(string xmlName, int version)
        {
            XMLNameMapper nameMap;

            // A version with no registered map returns the name unchanged.
            return registeredNameMaps.TryGetValue(version, out nameMap) ? nameMap.LookupTypeName(xmlName) : xmlName;
        }

        public static string LookupXMLElementName(string typeName, int version)
        {
            XMLNameMapper nameMap;

            return registeredNameMaps.TryGetValue(version, out nameMap) ? nameMap.LookupXMLElementName(typeName) : typeName;
        }

        /// <summary>
        /// Uses the current version's element name. XContainer.Element returns null when no such
        /// child exists.
        /// </summary>
        public static XElement GetElement(string typeName, XContainer xml)
        {
            var xmlElementName = LookupXMLElementName(typeName, CurrentFileVersion);
            return xml.Element(xmlElementName);
        }

        /// <summary>
        /// GetObjectTypeFromXML searches these in registration order.
        /// </summary>
        private static readonly List<RegisteredTypeList> lookupList = new List<RegisteredTypeList>();
        /// <summary>
        /// Version of the most recently loaded file, read by GetObjectTypeFromXML. Starts at 1 and
        /// is reset by GetFileVersion on each load.
        /// </summary>
        public static int FileVersion = 1;

        public static void AddObjectLookup(RegisteredTypeList lookup)
        {
            lookupList.Add(lookup);
        }

        /// <summary>
        /// List.Remove relies on Equals, which RegisteredTypeList doesn't override here, so the
        /// same instance that was added must be passed.
        /// </summary>
        public static void RemoveObjectLookup(RegisteredTypeList lookup)
        {
            lookupList.Remove(lookup);
        }

        /// <summary>
        /// The element name is the current-version mapping of the fixed simple name. Generic types
        /// add generic="1" and one gParamN per argument, each written by simple name only. Example:
        /// Foo&lt;Bar&gt; has Name "Foo`1" and becomes &lt;Foo_1 generic="1" gParam0="Bar"/&gt;,
        /// which LookupObjectType reads back.
        /// </summary>
        public static XElement BuildXElement(Type objectType)
        {
            XElement retValue = new XElement(LookupXMLElementName(FixTypeName(objectType.Name), CurrentFileVersion));

            if (objectType.IsGenericType)
            {
                retValue.Add(new XAttribute("generic", 1));
                Type[] genericParameters = objectType.GetGenericArguments();

                for (int i = 0; i < genericParameters.Length; i++)
                {
                    string newAttrName = RegisteredTypeList.GenericAttributeName(i);
                    retValue.Add(new XAttribute(newAttrName, FixTypeName(genericParameters[i].Name)));
                }
            }

            return retValue;
        }

        /// <summary>
        /// Returns the exception instead of throwing, so the caller decides; null means the name
        /// matches. Example: typeName "Foo`1" expects the current-version mapping of "Foo_1".
        /// </summary>
        public static InvalidXMLElementException ValidateElementName(string elementName, string typeName)
        {
            string expectedElementName = LookupXMLElementName(FixTypeName(typeName), CurrentFileVersion);

            if (elementName != expectedElementName)
                return new InvalidXMLElementException(string.Format("Expected element with name \"{0}\" but found element named \"{1}\"", expectedElementName, elementName));

            return null;
        }

        /// <summary>
        /// Writes objectToSave as the document root, stamped with CurrentFileVersion and
        /// unindented. An existing file is first renamed to a GUID-named file in the same folder.
        /// If writing fails, the partial output is deleted and the original moved back; on success
        /// the renamed copy is deleted. Returns null on success, otherwise a message. Exceptions
        /// from ToXml or the restore step propagate.
        /// </summary>
        public static string Store(string fileName, IXMLRegistered objectToSave)
        {
            if (fileName == string.Empty)
                throw new Exception("Empty file name");

            string path = Path.GetDirectoryName(fileName);

            // Path.GetDirectoryName returns empty for a bare file name, and then no folder is
            // created.
            if (!string.IsNullOrEmpty(path) && !Directory.Exists(path))
                Directory.CreateDirectory(path);

            // Add xml root
            XDocument docXml = new XDocument();
            docXml.Add(objectToSave.ToXml());
            // Must follow Add because it writes the Version attribute on FirstNode, the root just
            // added.
            SetDocumentAttributes(docXml);

            SaveOptions options = SaveOptions.DisableFormatting;

            // save file
            bool hasError = false;
            string saveError = null;

            FileInfo fileSave = new FileInfo(fileName);

            bool fileExists = fileSave.Exists;
            string tempFileSave = Path.Combine(fileSave.DirectoryName, Guid.NewGuid().ToString() + fileSave.Extension);

            try
            {
                // If the rename fails, nothing is written and the original stays in place.
                if (fileExists)
                    fileSave.MoveTo(tempFileSave);
            }
            catch (UnauthorizedAccessException)
            {
                saveError = string.Format("Unable to save file \"{0}\", the file may be read-only or you may not have permissions to access this file", fileSave.Name);
                hasError = true;
            }
            catch (Exception e)
            {
                hasError = true;
                saveError = string.Format("Error: {0}", e.Message);
            }

            if (!hasError)
            {
                try
                {
                    docXml.Save(fileName, options);
                }
                catch (Exception e)
                {
                    hasError = true;
                    saveError = string.Format("Error: {0}", e.Message);
                }
                finally
                {
                    // Runs whether or not Save threw, and acts only when an original exists to
                    // restore or discard.
                    if (fileExists)
                    {
                        FileInfo currentTemp = new FileInfo(tempFileSave);
                        if (hasError)
                        {
                            FileInfo xmlCurrentFile = new FileInfo(fileName);
                            if (xmlCurrentFile.Exists)
                                xmlCurrentFile.Delete();

                            currentTemp.MoveTo(fileName);
                        }
                        else
                            currentTemp.Delete();
                    }
                }
            }

            return saveError;
        }

        /// <summary>
        /// A missing or unreadable file produces no exception: its message goes into errList, which
        /// must be non-null, and default(T) is returned. GetFileVersion runs before building, so
        /// nested BuildObject calls use this file's name mappings.
        /// </summary>
        public static T LoadFile<T>(string fileName, List<string> errList) where T : IXMLRegistered
        {
            if (File.Exists(fileName))
            {
                try
                {
                    XDocument docXML = XDocument.Load(fileName);
                    GetFileVersion(docXML);

                    return MemberConnector.BuildConnectedMember<T>(docXML.FirstNode as XElement);
                }
                catch (Exception ex)
                {
                    errList.Add(string.Format("The file \"{0}\" did not load. \rError:\r {1}", fileName, ex.Message));
                }
            }
            else
                errList.Add(string.Format("The file \"{0}\" was not found", fileName));

            return default(T);
        }

        /// <summary>
        /// Produces &lt;dictionary&gt;&lt;keyValue key="k"&gt;item
        /// xml&lt;/keyValue&gt;...&lt;/dictionary&gt;, the layout DeserializeDictionary reads.
        /// </summary>
        public static XElement SerializeDictionary<T>(Dictionary<string, T> dictionary) where T : IXMLRegistered
        {
            var dictXML = new XElement("dictionary");

            foreach (var pair in dictionary)
            {
                var keyValueXml = new XElement("keyValue");
                dictXML.Add(keyValueXml);

                keyValueXml.Add(new XAttribute("key", pair.Key));
                keyValueXml.Add(pair.Value.ToXml());
            }

            return dictXML;
        }

        /// <summary>
        /// Unlike BuildObject, this creates T directly through a constructor taking one XElement,
        /// ignoring the item's element name. MissingMethodException results if T lacks that
        /// constructor. Every child node must be a keyValue element with a key attribute, and a
        /// duplicate key makes Dictionary.Add throw.
        /// </summary>
        public static Dictionary<string, T> DeserializeDictionary<T>(XElement xml) where T : IXMLRegistered
        {
            var dict = new Dictionary<string, T>();

            foreach (var xmlNode in xml.Nodes())
            {
                var xmlKeyValue = xmlNode as XElement;
                var xmlItem = xmlKeyValue.FirstNode as XElement;

                var newObject = (T)Activator.CreateInstance(typeof(T), xmlItem);

                var key = xmlKeyValue.Attribute("key").Value;
                dict.Add(key, newObject);
            }

            return dict;
        }

        /// <summary>
        /// Resolves the class, creates it with its parameterless constructor, then fills it with
        /// FromXml. Null xml gives null.
        /// </summary>
        public static IXMLRegistered BuildObject(XElement xml)
        {
            Type objectType = GetObjectTypeFromXML(xml);
            if (objectType == null)
                return null;

            IXMLRegistered retValue = (IXMLRegistered)Activator.CreateInstance(objectType);
            retValue.FromXml(xml);

            return retValue;
        }

        /// <summary>
        /// Same steps as the non-generic overload. The cast throws InvalidCastException if the
        /// resolved class isn't a T, and null xml gives default(T).
        /// </summary>
        public static T BuildObject<T>(XElement xml) where T : IXMLRegistered
        {
            T retValue = default(T);

            Type objectType = GetObjectTypeFromXML(xml);
            if (objectType == null)
                return retValue;

            retValue = (T)Activator.CreateInstance(objectType);
            retValue.FromXml(xml);

            return retValue;
        }

        public static XElement SerializeList<T>(IEnumerable<T> list) where T : IXMLRegistered
        {
            return SerializeList(list, "list");
        }

        public static XElement SerializeList<T>(IEnumerable<T> list, string elementName) where T : IXMLRegistered
        {
            XElement retValue = new XElement(elementName);

            foreach (var item in list)
                retValue.Add(item.ToXml());

            return retValue;
        }

        /// <summary>
        /// Same layout as SerializeList, but built from each item's ToDebugXml output.
        /// </summary>
        internal static XElement SerializeListDebug<T>(IEnumerable<T> list) where T : XMLRegistered
        {
            var xml = new XElement("list");

            foreach (var item in list)
                xml.Add(item.ToDebugXml());

            return xml;
        }

        /// <summary>
        /// Keeps element order. A child whose type resolves to null adds default(T) rather than
        /// being skipped.
        /// </summary>
        public static List<T> DeserializeList<T>(XElement xml) where T : IXMLRegistered
        {
            List<T> retValue = new List<T>();

            foreach (XElement element in xml.Elements())
            {
                T item = BuildObject<T>(element);
                retValue.Add(item);
            }

            return retValue;
        }

        /// <summary>
        /// Tries each registered lookup in order and stops at the first non-null type. Returns null
        /// only for null xml or an empty lookup list, since RegisteredTypeList.LookupObjectType
        /// throws on an unknown name.
        /// </summary>
        private static Type GetObjectTypeFromXML(XElement xml)
        {
            Type retValue = null;

            if (xml != null)
            {
                foreach (var lookup in lookupList)
                {
                    retValue = lookup.LookupObjectType(xml, XMLHelper.FileVersion);
                    if (retValue != null)
                        break;
                }
            }

            return retValue;
        }

        /// <summary>
        /// Applied both when registering and when writing, so names match: "Dictionary`2" becomes
        /// "Dictionary_2".
        /// </summary>
        public static string FixTypeName(string typeName)
        {
            return typeName.Replace('`', '_');
        }

        /// <summary>
        /// Resets to 1 first, so a missing or non-integer Version attribute reads as version 1
        /// instead of keeping the previous file's value. Example: Version="2" gives 2, Version="x"
        /// gives 1.
        /// </summary>
        public static void GetFileVersion(XDocument docXml)
        {
            FileVersion = 1;

            var attr = (docXml.FirstNode as XElement).Attribute(NameManager.VersionAttr);
            int castValue;
            if (attr != null && int.TryParse(attr.Value, out castValue))
                FileVersion = castValue;
        }

        /// <summary>
        /// Expects the root element to be added already. Stamps it with CurrentFileVersion,
        /// replacing any existing Version value.
        /// </summary>
        private static void SetDocumentAttributes(XDocument docXml)
        {
            (docXml.FirstNode as XElement).SetAttributeValue(NameManager.VersionAttr, CurrentFileVersion);
        }
    }
}
