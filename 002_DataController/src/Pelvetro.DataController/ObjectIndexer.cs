/*
 * Keeps several lookup indexes over the items of object modules and updates them together.
 * ObjectIndexer wraps each item in one ModuleItemContainer and passes that same container to the
 * main object list, the notation, namespace and style indexes, and the type index. Each sub-index
 * decides for itself whether to keep the container. Deletes and reindexes go to the same set of
 * indexes. Each index exposes an ID counter that changes on its edits, so a reader can tell the
 * index may have changed since its last read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Pelvetro.Engine;
using Pelvetro.VisualDisplay;

namespace Pelvetro.DataController
{
    /// <summary>
    /// Index of items whose type definition has the single class-name parameter form tested by
    /// IsClassName; Add ignores items of any other form.
    /// </summary>
    internal class ObjectIndexStyles
    {
        /// <summary>
        /// Change counter: rises on each accepted Add, on each Remove that finds the item, and on
        /// every Reindex. A Reindex that re-adds the item raises it by two.
        /// </summary>
        public int ID {get; private set;}

        private readonly List<ModuleItemContainer> objectList = new List<ModuleItemContainer>();

        internal ObjectIndexStyles()
        {
        }

        internal void Add(ModuleItemContainer itemContainer)
        {
            if (IsClassName(itemContainer.Item.TypeDefinition.TypeDefinition))
            {
                objectList.Add(itemContainer);
                ++ID;
            }
        }

        /// <summary>
        /// True only for a definition with exactly one parameter, fetched with index 1, whose
        /// NameID is NamesTypes.ClassName and which has no parameters of its own. Any other count,
        /// name or nested parameter gives false.
        /// </summary>
        private static bool IsClassName(MathOnlyObj typeDefinition)
        {
            if (typeDefinition.ParameterCount == 1)
            {
                MathOnlyObj parm = typeDefinition.Parameter(1);
                if (parm.NameID == NamesTypes.ClassName)
                {
                    if (parm.ParameterCount == 0) return true;
                }
            }
            return false;
        }

        internal void Remove(Engine.ModuleItem item)
        {
            // Items are matched by comparing ModuleItem with ==, and only the first matching
            // container is removed. An item that was never added leaves both the list and ID
            // unchanged.
            ModuleItemContainer container = objectList.Where(iC => iC.Item == item).FirstOrDefault();
            if (container != null)
            {
                objectList.Remove(container);
                ++ID;
            }
        }

        internal IEnumerable<int> GetNameIDList()
        {
            // Distinct collapses items that share a NameID, so two kept items with the same name
            // yield one ID.
            return objectList.Select(itemContainer => itemContainer.Item.NameID).Distinct();
        }

        internal void Reindex(ModuleItemContainer itemContainer)
        {
            // Removing and then calling Add re-tests the item, so one whose type definition
            // changed drops out of the index or joins it. Remove on a container not in the list
            // changes nothing.
            objectList.Remove(itemContainer);
            Add(itemContainer);
            ++ID;
        }
    }

    /// <summary>
    /// Keeps items whose type definition produces a MathTypeKey equal to the key given at
    /// construction; ObjectIndexer creates one instance for the namespace key and one for the
    /// notation key.
    /// </summary>
    internal class ObjectIndexByType
    {
        public int ID {get; private set;}
        internal MathTypeKey TypeKey;

        private readonly List<ModuleItemContainer> objectList = new List<ModuleItemContainer>();

        internal ObjectIndexByType(MathTypeKey key)
        {
            TypeKey = key;
        }

        internal void Add(ModuleItemContainer itemContainer)
        {
            // A fresh key is built from the item's current type definition on each call, so the
            // test reflects the definition at that moment.
            MathTypeKey key = new MathTypeKey(itemContainer.Item.TypeDefinition.TypeDefinition);
            if (TypeKey.Equals(key))
            {
                objectList.Add(itemContainer);
                ++ID;
            }
        }

        internal void Remove(Engine.ModuleItem item)
        {
            ModuleItemContainer container = objectList.Where(iC => iC.Item == item).FirstOrDefault();
            if (container != null)
            {
                objectList.Remove(container);
                ++ID;
            }
        }

        internal IEnumerable<int> GetNameIDList()
        {
            return objectList.Select(itemContainer => itemContainer.Item.NameID).Distinct();
        }

        /// <summary>
        /// Same remove-then-add pattern as the style index: the container stays only if its type
        /// still matches TypeKey, and ID rises even when nothing moved.
        /// </summary>
        internal void Reindex(ModuleItemContainer itemContainer)
        {
            objectList.Remove(itemContainer);
            Add(itemContainer);
            ++ID;
        }
    }

    public class ObjectIndexer : IIndexID
    {
        public int TypeIndexID {get {return typeIndex.ID;}}
        public int NotationIndexID {get {return notationList.ID;}}
        public int StyleIndexID {get {return styleListAll.ID;}}
        public int NamespaceIndexID {get {return namespaceList.ID;}}
        public IEnumerable<int> DeletedNameIds {get {return objectList.DeleteNameIds;}}

        private readonly ObjectIndexerObjectList objectList;
        private readonly ObjectIndexByType namespaceList;
        private readonly ObjectIndexByType notationList;
        private readonly ObjectIndexStyles styleListAll;
        private readonly TypeIndexer typeIndex;

        public ObjectIndexer()
        {
            objectList = new ObjectIndexerObjectList();
            namespaceList = new ObjectIndexByType(MathCommon.NamespaceKey);
            notationList = new ObjectIndexByType(MathCommon.NotationKey);
            styleListAll = new ObjectIndexStyles();
            typeIndex = new TypeIndexer();
        }

        /// <summary>
        /// Indexes every item in every namespace of an ObjectModule. Any other member type throws
        /// ArgumentOutOfRangeException before anything is added.
        /// </summary>
        internal void Add(Engine.MemberContainer container, Engine.MemberContainer owner)
        {
            if (container.Member is ObjectModule module)
            {
                foreach (ObjectModuleNamespace moduleNamespace in module.Items)
                {
                    foreach (ObjectModuleItem item in moduleNamespace)
                    {
                        // The same container instance goes into every index, and Reindex later
                        // hands the instance returned by the object list to List.Remove in the
                        // sub-indexes.
                        ModuleItemContainer itemContainer = new ModuleItemContainer(container, item, owner);
                        objectList.Add(itemContainer);
                        notationList.Add(itemContainer);
                        styleListAll.Add(itemContainer);
                        typeIndex.AddItem(item.Item);
                        // Only items in the "NamespaceObjects" member namespace are offered to the
                        // namespace index, which still applies its own type-key test.
                        if (itemContainer.Item.MemberNamespace == "NamespaceObjects") namespaceList.Add(itemContainer);
                    }
                }
            }
            else throw new ArgumentOutOfRangeException("container");
        }

        /// <summary>
        /// Single-item form of the module Add above, with the same steps and the same namespace
        /// filter.
        /// </summary>
        internal void Add(Engine.MemberContainer container, ObjectModuleItem item, Engine.MemberContainer owner)
        {
            ModuleItemContainer itemContainer = new ModuleItemContainer(container, item, owner);
            objectList.Add(itemContainer);
            notationList.Add(itemContainer);
            styleListAll.Add(itemContainer);
            typeIndex.AddItem(item.Item);
            if (itemContainer.Item.MemberNamespace == "NamespaceObjects") namespaceList.Add(itemContainer);
        }

        internal void Delete(Engine.MemberContainer container)
        {
            // A container not marked as an object module throws here, before any index is touched.
            if (container.Member.ExplorerNodeType != MemberType.ObjectModule) throw new ArgumentOutOfRangeException("container");
            if (container.Member is ObjectModule module)
            {
                foreach (ObjectModuleNamespace moduleNamespace in module.Items)
                {
                    foreach (ObjectModuleItem item in moduleNamespace)
                    {
                        notationList.Remove(item.Item);
                        styleListAll.Remove(item.Item);
                        namespaceList.Remove(item.Item);
                        typeIndex.DeleteItem(item.Item);
                    }
                }
            }
            // The object list is told about the whole container at once rather than per item,
            // after the sub-indexes have dropped each item.
            objectList.Remove(container);
        }

        internal void Delete(Engine.ModuleItem item)
        {
            objectList.Remove(item);
            namespaceList.Remove(item);
            notationList.Remove(item);
            styleListAll.Remove(item);
            typeIndex.DeleteItem(item);
        }

        internal void ReindexObject(Engine.ModuleItem item)
        {
            // The object list re-files the item and returns its container, which the other indexes
            // then re-test against their own filters. The type index is not reindexed here.
            ModuleItemContainer itemContainer = objectList.ReindexObject(item);
            namespaceList.Reindex(itemContainer);
            notationList.Reindex(itemContainer);
            styleListAll.Reindex(itemContainer);
        }

        internal void AddProperty(Engine.ObjectProperty property, Engine.ModuleItem item)
        {
            // Only type items feed the type index; for any other item the call does nothing.
            if (item.IsType)
            {
                MathObjectDefinition objectDefinition = null;
                // Searches the definitions filed under the item's NameID for the first one whose
                // ModuleItems contain this item. If none does, objectDefinition stays null and
                // null is passed to the type index.
                foreach (MathObjectDefinition list in objectList.GetObjectDefinition(item.NameID).Items)
                {
                    if (list.ModuleItems.Any(i => i.Item == item))
                    {
                        objectDefinition = list;
                        break;
                    }
                }
                typeIndex.AddProperty(item, objectDefinition);
            }
        }

        internal void RemoveProperty(Engine.ObjectProperty property, Engine.ModuleItem item)
        {
            typeIndex.RemoveProperty(item);
        }

        public IObjectTypeList GetObjectDefinitionList(int nameId)
        {
            return objectList.GetObjectDefinition(nameId);
        }

        public IEnumerator<ObjectDefinitionTypeList> GetEnumerator()
        {
            return objectList.GetEnumerator();
        }

        internal int UsageCount(Engine.ModuleItem objectDef)
        {
            return 0;
        }

        internal IEnumerable<ObjectNameMatch> GetAutocompleteList(string name)
        {
            return objectList.GetMatchingNames(name);
        }

        internal IEnumerable<MathInfo> GetTypeList(ITypeComparer typeComparer)
        {
            return typeIndex.GetTypeList(typeComparer);
        }

        internal IEnumerable<int> GetNamespaceList()
        {
            return namespaceList.GetNameIDList();
        }

        internal IEnumerable<int> GetNotationList()
        {
            return notationList.GetNameIDList();
        }

        internal IEnumerable<int> GetStyleList()
        {
            return styleListAll.GetNameIDList();
        }

        internal void Validate()
        {
            objectList.Validate();
        }

        internal void ClearDeleteList()
        {
            objectList.ClearDeleteList();
        }
    }
}
