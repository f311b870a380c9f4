/*
 * Central index of object module items. Each added item is wrapped in a ModuleItemContainer and
 * offered to a by-name list, a notation index, a style index and a type indexer. Items in the
 * "NamespaceObjects" namespace are also offered to a namespace index. Deletes and reindexes go to
 * the same indexes. The inner indexes' ID values are exposed through IIndexID so callers can
 * detect changes. Names whose lists were emptied by deletion accumulate in DeletedNameIds until
 * ClearDeleteList is called. Autocomplete, type-list and name-ID queries are forwarded to the
 * matching index.
 */
using Zenlavik.Engine;
using Zenlavik.VisualDisplay;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zenlavik.DataController
{
    public class ObjectIndexer : IIndexID
    {
        public int TypeIndexID => typeIndex.ID;
        public int NotationIndexID => notationList.ID;
        public int StyleIndexID => styleListAll.ID;
        public int NamespaceIndexID => namespaceList.ID;
        public IEnumerable<int> DeletedNameIds => objectList.DeleteNameIds;

        private readonly ObjectIndexerObjectList objectList;
        private readonly ObjectIndexByType namespaceList;
        private readonly ObjectIndexByType notationList;
        private readonly ObjectIndexStyles styleListAll;
        private readonly TypeIndexer typeIndex;

        public ObjectIndexer()
        {
            objectList = new ObjectIndexerObjectList();
            // namespaceList and notationList are the same class and differ only in the type key
            // they accept.
            namespaceList = new ObjectIndexByType(MathCommon.NamespaceKey);
            notationList = new ObjectIndexByType(MathCommon.NotationKey);
            styleListAll = new ObjectIndexStyles();
            typeIndex = new TypeIndexer();
        }

        internal void Add(MemberContainer container, MemberContainer owner)
        {
            // Only ObjectModule members are accepted; anything else throws
            // ArgumentOutOfRangeException. Every item of every namespace in the module gets its
            // own container, with owner passed through.
            if (container.Member is ObjectModule objectModule)
            {
                foreach (ObjectModuleNamespace objNameSpace in objectModule.Items)
                {
                    foreach (ObjectModuleItem objectModuleItem in objNameSpace)
                    {

                        ModuleItemContainer itemContainer = new ModuleItemContainer(container, objectModuleItem, owner);

                        objectList.Add(itemContainer);
                        // notationList and styleListAll filter by type themselves, so every
                        // container is offered to them. namespaceList is offered only
                        // "NamespaceObjects" items, which must then also match the namespace type
                        // key.
                        notationList.Add(itemContainer);
                        styleListAll.Add(itemContainer);

                        typeIndex.AddItem(objectModuleItem.Item);

                        if (itemContainer.Item.MemberNamespace == "NamespaceObjects")
                        {
                            namespaceList.Add(itemContainer);
                        }
                    }
                }
            }
            else
            {
                throw new ArgumentOutOfRangeException(nameof(container));
            }
        }

        /// <summary>
        /// Adds one item using the same steps as the whole-module overload.
        /// </summary>
        internal void Add(MemberContainer container, ObjectModuleItem item, MemberContainer owner)
        {
            ModuleItemContainer itemContainer = new ModuleItemContainer(container, item, owner);

            objectList.Add(itemContainer);
            notationList.Add(itemContainer);
            styleListAll.Add(itemContainer);

            typeIndex.AddItem(item.Item);
            if (itemContainer.Item.MemberNamespace == "NamespaceObjects")
            {
                namespaceList.Add(itemContainer);
            }
        }

        /// <summary>
        /// The member must be of type SymObject or ArgumentOutOfRangeException is thrown. The
        /// filtered indexes are cleared item by item only when the member is an ObjectModule.
        /// </summary>
        internal void Delete(MemberContainer container)
        {
            if (container.Member.ExplorerNodeType != MemberType.SymObject)
            {
                throw new ArgumentOutOfRangeException(nameof(container));
            }

            if (container.Member is ObjectModule objectModule)
            {
                foreach (ObjectModuleNamespace objNamespace in objectModule.Items)
                {
                    foreach (ObjectModuleItem objectModuleItem in objNamespace)
                    {
                        notationList.Remove(objectModuleItem.Item);
                        styleListAll.Remove(objectModuleItem.Item);
                        namespaceList.Remove(objectModuleItem.Item);
                        typeIndex.DeleteItem(objectModuleItem.Item);
                    }
                }
            }

            // The by-name list removes by container, and records names whose lists become empty in
            // DeletedNameIds.
            objectList.Remove(container);
        }

        internal void Delete(ModuleItem item)
        {
            objectList.Remove(item);

            namespaceList.Remove(item);
            notationList.Remove(item);
            styleListAll.Remove(item);

            typeIndex.DeleteItem(item);
        }

        /// <summary>
        /// objectList.ReindexObject throws if the item is not indexed under its name ID. The
        /// returned container is re-offered to each filtered index, which keeps or drops it
        /// according to its current type.
        /// </summary>
        internal void ReindexObject(ModuleItem item)
        {
            var itemContainer = objectList.ReindexObject(item);
            namespaceList.Reindex(itemContainer);
            notationList.Reindex(itemContainer);
            styleListAll.Reindex(itemContainer);
        }

        /// <summary>
        /// Only type items reach the type indexer, together with the definition that holds the
        /// item, or null if none does. The item's name ID must already be indexed, because
        /// GetObjectDefinition returns null otherwise and the loop would throw.
        /// </summary>
        internal void AddProperty(ObjectProperty property, ModuleItem item)
        {
            if (item.IsType)
            {
                MathObjectDefinition objectDef = null;
                foreach (MathObjectDefinition mathObjectDef in objectList.GetObjectDefinition(item.NameID).Items)
                {
                    if (mathObjectDef.ModuleItems.Count(i => i.Item == item) > 0)
                    {
                        objectDef = mathObjectDef;
                        break;
                    }
                }
                typeIndex.AddProperty(item, objectDef);
            }
        }

        internal void RemoveProperty(ObjectProperty property, ModuleItem item)
        {
            typeIndex.RemoveProperty(item);
        }

        /// <summary>
        /// Returns null for a name ID with no definitions.
        /// </summary>
        public IObjectTypeList GetObjectDefinitionList(int nameId)
        {
            return objectList.GetObjectDefinition(nameId);
        }

        public IEnumerator<ObjectDefinitionTypeList> GetEnumerator()
        {
            return objectList.GetEnumerator();
        }

        internal int UsageCount(ModuleItem objectDef)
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
