/*
 * Selector items for the object browser, each with a selector type and an Includes test on an
 * object definition. OBSelector groups them by that type. The Additional selectors expose static
 * IsIncluded tests, which OBOtherObjectSelector combines to match objects in none of those
 * categories.
 */
using Zenlavik.Engine;
using System;
using Zenlavik.DataController;
using static Zenlavik.Engine.MathCommon;

namespace Zenlavik.WPF
{
    /// <summary>
    /// WhichSelector picks the group that OBSelector files the item under.
    /// </summary>
    public abstract class OBSelectorItem
    {
        public OBSelectorType WhichSelector { get; private set; }

        public OBSelectorItem(OBSelectorType whichSelector)
        {
            WhichSelector = whichSelector;
        }

        internal abstract bool Includes(IObjectDefinition objDef);
    }

    public class OBLibrarySelectorItem : OBSelectorItem
    {
        public Guid LibraryId;

        public OBLibrarySelectorItem(Guid libraryId)
            : base(OBSelectorType.Library)
        {
            LibraryId = libraryId;
        }

        /// <summary>
        /// Only SymObjectDefinition is checked. It passes if any module item's owner has this
        /// library ID; any other definition type never passes.
        /// </summary>
        internal override bool Includes(IObjectDefinition nxtObjDef)
        {
            if (nxtObjDef is SymObjectDefinition symObjDef)
            {
                foreach (var item in symObjDef.ModuleItems)
                {
                    if (item.Owner.ID == LibraryId)
                        return true;
                }
            }
            return false;
        }
    }

    public class OBNamespaceSelectorItem : OBSelectorItem
    {
        public string NamespaceName;

        public OBNamespaceSelectorItem(string namespaceName)
            : base(OBSelectorType.Namespace)
        {
            NamespaceName = namespaceName;
        }

        internal override bool Includes(IObjectDefinition objDef)
        {
            // Exact string comparison with the namespace name of the definition's NameID.
            return NameList.GetNamespaceName(objDef.NameID) == NamespaceName;
        }
    }

    public class OBTypeSelectorItem : OBSelectorItem
    {
        public string TypeName;

        public OBTypeSelectorItem(string typeName) : base(OBSelectorType.Type)
        {
            TypeName = typeName;
        }

        internal override bool Includes(IObjectDefinition objDef)
        {
            // Compares the name of the type definition's result type, not the name of the object.
            string objDefTypeName = NameList.GetName(objDef.TypeDefinition.ResultType.NameID);
            return objDefTypeName == TypeName;
        }
    }

    public class OBTypeVariableSelectorItem : OBSelectorItem
    {
        public OBTypeVariableSelectorItem()
            : base(OBSelectorType.Type)
        {
        }

        internal override bool Includes(IObjectDefinition objDef)
        {
            // Matches when the result type's namespace name is exactly Variables.
            var defResultTypeName = NameList.GetNamespaceName(objDef.TypeDefinition.ResultType.NameID);
            return defResultTypeName == "Variables";
        }
    }

    public class OBBuiltInFunctionSelector : OBSelectorItem
    {
        public static bool IsIncluded(IObjectDefinition objDef)
        {
            // A definition counts as built-in when a built-in function is registered under its
            // NameID.
            BuiltInFunctions builtIn = MathCommon.BuiltInFunctions.GetBuiltInFunction(objDef.NameID);
            return builtIn != null;
        }

        public OBBuiltInFunctionSelector() : base(OBSelectorType.Additional)
        {
        }

        internal override bool Includes(IObjectDefinition objDef)
        {
            return IsIncluded(objDef);
        }
    }

    public class OBSymFunctionSelector : OBSelectorItem
    {
        public static bool IsIncluded(IObjectDefinition objDef)
        {
            return objDef.IsFunction;
        }

        public OBSymFunctionSelector() : base(OBSelectorType.Additional)
        {
        }

        internal override bool Includes(IObjectDefinition objDef)
        {
            return IsIncluded(objDef);
        }
    }

    public class OBIsTypeSelector : OBSelectorItem
    {
        public static bool IsIncluded(IObjectDefinition objDef)
        {
            return objDef.IsType;
        }

        public OBIsTypeSelector() : base(OBSelectorType.Additional)
        {
        }

        internal override bool Includes(IObjectDefinition objDef)
        {
            return IsIncluded(objDef);
        }
    }

    public class OBEvaluatedObjectSelector : OBSelectorItem
    {
        public static bool IsIncluded(IObjectDefinition objDef)
        {
            return MathCommon.IsEvaluatedObject(objDef.NameID);
        }

        public OBEvaluatedObjectSelector() : base(OBSelectorType.Additional)
        {
        }

        internal override bool Includes(IObjectDefinition objDef)
        {
            return IsIncluded(objDef);
        }
    }

    public class OBBuiltInObjectSelector : OBSelectorItem
    {
        public static bool IsIncluded(IObjectDefinition objDef)
        {
            // Any NameID up to and including LastBuiltInObjectID counts, and so does any evaluated
            // object. Every evaluated object is therefore also a built-in object.
            if (objDef.NameID <= MathCommon.LastBuiltInObjectID)
                return true;
            return MathCommon.IsEvaluatedObject(objDef.NameID);
        }

        public OBBuiltInObjectSelector() : base(OBSelectorType.Additional)
        {
        }

        internal override bool Includes(IObjectDefinition objDef)
        {
            return IsIncluded(objDef);
        }
    }

    public class OBOtherObjectSelector : OBSelectorItem
    {
        public OBOtherObjectSelector() : base(OBSelectorType.Additional)
        {
        }

        /// <summary>
        /// True only when the definition falls in none of the five other Additional categories.
        /// </summary>
        internal override bool Includes(IObjectDefinition objDef)
        {
            if (OBBuiltInFunctionSelector.IsIncluded(objDef))
                return false;
            if (OBSymFunctionSelector.IsIncluded(objDef))
                return false;
            if (OBEvaluatedObjectSelector.IsIncluded(objDef))
                return false;
            if (OBBuiltInObjectSelector.IsIncluded(objDef))
                return false;
            if (OBIsTypeSelector.IsIncluded(objDef))
                return false;
            return true;
        }
    }

    public class OBObjectNameSelector : OBSelectorItem
    {
        public string Name { get; private set; }

        /// <summary>
        /// Uses the ObjectName type, which has no group in OBSelector; OBSelector holds this
        /// selector on its own and applies it before the groups.
        /// </summary>
        public OBObjectNameSelector(string name) : base(OBSelectorType.ObjectName)
        {
            Name = name;
        }

        internal override bool Includes(IObjectDefinition objDef)
        {
            var defName = NameList.GetName(objDef.NameID);
            // The search text is passed first and the definition's name second to the autocomplete
            // matching rule.
            return AutocompleteEntry.Matches(Name, defName);
        }
    }
}
