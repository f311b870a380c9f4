/*
 * Provides XML persistence for types implementing IXMLRegistered, which write themselves with
 * ToXml and refill themselves with FromXml. When writing, a type's simple name (backticks turned
 * into underscores) is mapped to an element name through the XMLNameMapper for CurrentFileVersion.
 * When reading, the element name is mapped back through the map for the static FileVersion, which
 * LoadFile sets from the root's Version attribute. The mapped name is then resolved to a Type by
 * the RegisteredTypeList objects added with AddObjectLookup, so at least one must be added before
 * BuildObject or DeserializeList can resolve anything. SymNameNumberValidation checks whether a
 * string is a valid symbol name or number and explains why not.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace Pelvetro.Engine;

/// <summary>
/// Its defaults write an element naming only the concrete type and its generic arguments, and read
/// nothing back; subclasses override FromXml and ToXml to carry their data.
/// </summary>
public class XMLRegistered : IXMLRegistered, IDebug
{
    public virtual void FromXml(XElement xml)
    {
    }

    public virtual XElement ToXml()
    {
        return XMLHelper.BuildXElement(GetType());
    }

    /// <summary>
    /// SerializeListDebug calls this; it matches ToXml unless a subclass overrides it.
    /// </summary>
    public virtual XElement ToDebugXml()
    {
        return ToXml();
    }
}

/// <summary>
/// Two-way map between element names and type names for one file version; a name with no entry
/// passes through unchanged.
/// </summary>
public class XMLNameMapper
{
    private readonly Dictionary<string, string> elementToType = new();
    private readonly Dictionary<string, string> typeToElement = new();

    /// <summary>
    /// Registers both directions, so the pair is used for reading and writing; Dictionary.Add
    /// throws on a repeated element name or type name.
    /// </summary>
    public void AddLookup(string xmlElementName, string typeName)
    {
        elementToType.Add(xmlElementName, typeName);
        typeToElement.Add(typeName, xmlElementName);
    }

    /// <summary>
    /// Maps only element to type, so an alternative element name can be read while writing keeps
    /// using the name from the type-to-element side.
    /// </summary>
    public void AddConversion(string xmlElementName, string typeName)
    {
        elementToType.Add(xmlElementName, typeName);
    }

    public string LookupXMLElementName(string typeName)
    {
        if (typeToElement.TryGetValue(typeName, out var name))
            return name;
        return typeName;
    }

    public string LookupTypeName(string xmlElementName)
    {
        if (elementToType.TryGetValue(xmlElementName, out var type))
            return type;
        return xmlElementName;
    }
}

/// <summary>
/// Index of the concrete classes implementing IXMLRegistered in the assemblies loaded when the
/// instance is built, keyed by simple type name with backticks replaced; assemblies loaded later
/// are not scanned.
/// </summary>
public class RegisteredTypeList
{
    private readonly Dictionary<string, Type> registeredTypes = new();

    public RegisteredTypeList()
    {
        var assemblies = AppDomain.CurrentDomain.GetAssemblies();
        foreach (var assembly in assemblies)
            RegisterAssemblyTypes(assembly);
    }

    /// <summary>
    /// Maps the element name through the given version's name map, then to a registered Type; an
    /// unknown name throws instead of returning null.
    /// </summary>
    public Type LookupObjectType(XElement xml, int version)
    {
        var typeName = XMLHelper.LookupTypeName(xml.Name.LocalName, version);
        var requestedType = GetRegisteredType(typeName);
        // A generic attribute marks a registered generic definition whose arguments follow as
        // gParam0, gParam1, … until one is missing; e.g. <Pair_2 generic="1" gParam0="A"
        // gParam1="B"> closes Pair`2 as Pair<A, B>, and each argument must itself be registered.
        if (xml.Attribute("generic") != null)
        {
            var typeList = new List<Type>();
            int i = 0;
            XAttribute attr;
            do
            {
                attr = xml.Attribute(GenericAttributeName(i++));
                if (attr != null)
                    typeList.Add(GetRegisteredType(attr.Value));
            } while (attr != null);

            requestedType = requestedType.MakeGenericType(typeList.ToArray());
        }

        return requestedType;
    }

    private void RegisterAssemblyTypes(System.Reflection.Assembly currentAssembly)
    {
        Type[] types;
        // If some types fail to load, the ones that did load are still registered.
        try { types = currentAssembly.GetTypes(); }
        catch (System.Reflection.ReflectionTypeLoadException ex) { types = ex.Types.Where(t => t != null).ToArray(); }
        foreach (var myType in types.Where(myType => (myType.IsClass) && !myType.IsAbstract))
            if (myType.GetInterfaces().Contains(typeof(IXMLRegistered)))
                RegisterType(myType);
    }

    private Type GetRegisteredType(string typeName)
    {
        if (!registeredTypes.TryGetValue(typeName, out var type))
            throw new Exception(string.Format("Invalid xml element found - {0}", typeName));

        return type;
    }

    /// <summary>
    /// Keys are simple names without a namespace, so two registered classes with the same name make
    /// Add throw during construction.
    /// </summary>
    private void RegisterType(Type objectType)
    {
        registeredTypes.Add(XMLHelper.FixTypeName(objectType.Name), objectType);
    }

    /// <summary>
    /// Shared by BuildXElement and LookupObjectType so the written and read attribute names match.
    /// </summary>
    public static string GenericAttributeName(int i)
    {
        return string.Format("gParam{0}", i);
    }
}

public static class XMLHelper
{
    /// <summary>
    /// Stamped on every stored root and used to choose element names when writing.
    /// </summary>
    public const int CurrentFileVersion = 2;

    private static readonly Dictionary<int, XMLNameMapper> registeredNameMaps = new();
    /// <summary>
    /// Version of the document being read; GetFileVersion sets it, and every later type lookup uses
    /// it until the next load.
    /// </summary>
    public static int FileVersion = 1;
    /// <summary>
    /// Searched in insertion order by GetObjectTypeFromXML.
    /// </summary>
    private static readonly List<RegisteredTypeList> lookupList = new();

    /// <summary>
    /// Creates the version's map on first use; the pair applies when reading files of that version
    /// and, for CurrentFileVersion, when writing.
    /// </summary>
    public static void AddTagNameLookup(string xmlElementName, string typeName, int version)
    {
        if (!registeredNameMaps.TryGetValue(version, out var nameMaps))
        {
            nameMaps = new XMLNameMapper();
            registeredNameMaps.Add(version, nameMaps);
        }

        nameMaps.AddLookup(xmlElementName, typeName);
    }

    public static void AddTagNameConversion(string xmlElementName, string typeName, int version)
    {
        if (!registeredNameMaps.TryGetValue(version, out var nameMaps))
        {
            nameMaps = new XMLNameMapper();
            registeredNameMaps.Add(version, nameMaps);
        }

        nameMaps.AddConversion(xmlElementName, typeName);
    }

    internal static string LookupTypeName(string xmlName, int version)
    {
        if (!registeredNameMaps.TryGetValue(version, out var nameMaps))
            return xmlName;

        return nameMaps.LookupTypeName(xmlName);
    }

    public static string LookupXMLElementName(string typeName, int version)
    {
        if (!registeredNameMaps.TryGetValue(version, out var nameMaps))
            return typeName;

        return nameMaps.LookupXMLElementName(typeName);
    }

    /// <summary>
    /// Finds the child by the element name used at CurrentFileVersion; returns null when it is
    /// absent.
    /// </summary>
    public static XElement GetElement(string typeName, XContainer xml)
    {
        var element = LookupXMLElementName(typeName, CurrentFileVersion);
        return xml.Element(element);
    }

    public static void AddObjectLookup(RegisteredTypeList lookup)
    {
        lookupList.Add(lookup);
    }

    public static void RemoveObjectLookup(RegisteredTypeList lookup)
    {
        lookupList.Remove(lookup);
    }

    /// <summary>
    /// e.g. List`1 becomes List_1 before the name lookup; generic arguments are written as
    /// attributes that LookupObjectType reads back.
    /// </summary>
    public static XElement BuildXElement(Type objectType)
    {
        var element =
            new XElement(LookupXMLElementName(FixTypeName(objectType.Name), CurrentFileVersion));
        if (objectType.IsGenericType)
        {
            element.Add(new XAttribute("generic", 1));

            var types = objectType.GetGenericArguments();
            for (int i = 0; i < types.Length; i++)
            {
                var name = RegisteredTypeList.GenericAttributeName(i);
                element.Add(new XAttribute(name, FixTypeName(types[i].Name)));
            }
        }

        return element;
    }

    /// <summary>
    /// Returns an exception for the caller to throw, or null when the name matches; nothing is
    /// thrown here.
    /// </summary>
    public static InvalidXMLElementException ValidateElementName(string elementName, string typeName)
    {
        var validName = LookupXMLElementName(FixTypeName(typeName), CurrentFileVersion);
        if (elementName != validName)
        {
            return new InvalidXMLElementException(
                string.Format("Expected element with name \"{0}\" but found element named \"{1}\"", validName,
                    elementName));
        }

        return null;
    }

    /// <summary>
    /// Returns null on success or an error message; an empty file name throws. If saving fails, the
    /// partly written file is deleted and the moved original is put back.
    /// </summary>
    public static string Store(string fileName, IXMLRegistered objectToSave)
    {
        if (fileName == string.Empty)
            throw new Exception("Empty file name");

        var path = Path.GetDirectoryName(fileName);
        if (!string.IsNullOrEmpty(path) && !Directory.Exists(path))
            Directory.CreateDirectory(path);

        var doc = new XDocument();
        doc.Add(objectToSave.ToXml());
        SetDocumentAttributes(doc);

        // The document is written without added indentation or line breaks.
        var indentSaveOptions = SaveOptions.DisableFormatting;
        // ok becomes true once a step fails; it stops the save and makes the finally block restore
        // the original.
        bool ok = false;
        string errCondition = null;
        var fileInfo = new FileInfo(fileName);

        var exists = fileInfo.Exists;
        // Backup path in the same folder: a new GUID name with the same extension.
        var originalFile = Path.Combine(fileInfo.DirectoryName, Guid.NewGuid() + fileInfo.Extension);
        try
        {
            if (exists) // move the original file out of the way whilst saving the new one
                fileInfo.MoveTo(originalFile);
        }
        catch (UnauthorizedAccessException)
        {
            errCondition =
                string.Format(
                    "Unable to save file \"{0}\", the file may be read-only or you may not have permissions to access this file",
                    fileInfo.Name);
            ok = true; // so it doesn't try to save the file
        }
        catch (Exception error)
        {
            ok = true; // so it doesn't try to save the file
            errCondition = string.Format("Error: {0}", error.Message);
        }

        if (!ok)
        {
            try
            {
                doc.Save(fileName, indentSaveOptions);
            }
            catch (Exception error)
            {
                ok = true;
                errCondition = string.Format("Error: {0}", error.Message);
            }
            finally
            {
                if (exists) // always delete origin or return it in the event of error
                {
                    var originInfo = new FileInfo(originalFile);
                    if (ok) // an error occurred, delete the saved file and put back the original
                    {
                        var errInfo = new FileInfo(fileName);
                        if (errInfo.Exists)
                            errInfo.Delete();
                        originInfo.MoveTo(fileName);
                    }
                    else
                        originInfo.Delete(); // the file saved and the original is no longer needed
                }
            }
        }

        return errCondition;
    }

    /// <summary>
    /// On a missing file or any exception, adds a message to errList, which must be non-null, and
    /// returns default(T).
    /// </summary>
    public static T LoadFile<T>(string fileName, List<string> errList) where T : IXMLRegistered
    {
        if (File.Exists(fileName))
        {
            try
            {
                XDocument doc = XDocument.Load(fileName);
                // Must run before objects are built, since element-to-type lookups use the version
                // it stores.
                GetFileVersion(doc);

                var obj = doc.FirstNode as XElement;
                return MemberConnector.BuildConnectedMember<T>(obj, errList);
            }
            catch (Exception error)
            {
                errList.Add(string.Format("The file \"{0}\" did not load. \rError:\r {1}", fileName, error.Message));
            }
        }
        else
            errList.Add(string.Format("The file \"{0}\" was not found", fileName));

        return default;
    }

    /// <summary>
    /// Produces &lt;dictionary&gt;&lt;keyValue key="…"&gt;value
    /// XML&lt;/keyValue&gt;…&lt;/dictionary&gt;, with one keyValue per entry.
    /// </summary>
    public static XElement SerializeDictionary<T>(Dictionary<string, T> dictionary) where T : IXMLRegistered
    {
        var element = new XElement("dictionary");
        foreach (var pair in dictionary)
        {
            var pairElement = new XElement("keyValue");
            element.Add(pairElement);

            pairElement.Add(new XAttribute("key", pair.Key));
            pairElement.Add(pair.Value.ToXml());
        }

        return element;
    }

    /// <summary>
    /// Builds each value as exactly T rather than resolving the element's type, so T needs a public
    /// constructor taking an XElement. Each child node must be an element with a key attribute, and
    /// a repeated key makes Add throw.
    /// </summary>
    public static Dictionary<string, T> DeserializeDictionary<T>(XElement xml) where T : IXMLRegistered
    {
        var dictionary = new Dictionary<string, T>();

        var nodes = xml.Nodes();
        foreach (XNode node in nodes)
        {
            var pairElement = node as XElement;
            var instanceElement = pairElement.FirstNode as XElement;
            var instance =
                (T) Activator.CreateInstance(typeof(T),
                    instanceElement); // we call the constructor that builds from XML
            var key = pairElement.Attribute("key").Value;
            dictionary.Add(key, instance);
        }

        return dictionary;
    }

    /// <summary>
    /// Resolves the type, creates it with its parameterless constructor and lets FromXml fill it;
    /// returns null for null xml or when no lookup is registered.
    /// </summary>
    public static IXMLRegistered BuildObject(XElement xml)
    {
        System.Type objectType = GetObjectTypeFromXML(xml);
        if (objectType == null)
            return null; // can't return default without a type

        var o = (IXMLRegistered) Activator.CreateInstance(objectType);
        o.FromXml(xml);
        return o;
    }

    /// <summary>
    /// The resolved type must be assignable to T or the cast throws; an unresolved type gives
    /// default(T).
    /// </summary>
    public static T BuildObject<T>(this XElement xml) where T : IXMLRegistered
    {
        T o = default;
        System.Type objectType = GetObjectTypeFromXML(xml);
        if (objectType == null)
            return o;
        o = (T) Activator.CreateInstance(objectType);
        o.FromXml(xml);
        return o;
    }
    public static XElement SerializeList<T>(IEnumerable<T> list) where T : IXMLRegistered
    {
        return SerializeList(list, "list");
    }

    /// <summary>
    /// Each item writes its own element under one wrapper, so items of different concrete types can
    /// be read back.
    /// </summary>
    public static XElement SerializeList<T>(IEnumerable<T> list, string elementName) where T : IXMLRegistered
    {
        XElement element = new XElement(elementName);
        foreach (var item in list)
            element.Add(item.ToXml());

        return element;
    }
    internal static XElement SerializeListDebug<T>(IEnumerable<T> list) where T : XMLRegistered
    {
        var element = new XElement("list");
        foreach (var item in list)
            element.Add(item.ToDebugXml());

        return element;
    }
    /// <summary>
    /// An element whose type can't be resolved adds default(T) rather than being skipped.
    /// </summary>
    public static List<T> DeserializeList<T>(XElement xml) where T : IXMLRegistered
    {
        var list = new List<T>();
        var elements = xml.Elements();
        foreach (var element in elements)
        {
            var item = BuildObject<T>(element);
            list.Add(item);
        }

        return list;
    }
    /// <summary>
    /// Stops at the first lookup that returns a type; returns null for null xml or an empty lookup
    /// list.
    /// </summary>
    private static System.Type GetObjectTypeFromXML(XElement xml)
    {
        System.Type objectType = null;
        if (xml != null)
        {
            foreach (var lookup in lookupList)
            {
                objectType = lookup.LookupObjectType(xml, FileVersion);
                if (objectType != null)
                    break;
            }
        }

        return objectType;
    }

    /// <summary>
    /// Backticks from generic names such as Dictionary`2 are not allowed in XML names, so they
    /// become underscores.
    /// </summary>
    public static string FixTypeName(string typeName)
    {
        return typeName.Replace('`', '_');
    }

    /// <summary>
    /// Resets to 1 first, so a root without a parsable Version attribute is read as version 1.
    /// </summary>
    public static void GetFileVersion(XDocument docXml)
    {
        FileVersion = 1;
        var root = docXml.FirstNode as XElement;
        var verAttr = root.Attribute("Version");
        if (verAttr != null)
        {
            if (int.TryParse(verAttr.Value, out int v))
                FileVersion = v;
        }
    }
    /// <summary>
    /// Pairs with GetFileVersion, which reads this attribute back on load.
    /// </summary>
    private static void SetDocumentAttributes(XDocument docXml)
    {
        var root = docXml.FirstNode as XElement;
        root.SetAttributeValue("Version", CurrentFileVersion);
    }
    /// <summary>
    /// Removes characters XML 1.0 can't hold: anything besides tab, line feed, carriage return and
    /// U+0020–U+FFFD, plus unpaired surrogates. Valid surrogate pairs stay; e.g. "a", U+0001, "b"
    /// becomes "ab".
    /// </summary>
    public static string RemoveInvalidXmlChars(string text)
    {
        // https://stackoverflow.com/questions/397250/unicode-regex-invalid-xml-characters
        const string regex = @"[^\u0009\u000A\u000D\u0020-\uFFFD]|[\uD800-\uDBFF](?![\uDC00-\uDFFF])|(?<![\uD800-\uDBFF])[\uDC00-\uDFFF]";
        return Regex.Replace(text, regex, string.Empty);
    }
}

/// <summary>
/// Judges one string as a symbol name (an ASCII letter followed by ASCII letters or digits, 1 to 80
/// characters long) or as a number, and builds a caption and a message explaining any failure.
/// </summary>
public class SymNameNumberValidation
{
    private readonly string symbolString;
    public const int MaxNameLength = 80;
    public bool ValidName
    {
        get
        {
            if (InvalidLength)
                return false;

            // Digits may follow the first character but can't start a name.
            if (!"abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ".Contains(FirstChar))
                return false;

            return InvalidChar() == null;
        }
    }

    /// <summary>
    /// Accepts a lone "." or anything double.TryParse accepts under the current culture, such as
    /// "1e5" or "-2".
    /// </summary>
    public bool ValidNumber
    {
        get
        {
            if (Length == 0)
                return false;

            return symbolString != null && ((symbolString == ".") || double.TryParse(symbolString, out var _));
        }
    }

    private bool InvalidLength
    {
        get { return (Length == 0) || (Length > MaxNameLength); }
    }

    private int Length
    {
        get
        {
            if (symbolString != null)
                return symbolString.Length;
            
            return 0;
        }
    }

    /// <summary>
    /// A null or empty string gives the NUL character, which is in neither the letter list nor the
    /// digit list.
    /// </summary>
    private char FirstChar
    {
        get
        {
            if (Length > 0)
                return symbolString[0];
            
            return Convert.ToChar(0);
        }
    }

    public SymNameNumberValidation(string newName)
    {
        symbolString = newName;
    }

    /// <summary>
    /// Empty when the string is valid as either a name or a number, otherwise one fixed line.
    /// </summary>
    public string Caption
    {
        get
        {
            if ((ValidName || ValidNumber))
                return string.Empty;
            
            return "Invalid: String must be either a valid name or valid number";
        }
    }

    /// <summary>
    /// Chooses by the first character alone: a letter leads to the name diagnostics, a digit to the
    /// number diagnostics, anything else to a one-line complaint about that character.
    /// </summary>
    public string Message
    {
        get
        {
            if ("abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ".Contains(FirstChar))
                return MessageName;

            if ("0123456789".Contains(FirstChar))
                return MessageNumber;

            return string.Format(
                "The character \"{0}\" is not valid as the first character of either a name or number", FirstChar);
        }
    }

    /// <summary>
    /// Collects every problem that applies, each followed by a blank line; e.g. an 85-character
    /// name containing '#' gets both the length paragraph and the invalid-character paragraph.
    /// </summary>
    private string MessageName
    {
        get
        {
            if (ValidName)
                return string.Empty;

            var str = new StringBuilder();
            if (Length == 0)
            {
                str.AppendLine("The length of the name can't be zero");
                str.AppendLine();
            }

            if (Length > MaxNameLength)
            {
                str.AppendLine(string.Format("The maximum length of a name is {0} characters, the actual length is {1} characters.", MaxNameLength, Length));
                str.AppendLine();
            }

            if ("abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ".Contains(FirstChar) == false)
            {
                str.AppendLine(string.Format("\"{0}\" is not valid as the first character of a name.", FirstChar));
                str.AppendLine("The first character of a name must be an upper or lower case letter");
                str.AppendLine();
            }

            var invalidChars = InvalidChar();
            if (invalidChars != null)
            {
                if (invalidChars.Count == 1)
                {
                    str.AppendLine(string.Format("\"{0}\" is not a valid character in a name.",
                        invalidChars.First()));
                    str.AppendLine("Name characters must be an upper or lower case letter or a number");
                    str.AppendLine();
                }
                else
                {
                    // Several invalid characters are joined into one quoted list such as "#, $";
                    // each distinct character appears once because they come from a set.
                    str.Append('\"');
                    for (int i = 0; i < invalidChars.Count; i++)
                    {
                        var nextChar = invalidChars.ElementAt(i);
                        if (i == invalidChars.Count - 1)
                            str.Append(nextChar);
                        else
                            str.Append(string.Format("{0}, ", nextChar));
                    }

                    str.AppendLine("\" are not valid characters in a name.");
                    str.AppendLine("Name characters must be an upper or lower case letter or a number");
                    str.AppendLine();
                }
            }

            return str.ToString();
        }
    }

    private string MessageNumber
    {
        get
        {
            if (ValidNumber)
                return string.Empty;

            if (symbolString != null)
                return string.Format("\"{0}\" is not a valid number", symbolString);
            
            return "The string can't be empty";
        }
    }

    /// <summary>
    /// Returns each distinct character that isn't an ASCII letter or digit, or null (not an empty
    /// set) when there are none; ValidName and MessageName test for null.
    /// </summary>
    private HashSet<char> InvalidChar()
    {
        HashSet<char> invalidChars = null;

        if (symbolString != null)
        {
            var str = symbolString;
            for (int i = 0; i < str.Length; i++)
            {
                var c = str[i];
                if (!"abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789".Contains(c))
                {
                    invalidChars ??= [];

                    invalidChars.Add(c);
                }
            }
        }

        return invalidChars;
    }
}
