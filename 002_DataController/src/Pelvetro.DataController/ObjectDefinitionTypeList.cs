/*
 * Holds every object definition that shares one name, with one definition per distinct type
 * signature, keyed by MathTypeKey. Module items enter through Add, which creates a
 * MathObjectDefinition for a new key or merges into the existing one. The Remove overloads take
 * items out and drop definitions left empty. Each change sets Changed. Items gives a fixed order
 * that validity checks, Build and ConsistentObjectDefinitions follow, and Build turns each
 * MathObjectDefinition into an entry of a PelvetroObjectTypeList.
 */
using Pelvetro.Engine;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Pelvetro.DataController
{
    public class ObjectDefinitionTypeList : IObjectTypeList
    {
        /// <summary>
        /// One entry per type key; values are usually MathObjectDefinition, but the
        /// definition-based constructor can store any IObjectDefinition.
        /// </summary>
        readonly Dictionary<MathTypeKey, IObjectDefinition> objectList = new();
        readonly ObjectName objName;
        /// <summary>
        /// Starts true, so a newly made list counts as changed until something resets it.
        /// </summary>
        bool changed = true;

        public PelvetroObjectTypeList BuiltObject;

        public int NameID => objName.NameID;

        public string Name => this.objName.Name;

        public int Count => this.objectList.Count;

        /// <summary>
        /// False on an empty list; true as soon as any one definition is valid.
        /// </summary>
        public bool IsValid => Items.FirstOrDefault(item => item.IsValid) != null;

        public SymObjectStatus ClauseStatus { get; set; }

        /// <summary>
        /// Sorts by the type definition's node count, then by its hash code, so definitions with
        /// smaller signatures come first.
        /// </summary>
        public IEnumerable<IObjectDefinition> Items => objectList.Values.OrderBy(item => item.TypeDefinition.TypeDefinition.Nodes).ThenBy(item => item.TypeDefinition.TypeDefinition.GetHashCode());

        public bool IsFunction => objectList.Values.FirstOrDefault(objDef => objDef.IsFunction) != null;

        public bool Changed
        {
            get => this.changed;
            set => this.changed = value;
        }

        /// <summary>
        /// The list's name comes from the first item's NameID, and Add creates the first definition
        /// for it.
        /// </summary>
        public ObjectDefinitionTypeList(ModuleItemContainer indexerItem)
        {
            ClauseStatus = SymObjectStatus.Uninitialized;
            this.objName = new ObjectName(indexerItem.Item.NameID);

            Add(indexerItem);
        }

        /// <summary>
        /// Stores the given definition directly under a key built from its TypeDefInfo, without
        /// wrapping it.
        /// </summary>
        public ObjectDefinitionTypeList(IObjectDefinition objectDefinition)
        {
            ClauseStatus = SymObjectStatus.Uninitialized;
            this.objName = new ObjectName(objectDefinition.NameID);
            MathTypeKey key = new MathTypeKey(objectDefinition.TypeDefInfo);
            this.objectList.Add(key, objectDefinition);
        }

        public void Add(ModuleItemContainer indexerItem)
        {
            MathTypeKey key = indexerItem.Item.GenerateKey();

            // An item whose key already exists is merged into that definition by casting it, so
            // the entry under that key must be a MathObjectDefinition.
            if (!this.objectList.ContainsKey(key))
            {
                MathObjectDefinition mathDef = new MathObjectDefinition(indexerItem);
                objectList.Add(key, mathDef);
            }
            else
                ((MathObjectDefinition)this.objectList[key]).Add(indexerItem);

            Changed = true;
        }

        /// <summary>
        /// Yields only MathObjectDefinition entries, because only those can take or give up module
        /// items and be built.
        /// </summary>
        IEnumerable<MathObjectDefinition> ObjectList()
        {
            foreach (var obj in this.objectList.Values)
                if (obj is MathObjectDefinition mathObj)
                    yield return mathObj;
        }

        /// <summary>
        /// Empty definitions are collected and removed after the loop, because ObjectList
        /// enumerates the dictionary's Values lazily and changing the dictionary during that walk
        /// throws InvalidOperationException.
        /// </summary>
        public void Remove(MemberContainer container)
        {
            List<MathObjectDefinition> internalRemove = null;

            foreach (MathObjectDefinition obj in ObjectList())
                if (obj.Remove(container))
                {
                    Changed = true;
                    if (obj.Count == 0)
                    {
                        internalRemove ??= new();
                        internalRemove.Add(obj);
                    }
                }

            if (internalRemove != null)
                foreach (MathObjectDefinition obj in internalRemove)
                    this.objectList.Remove(obj.Key);
        }

        /// <summary>
        /// Returns the container of the first definition that gives one up, or null when no
        /// definition held the item.
        /// </summary>
        public ModuleItemContainer Remove(ModuleItem item)
        {
            foreach (MathObjectDefinition obj in ObjectList())
            {
                ModuleItemContainer mic = obj.Remove(item);
                if (obj.Count == 0)
                    this.objectList.Remove(obj.Key);
                if (mic != null)
                {
                    Changed = true;
                    return mic;
                }
            }
            return null;
        }

        /// <summary>
        /// Reports an error when the given name id differs from this list's own. It still validates
        /// every definition against nameId either way.
        /// </summary>
        internal void Validate(int nameId)
        {
            if (this.NameID != nameId)
            {
                string strNamespace = MathCommon.NameList.GetNamespaceName(nameId);
                string thisNamespace = MathCommon.NameList.GetNamespaceName(NameID);
                string targetName = MathCommon.NameList.GetName(nameId);
                string thisName = MathCommon.NameList.GetName(NameID);

                var message = string.Format("The object definition type list {0} in namespace {1} is in the " +
                    "object definition {2} in namespace {3}",
                    thisName, thisNamespace, targetName, strNamespace);

                MathCommon.ErrorManager.Add(new ErrorMessage("Object validator", message));
            }

            foreach (MathObjectDefinition mathDef in ObjectList())
                mathDef.Validate(nameId);
        }

        /// <summary>
        /// Returns the module item whose function contains a clause with this id; when several do,
        /// the first in dictionary order wins, and null means no match.
        /// </summary>
        internal ModuleItemContainer GetClauseContainer(int clauseId)
        {
            foreach (MathObjectDefinition mathDef in ObjectList())
            {
                foreach (ModuleItemContainer mic in mathDef.ModuleItems)
                    if (mic.Item.Function != null)
                        foreach (ObjectClause oc in mic.Item.Function)
                            if (oc.ID == clauseId)
                                return mic;
            }

            return null;
        }

        /// <summary>
        /// Builds in Items order; definitions that are not MathObjectDefinition are left out of the
        /// result.
        /// </summary>
        internal PelvetroObjectTypeList Build()
        {
            PelvetroObjectTypeList result = new PelvetroObjectTypeList(this);

            foreach (IObjectDefinition objDef in this.Items)
                if (objDef is MathObjectDefinition mathDef)
                    result.Add(mathDef.Build());

            return result;
        }

        public override string ToString()
        {
            return base.ToString() + " " + MathCommon.NameList.GetName(NameID);
        }

        /// <summary>
        /// Exact lookup by the expression's type key; a null key or an unknown key gives null.
        /// </summary>
        public IObjectDefinition GetObjectDefinition(MathInfo expr)
        {
            IObjectDefinition result = null;

            if (expr.Key != null && objectList.ContainsKey(expr.Key))
                result = objectList[expr.Key];
            return result;
        }

        /// <summary>
        /// Lazily yields valid definitions that are list objects or take at least as many
        /// parameters as expr. For example, a 3-parameter expression matches definitions with 3 or
        /// 4 parameters but not one with 2.
        /// </summary>
        public IEnumerable<IObjectDefinition> ConsistentObjectDefinitions(MathInfo expr, bool includeDeprecated = false)
        {
            foreach (IObjectDefinition objDef in Items)
                if (objDef.IsValid)
                    if (objDef.IsListObject || objDef.TypeDefinition.ParameterCount >= expr.ParameterCount)
                        yield return objDef;
        }

        public void GetClauses(List<MathInfo> exprParamTypes, MathFunction function, List<int> documentOrder, ITypeComparer typeComparer)
        {

        }

        public void PrioritizeBuild()
        {
            throw new NotSupportedException();
        }

        public MathInfo ToSym(ITypeComparer typeComparer)
        {
            return null;
        }
    }
}
