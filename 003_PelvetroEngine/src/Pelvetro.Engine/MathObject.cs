/*
 * Describes one named module item through its type definition, a property list, an optional
 * function made of clauses, and a text description. An item is built from a name id and a
 * parameter count, from an ObjectDefinition expression, or empty and then filled by FromXml; ToXml
 * writes back the elements FromXml reads. Most read-only members go through TypeDefinition, so it
 * must be set before they are used. FindAndReplace marks this item when an expression it owns is
 * the one being sought.
 */
using System.Collections.Generic;
using System.Xml.Linq;
namespace Pelvetro.Engine;

public class ModuleItem : Member
{
    private const string descriptionXmlElement = "Description";

    /// <summary>
    /// Exposed only as an enumeration; changes go through AddProperty, RemoveProperty and
    /// InsertProperty.
    /// </summary>
    readonly ObjectProperties properties = new();
    public IEnumerable<ObjectProperty> Properties { get { return properties; } }
    public ObjectFunction Function { get; set; }
    /// <summary>
    /// Looked up by NameID on every read; IsFunction treats a null result as no built-in function.
    /// </summary>
    public IInternalFunction BuiltInFunction { get { return MathCommon.BuiltInFunctions.GetBuiltInFunction(NameID); } }
    /// <summary>
    /// A new expression is built on each read, so changes made to a returned one are not seen by
    /// later reads.
    /// </summary>
    public MathOnlyObj MathExpr { get { return new(NameID, NumberOfParameters); } }
    public MathTypeDefinition TypeDefinition { get; set; }
    /// <summary>
    /// Reads TypeDefinition, so on an item made with the parameterless constructor it throws
    /// NullReferenceException until FromXml sets it.
    /// </summary>
    public int NumberOfParameters { get { return TypeDefinition.ParameterCount; } }
    public override MemberType ExplorerNodeType { get { return MemberType.ModuleItem; } }

    public string Description = string.Empty;

    /// <summary>
    /// Builds the parameter suffix shown after a name. For example, (0, false) gives an empty
    /// string, (0, true) gives "[...]", (3, false) gives "[a, b, c]", and (2, true) gives "[a, b,
    /// ...]".
    /// </summary>
    public static string ParametersString(int numParam, bool listObject)
    {
        var result = string.Empty;
        if (numParam == 0)
        {
            if (listObject)
            {
                result = "[...]";
            }
        }
        else
        {
            result += "[";
            var x = 'a';
            for (var i = 0; i < numParam; i++)
            {
                result += x;
                x++;
                if (i + 1 < numParam)
                {
                    result += ", ";
                }
            }
            if (listObject)
            {
                result += ", ...]";
            }
            else
            {
                result += "]";
            }
        }
        return result;
    }
    public bool IsListObject { get { return TypeDefinition.IsListObject; } }
    /// <summary>
    /// True only when the item sits in the "Commands" namespace and its type definition has one
    /// parameter, which is the bare Command type with no parameters of its own.
    /// </summary>
    public bool IsCommand
    {
        get
        {
            if (MemberNamespace == "Commands" && TypeDefinition.TypeDefinition.ParameterCount == 1)
            {
                var result = TypeDefinition.TypeDefinition.Parameter(1);
                if (result.NameID == NamesTypes.Command && result.ParameterCount == 0)
                {
                    return true;
                }
            }
            return false;
        }
    }
    public bool HasProperties { get { return properties.Count > 0; } }
    public bool IsFunction { get { return Function != null || BuiltInFunction != null; } }
    /// <summary>
    /// True only when the result type is Type, the type definition has one parameter, and the name
    /// is registered in the "Types" namespace.
    /// </summary>
    public bool IsType
    {
        get
        {
            return TypeDefinition.ResultType.NameID == NamesTypes.Type &&
                TypeDefinition.TypeDefinition.ParameterCount == 1 &&
                MathCommon.NameList.GetNamespaceName(NameID) == "Types";
        }
    }

