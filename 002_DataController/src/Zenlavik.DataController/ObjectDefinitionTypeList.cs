/*
 * Groups every object definition that shares one name ID, keyed by type key, so a single name can
 * carry several definitions that differ by type. Module items are added and removed through this
 * list. Items with an equal key are merged into the existing MathObjectDefinition, and definitions
 * left empty by a container removal are dropped from the dictionary. Changed is set whenever the
 * contents change. Build turns the definitions into a SymObjectTypeList in the order given by
 * Items. Lookups by expression key and a parameter-count filter serve callers that resolve
 * expressions.
 */
using System.Collections.Generic;
using System.Linq;
using Zenlavik.Engine;
using Zenlavik.VisualDisplay;
using System;

namespace Zenlavik.DataController
{
    public class ObjectDefinitionTypeList : IObjectTypeList
    {
        public int NameID => objName.NameID;
        public string Name => objName.Name;
        public int Count => objectList.Count;
        /// <summary>
        /// True when at least one definition is valid; an empty list gives false.
        /// </summary>
        public bool IsValid => Items.FirstOrDefault(item => item.IsValid) != null;
        public SymObjectStatus ClauseStatus { get; set; }

        /// <summary>
        /// Sorted by the type definition's Nodes and then by its hash code. Among definitions with
        /// equal Nodes, the order therefore depends on GetHashCode of the type definition objects.
        /// </summary>
        public IEnumerable<IObjectDefinition> Items => (from objectDef in objectList.Values
                                                   orderby objectDef.TypeDefinition.TypeDefinition.Nodes
                                                   ,objectDef.TypeDefinition.TypeDefinition.GetHashCode()
                                                 select objectDef);

        private readonly Dictionary<MathTypeKey, IObjectDefinition> objectList = new Dictionary<MathTypeKey, IObjectDefinition>();
        private readonly ObjectName objName;
        public SymObjectTypeList BuiltObject;
        /// <summary>
        /// Starts true, so a newly created list counts as changed.
        /// </summary>
        private bool changed = true;


        public bool IsFunction
        {
            get
            {
                // True if any stored definition is a function.
                return objectList.Values.FirstOrDefault(objDef => objDef.IsFunction) != null;
            }
        }
        public bool Changed
        {
            get => changed;

            set => changed = value;
        }

        public ObjectDefinitionTypeList(ModuleItemContainer indexerItem)
        {
            ClauseStatus = SymObjectStatus.None;
            // The list's name is taken from the first item, which is then added through the normal
            // Add path.
            objName = new ObjectName(indexerItem.Item.NameID);
            Add(indexerItem);
        }

        public ObjectDefinitionTypeList(IObjectDefinition objectDefinition)
        {
            ClauseStatus = SymObjectStatus.None;
            objName = new ObjectName(objectDefinition.NameID);
            // The definition is stored as given, under a key built from its TypeDefInfo. If it is
            // not a MathObjectDefinition, ObjectList, Remove, Validate and Build skip it.
            MathTypeKey typeKey = new MathTypeKey(objectDefinition.TypeDefInfo);
            objectList.Add(typeKey, objectDefinition);
        }

        public void Add(ModuleItemContainer indexerItem)
        {
            // Items whose generated keys are equal share one MathObjectDefinition. The cast in the
            // else branch throws InvalidCastException if the stored definition under that key is
            // of another type.
            MathTypeKey key = indexerItem.Item.GenerateKey();
            if (!objectList.ContainsKey(key))
            {
                MathObjectDefinition objectDef = new MathObjectDefinition(indexerItem);
                objectList.Add(key, objectDef);
            }
            else
            {
                ((MathObjectDefinition)objectList[key]).Add(indexerItem);
            }
            Changed = true;
        }

        /// <summary>
        /// Filters the dictionary values down to MathObjectDefinition instances; the removal,
        /// validation, clause search and build paths work only on these.
        /// </summary>
        private IEnumerable<MathObjectDefinition> ObjectList()
        {
            foreach (var item in objectList.Values)
            {
                if (item is MathObjectDefinition mathItem)
                {
                    yield return mathItem;
                }
            }
        }

