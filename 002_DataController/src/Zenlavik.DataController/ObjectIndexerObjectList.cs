/*
 * Maps each name ID to the ObjectDefinitionTypeList holding that name's definitions. A list is
 * created on the first add for a name and removed from the map once it becomes empty. Each name
 * removed this way is also put in a set of deleted name IDs, which stays filled until
 * ClearDeleteList is called. GetMatchingNames scores every name against a search string through
 * ObjectNameMatch and returns only the matches with the highest score, sorted.
 */
using Zenlavik.Engine;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zenlavik.DataController
{
    internal class ObjectIndexerObjectList
    {
        public IEnumerable<int> DeleteNameIds => deleteNameIdList;

        /// <summary>
        /// A HashSet, so a name deleted more than once appears once.
        /// </summary>
        private readonly HashSet<int> deleteNameIdList = new HashSet<int>();
        private readonly Dictionary<int, ObjectDefinitionTypeList> itemList = new Dictionary<int, ObjectDefinitionTypeList>();

        internal ObjectIndexerObjectList()
        {
        }

        internal void Add(ModuleItemContainer indexerItem)
        {
            if (!itemList.ContainsKey(indexerItem.Item.NameID))
            {
                ObjectDefinitionTypeList objectType = new ObjectDefinitionTypeList(indexerItem);
                itemList.Add(objectType.NameID, objectType);
            }
            else
            {
                var item = itemList[indexerItem.Item.NameID];
                item.Add(indexerItem);
            }
        }

        internal void Remove(MemberContainer container)
        {
            // Empty lists are collected first and removed after the loop, because removing from
            // the dictionary while enumerating its values would throw.
            List<ObjectDefinitionTypeList> emptyItems = null;
            foreach (var item in itemList.Values)
            {
                item.Remove(container);
                if (item.Count == 0)
                {
                    if (emptyItems == null)
                    {
                        emptyItems = new List<ObjectDefinitionTypeList>();
                    }
                    emptyItems.Add(item);
                }
            }
            if (emptyItems != null)
            {
                foreach (var item in emptyItems)
                {
                    itemList.Remove(item.NameID);
                    deleteNameIdList.Add(item.NameID);
                }
            }
        }

        internal void Remove(ModuleItem item)
        {
            // Unknown name IDs are ignored.
            if (itemList.ContainsKey(item.NameID))
            {
                var objectDef = itemList[item.NameID];

                objectDef.Remove(item);
                if (objectDef.Count == 0)
                {
                    itemList.Remove(item.NameID);
                    deleteNameIdList.Add(item.NameID);
                }
            }
        }

        internal ObjectDefinitionTypeList GetObjectDefinition(int nameId)
        {
            if (!itemList.ContainsKey(nameId))
            {
                return null;
            }
            return itemList[nameId];
        }

        public IEnumerator<ObjectDefinitionTypeList> GetEnumerator()
        {
            return itemList.Values.GetEnumerator();
        }

        internal IEnumerable<ObjectNameMatch> GetMatchingNames(string searchStr)
        {
            // Starting at 2 means a name is listed only if its best MatchCount is at least 2. A
            // higher score clears earlier results: if one name scores 3 and a later one scores 4,
            // only the names scoring 4 remain.
            int maxMatch = 2;
            List<ObjectNameMatch> matchList = new List<ObjectNameMatch>();

            foreach (var item in itemList.Values)
            {
                // Every position where the name has the search string's first character, compared
                // case-insensitively, is tried as a start, and the best result per name is kept.
                List<int> startPositionList = GetStartingPositions(searchStr, item.Name);
                ObjectNameMatch bestMatch = null;

                foreach (int matchPosition in startPositionList)
                {
                    ObjectNameMatch nameMatch = new ObjectNameMatch(searchStr, item, matchPosition);
                    if (bestMatch == null)
                    {
                        // The first candidate is accepted only with MatchCount above 1. Later
                        // candidates replace it through IsBetterMatch.
                        if (nameMatch.MatchCount > 1) //changed 2/5/2025 to show contain matches as well as prefix matches.  This should always be > 1.
                        {
                            bestMatch = nameMatch;
                        }
                    }
                    else
                    {
                        if (IsBetterMatch(nameMatch, bestMatch))
                        {
                            bestMatch = nameMatch;
                        }
                    }
                }
                if (bestMatch != null)
                {
                    if (bestMatch.MatchCount > maxMatch)
                    {
                        matchList.Clear();
                        maxMatch = bestMatch.MatchCount;
                    }
                    if (bestMatch.MatchCount == maxMatch)
                    {
                        matchList.Add(bestMatch);
                    }
                }
            }
            // Ordering comes from ObjectNameMatch's own comparison.
            matchList.Sort();

            foreach (var nameMatch in matchList)
            {
                yield return nameMatch;
            }
        }

        /// <summary>
        /// A higher MatchCount wins; on a tie, fewer MatchGroups wins. For example, a count of 3
        /// with 1 group beats a count of 3 with 2 groups.
        /// </summary>
        private bool IsBetterMatch(ObjectNameMatch newMatch, ObjectNameMatch bestMatch)
        {
            if (newMatch.MatchCount > bestMatch.MatchCount)
            {
                return true;
            }
            else
            {
                return newMatch.MatchCount == bestMatch.MatchCount
                      && newMatch.MatchGroups.Count < bestMatch.MatchGroups.Count;
            }
        }

        private List<int> GetStartingPositions(string searchString, string nameString)
        {
            List<int> startPositions = new List<int>();
            // searchString must not be empty, because index 0 would throw
            // IndexOutOfRangeException.
            char firstChar = Char.ToLower(searchString[0]);
            for (int i = 0; i < nameString.Length; i++)
            {
                if (Char.ToLower(nameString[i]) == firstChar)
                {
                    startPositions.Add(i);
                }
            }

            return startPositions;
        }

        /// <summary>
        /// Removing and re-adding the item within the same name's list files it under its current
        /// type key. Throws when the name ID or the item is not found.
        /// </summary>
        internal ModuleItemContainer ReindexObject(ModuleItem item)
        {
            if (itemList.ContainsKey(item.NameID))
            {
                var objectDef = itemList[item.NameID];

                var itemContainer = objectDef.Remove(item) ?? throw new Exception("Invalid ReindexObject");
                objectDef.Add(itemContainer);
                return itemContainer;
            }
            else
            {
                throw new Exception("Invalid ReindexObject");
            }
        }

        /// <summary>
        /// Passes each dictionary key so the list can check that it is stored under its own name
        /// ID.
        /// </summary>
        internal void Validate()
        {
            foreach (var item in itemList)
            {
                int id = item.Key;
                item.Value.Validate(id);
            }
        }

        public void ClearDeleteList()
        {
            deleteNameIdList.Clear();
        }
    }
}
