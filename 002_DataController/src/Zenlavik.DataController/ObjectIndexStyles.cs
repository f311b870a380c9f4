/*
 * Indexes the containers whose type definition consists of exactly one ClassName parameter that
 * has no parameters of its own, and ignores all others. ID is incremented on every accepted add,
 * every removal and every reindex, so callers can detect that the index changed. GetNameIDList
 * returns the distinct name IDs of the indexed items.
 */
using System.Collections.Generic;
using System.Linq;
using Zenlavik.Engine;
using Zenlavik.VisualDisplay;

namespace Zenlavik.DataController
{
    internal class ObjectIndexStyles
    {
        public int ID { get; private set; }
        private readonly List<ModuleItemContainer> objectList = new List<ModuleItemContainer>();

        internal ObjectIndexStyles()
        {
        }

        internal void Add(ModuleItemContainer itemContainer)
        {
            if (IsClassName(itemContainer.Item.TypeDefinition.TypeDefinition))
            {
                objectList.Add(itemContainer);
                ID++;
            }
        }

        internal void Remove(ModuleItem item)
        {
            var itemContainer = objectList.Where(iC => iC.Item == item).FirstOrDefault();

            if (itemContainer != null)
            {
                objectList.Remove(itemContainer);
                ID++;
            }
        }

        internal IEnumerable<int> GetNameIDList()
        {
            // Distinct so that a name with several matching definitions is reported once.
            return objectList.Select(itemContainer => itemContainer.Item.NameID).Distinct();
        }

        internal void Reindex(ModuleItemContainer itemContainer)
        {
            objectList.Remove(itemContainer);
            Add(itemContainer);
            // Incremented even when the re-add was rejected, so every reindex counts as a change.
            ID++;
        }

        /// <summary>
        /// Parameters are numbered from 1 here. A type definition with a single parameter named
        /// ClassName with zero parameters returns true. Two parameters, or a ClassName parameter
        /// that has arguments, return false.
        /// </summary>
        private bool IsClassName(MathOnlyObj typeDefinition)
        {
            if (typeDefinition.ParameterCount == 1)
            {
                MathOnlyObj parameter1 = typeDefinition.Parameter(1);
                if (parameter1.NameID == NamesTypes.ClassName)
                {
                    if (parameter1.ParameterCount == 0)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