        public void Remove(MemberContainer container)
        {
            // Empty definitions are collected and removed after the loop, because removing from
            // the dictionary while enumerating its values would throw.
            List<MathObjectDefinition> emptyItems = null;
            foreach (var item in ObjectList())
            {
                if (item.Remove(container))
                {
                    Changed = true;
                    if (item.Count == 0)
                    {
                        if (emptyItems == null)
                        {
                            emptyItems = new List<MathObjectDefinition>();
                        }

                        emptyItems.Add(item);
                    }
                }
            }
            if (emptyItems != null)
            {
                foreach (var emptyItem in emptyItems)
                {
                    objectList.Remove(emptyItem.Key);
                }
            }
        }

        /// <summary>
        /// Asks each definition in turn to remove the item; the first one that returns a container
        /// ends the search with Changed set. Returns null if no definition held the item.
        /// </summary>
        public ModuleItemContainer Remove(ModuleItem item)
        {
            foreach (var objectItem in ObjectList())
            {
                var itemContainer = objectItem.Remove(item);
                if (objectItem.Count == 0)
                {
                    objectList.Remove(objectItem.Key);
                }

                if (itemContainer != null)
                {
                    Changed = true;
                    return itemContainer;
                }
            }
            return null;
        }

        /// <summary>
        /// Compares this list's own name ID with the key it is stored under and reports any
        /// mismatch to the error manager. For example, a list with NameID 7 stored under key 5
        /// produces one message naming both names and namespaces. The same key is then passed to
        /// every definition's own check.
        /// </summary>
        internal void Validate(int nameId)
        {
            if (NameID != nameId)
            {
                string nameTypePackage = MathCommon.NameList.GetNamespaceName(nameId);
                string currentTypePackage = MathCommon.NameList.GetNamespaceName(NameID);
                string badName = MathCommon.NameList.GetName(nameId);
                string currentName = MathCommon.NameList.GetName(NameID);
                string mess = $"The object definition type list {currentName} in namespace {currentTypePackage} is in the object definition {badName} in namespace {nameTypePackage}";
                MathCommon.ErrorManager.Add(new ErrorMessage("Object validator", mess));
            }
            foreach (MathObjectDefinition objectDef in ObjectList())
            {
                objectDef.Validate(nameId);
            }
        }

        /// <summary>
        /// Linear search through every module item of every definition for a function clause with
        /// the given ID. Returns the first item holding that clause, or null.
        /// </summary>
        internal ModuleItemContainer GetClauseContainer(int clauseId)
        {
            foreach (MathObjectDefinition objectDef in ObjectList())
            {
                foreach (var item in objectDef.ModuleItems)
                {
                    if (item.Item.Function != null)
                    {
                        foreach (var clause in item.Item.Function)
                        {
                            if (clause.ID == clauseId)
                            {
                                return item;
                            }
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Each definition's build output is added in Items order, so the built list follows the
        /// Nodes and hash-code ordering. BuiltObject is not assigned here.
        /// </summary>
        internal SymObjectTypeList Build()
        {
            SymObjectTypeList result = new SymObjectTypeList(this);

            foreach (var objectDef in Items)
            {
                if (objectDef is MathObjectDefinition mathObjectDef)
                {
                    result.Add(mathObjectDef.Build());
                }
            }
            return result;
        }

        public override string ToString()
        {
            return $"{base.ToString()} {MathCommon.NameList.GetName(NameID)}";
        }

        /// <summary>
        /// Returns null when the expression has no key or when no definition is stored under that
        /// exact key.
        /// </summary>
        public IObjectDefinition GetObjectDefinition(MathInfo expr)
        {
            IObjectDefinition result = null;
            if (expr.Key != null && objectList.ContainsKey(expr.Key))
            {
                result = objectList[expr.Key];
            }
            return result;
        }

        /// <summary>
        /// Keeps only valid definitions that are list objects or whose type definition has at least
        /// as many parameters as the expression. For example, an expression with 2 parameters
        /// matches a definition with 3 but not one with 1. includeDeprecated is not read.
        /// </summary>
        public IEnumerable<IObjectDefinition> ConsistentObjectDefinitions(MathInfo expr, bool includeDeprecated = false)
        {
            foreach (IObjectDefinition loopDef in Items)
            {
                if (loopDef.IsValid)
                {
                    if (loopDef.IsListObject || (loopDef.TypeDefinition.ParameterCount >= expr.ParameterCount))
                    {
                        yield return loopDef;
                    }
                }
            }
        }

        public void GetClauses(List<MathInfo> exprParamTypes, MathFunction function, List<int> documentOrder, ITypeComparer typeComparer)
        {
        }

        public void PrioritizeBuild()
        {
        }

        public MathInfo ToSym(ITypeComparer typeComparer)
        {
            return null;
        }
    }
}
