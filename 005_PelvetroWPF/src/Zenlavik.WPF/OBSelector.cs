/*
 * Filters object definitions for the object browser. Selector items are kept in four groups keyed
 * by selector type, and a group can also be marked as wholly selected. A definition passes when it
 * matches the optional name search and, for each group not marked wholly selected, at least one
 * item in that group includes it. IsValid rejects a setup in which such a group has no items,
 * because that group would exclude everything.
 */
using Zenlavik.DataController;
using Zenlavik.Engine;
using System.Collections.Generic;

namespace Zenlavik.WPF
{
    public class OBSelector
    {
        private readonly List<OBSelectorType> allSelected = new List<OBSelectorType>();
        private readonly Dictionary<OBSelectorType, List<OBSelectorItem>> selectorGroups = new Dictionary<OBSelectorType, List<OBSelectorItem>>();
        private readonly OBObjectNameSelector nameSelector;
        /// <summary>
        /// Written by IsValid; it is left empty after a check that passes.
        /// </summary>
        public string ValidationErrorText = string.Empty;


        public static string GroupName(OBSelectorType groupType)
        {
            switch (groupType)
            {
                case OBSelectorType.Additional:
                    return "Additional selections";
                case OBSelectorType.Library:
                    return "Document and libraries";
                case OBSelectorType.Namespace:
                    return "Namespaces";
                case OBSelectorType.Type:
                    return "Types";
            }
            // Reached for any type without a group label, such as ObjectName.
            throw new System.ArgumentOutOfRangeException(nameof(groupType));
        }

        /// <summary>
        /// Resets the error text on each read, then stops at the first group that is neither wholly
        /// selected nor has any items.
        /// </summary>
        public bool IsValid
        {
            get
            {
                ValidationErrorText = string.Empty;
                foreach (var entry in selectorGroups)
                {
                    // we have at least one selection needed, and nothing is selected in that entry
                    if (!allSelected.Contains(entry.Key) && entry.Value.Count == 0)
                    {
                        ValidationErrorText = $"Each group in the tree must have at least one item selected.  The \"{GroupName(entry.Key)}\" group is empty.";
                        return false;
                    }
                }
                return true;
            }
        }

        public OBSelector(string searchName)
        {
            // An empty search name turns off name filtering; a null name throws on Length.
            nameSelector = searchName.Length > 0 ? new OBObjectNameSelector(searchName) : null;
            // Only these four types have groups; Add with an item of any other type throws
            // KeyNotFoundException.
            selectorGroups.Add(OBSelectorType.Library, new List<OBSelectorItem>());
            selectorGroups.Add(OBSelectorType.Type, new List<OBSelectorItem>());
            selectorGroups.Add(OBSelectorType.Namespace, new List<OBSelectorItem>());
            selectorGroups.Add(OBSelectorType.Additional, new List<OBSelectorItem>());
        }

        /// <summary>
        /// Example: Library holds library A, Type is marked wholly selected, and Namespace and
        /// Additional hold one matching item each. A definition owned by A then passes; one owned
        /// only by library B fails at the Library group.
        /// </summary>
        internal bool Includes(IObjectDefinition objDef)
        {
            bool includes = true;
            if (nameSelector != null)
            {
                if (!nameSelector.Includes(objDef))
                    includes = false;
            }

            if (includes)
            {
                foreach (OBSelectorType key in selectorGroups.Keys)
                {
                    if (!allSelected.Contains(key))
                    {
                        bool groupIncludes = false;
                        foreach (OBSelectorItem item in selectorGroups[key])
                        {
                            if (item.Includes(objDef))
                            {
                                groupIncludes = true;
                                break;
                            }
                        }

                        if (!groupIncludes)
                        {
                            includes = false;
                            break;
                        }
                    }
                }
            }
            return includes;
        }

        internal void AllSelected(OBSelectorType whichType)
        {
            // Adding the same type twice is harmless, since only Contains is checked.
            allSelected.Add(whichType);
        }

        internal void Add(OBSelectorItem selectorItem)
        {
            selectorGroups[selectorItem.WhichSelector].Add(selectorItem);
        }
    }
}