    public ModuleItem() : base() { }
    public ModuleItem(int nameId, int numParam) : base(nameId)
    {
        TypeDefinition = new(MathCommon.NewTypeExpression(NamesTypes.Object, numParam));
    }
    /// <summary>
    /// Accepts only an ObjectDefinition with four parameters: an ObjectName of context and name, a
    /// type definition, a property list and a clause list. Any other shape throws SymException.
    /// </summary>
    public ModuleItem(MathInfo objDefExpr)
    {
        if (objDefExpr.NameID == NamesCore.ObjectDefinition && objDefExpr.ParameterCount == 4)
        {
            var name = objDefExpr.Parameter(1);
            if (name.NameID == NamesCore.ObjectName && name.ParameterCount == 2)
            {
                // The name is registered under its context name, and the resulting id becomes this
                // item's NameID before any function is created.
                var contextName = MathCommon.NameList.GetName(name.Parameter(1).NameID);
                var objName = MathCommon.NameList.GetName(name.Parameter(2).NameID);
                NameID = MathCommon.NameList.RegisterName(objName, contextName);
            }
            else
            {
                throw new SymException("Invalid object definition expression");
            }
            var typeDefinition = objDefExpr.Parameter(2);
            // Only the two forms IsTypeDefinition accepts get through; a TypeDefinition head with
            // two parameters, for instance, throws.
            if (NamesCode.IsTypeDefinition(typeDefinition.NameID, typeDefinition.ParameterCount))
            {
                var temp = new MathOnlyObj(typeDefinition);
                TypeDefinition = new(temp);
            }
            else
            {
                throw new SymException("Invalid object definition expression");
            }
            foreach (var property in objDefExpr.Parameter(3))
            {
                var temp = new ObjectProperty(new MathOnlyObj(property));
                properties.Add(temp);
            }
            // Function is created on the first clause only, so a definition with no clauses leaves
            // it null, and IsFunction then depends on the built-in lookup alone.
            foreach (var clause in objDefExpr.Parameter(4))
            {
                Function ??= new(NameID);
                Function.Add(new MathOnlyObj(clause));
            }
        }
        else
        {
            throw new SymException("Invalid object definition expression");
        }
    }
    /// <summary>
    /// Compares by reference through object casts, so an equal but separate expression does not
    /// match. A match sets findItem.Item to this item, and no match leaves it as it was.
    /// </summary>
    public override void FindAndReplace(FindItem findItem)
    {
        if (Function != null)
        {
            foreach (var clause in Function.GetClauses())
            {
                if ((object)clause.Clause == (object)findItem.GoToExpr)
                {
                    findItem.Item = this;
                }
            }
        }
        foreach (var property in properties)
        {
            if ((object)property.Expression == (object)findItem.GoToExpr)
            {
                findItem.Item = this;
            }
        }
        if ((object)TypeDefinition.TypeDefinition == (object)findItem.GoToExpr)
        {
            findItem.Item = this;
        }
    }
    public override void FromXml(XElement xml)
    {
        base.FromXml(xml);

        var xmlObjProperties = XMLHelper.GetElement("ObjectProperties", xml);
        if (xmlObjProperties != null)
        {
            properties.FromXml(xmlObjProperties);
        }

        var xmlObjTypeDefinition = XMLHelper.GetElement("MathTypeDefinition", xml);
        TypeDefinition = XMLHelper.BuildObject<MathTypeDefinition>(xmlObjTypeDefinition);

        // A missing ObjectFunction element sets Function to null and clears any earlier one; a
        // present one is given this item's NameID.
        var xmlFunction = XMLHelper.GetElement("ObjectFunction", xml);
        if (xmlFunction != null)
        {
            Function = XMLHelper.BuildObject<ObjectFunction>(xmlFunction);
            Function.NameID = NameID;
        }
        else
        {
            Function = null;
        }
        // The description is read as a direct child element and left unchanged when absent.
        xmlFunction = xml.Element(descriptionXmlElement);
        if (xmlFunction != null)
        {
            Description = xmlFunction.Value;
        }
    }
    /// <summary>
    /// The type definition is always written; properties, function and description are written only
    /// when present or non-empty.
    /// </summary>
    public override XElement ToXml()
    {
        var result = base.ToXml();
        result.Add(TypeDefinition.ToXml());
        if (properties.Count > 0)
        {
            result.Add(properties.ToXml());
        }
        if (Function != null)
        {
            result.Add(Function.ToXml());
        }
        if (Description.Length > 0)
        {
            var xmlDescription = new XElement(descriptionXmlElement, Description);
            result.Add(xmlDescription);
        }
        return result;
    }
    public MathTypeKey GenerateKey()
    {
        return new MathTypeKey(TypeDefinition.TypeDefinition);
    }
    /// <summary>
    /// For example, a name shown as "f" with two parameters that is not a list object gives "f[a,
    /// b]".
    /// </summary>
    public override string ToString()
    {
        var name = base.ToString();
        var paramCount = MathExpr.ParameterCount;
        var parameterString = ParametersString(paramCount, IsListObject);
        return name + parameterString;
    }

    public void AddProperty(ObjectProperty property)
    {
        properties.Add(property);
    }
    /// <summary>
    /// Returns the index the property had before removal, so calling InsertProperty with that index
    /// puts it back in place.
    /// </summary>
    public int RemoveProperty(ObjectProperty property)
    {
        var index = properties.IndexOf(property);
        properties.Remove(property);
        return index;
    }
    public int IndexOfProperty(ObjectProperty selectedProperty)
    {
        return properties.IndexOf(selectedProperty);
    }
    public void InsertProperty(int index, ObjectProperty newProperty)
    {
        properties.Insert(index, newProperty);
    }
}
