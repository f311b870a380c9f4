/*
 * Keeps the module item containers whose type definition yields a given type key, and ignores all
 * others on Add. ID is incremented on each accepted add, each removal and each reindex, so callers
 * can compare ID values to tell that the index changed. GetNameIDList reports each name once.
 */
using System.Collections.Generic;
using System.Linq;
using Zenlavik.Engine;
using Zenlavik.VisualDisplay;

namespace Zenlavik.DataController
{
    internal class ObjectIndexByType
    {
        public int ID { get; private set; }
        internal MathTypeKey TypeKey;
        private readonly List<ModuleItemContainer> objectList = new List<ModuleItemContainer>();

        internal ObjectIndexByType(MathTypeKey key)
        {
            TypeKey = key;
        }

        internal void Add(ModuleItemContainer itemContainer)
        {
            MathTypeKey itemKey = new MathTypeKey(itemContainer.Item.TypeDefinition.TypeDefinition);
            // The key is rebuilt from the item's current type definition every time, so Reindex
            // drops an item whose type no longer matches.
            if (TypeKey.Equals(itemKey))
            {
                objectList.Add(itemContainer);
                ID++;
            }
        }

        internal void Remove(ModuleItem item)
        {
            // Matches by item reference rather than by container, and removes only the first
            // match.
            var itemContainer = objectList.Where(iC => iC.Item == item).FirstOrDefault();

            if (itemContainer != null)
            {
                objectList.Remove(itemContainer);
                ID++;
            }
        }
        internal IEnumerable<int> GetNameIDList()
        {
            return objectList.Select(itemContainer => itemContainer.Item.NameID).Distinct();
        }

        internal void Reindex(ModuleItemContainer itemContainer)
        {
            objectList.Remove(itemContainer);
            Add(itemContainer);
            // Increments even when the re-add was rejected, so every reindex counts as a change;
            // an accepted re-add increments ID twice.
            ID++;
        }
    }
}
