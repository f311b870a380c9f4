/*
 * Holds item list entries named ItemList. Its autocomplete locator comes from the first child that
 * has one, otherwise it is null.
 */
using Zenlavik.DataController;
using Zenlavik.Engine;
using Zenlavik.VisualDisplay;

namespace Zenlavik.WPF;

internal class ProcessItemListEntry : ProcessListEntryBase
{
    internal ProcessItemListEntry(CommandFunctionInfo functionInfo) : base(functionInfo, NamesActiveDotRegions.ItemList)
    {
    }

    internal override ILocator? GetAutocompleteLocator()
    {
        foreach (var entry in entries)
        {
            var locator = entry.GetAutocompleteLocator();

            if (locator != null)
                return locator;
        }

        return null;
    }    
}
