/*
 * List entry whose children are joined into an ItemList for the function; for autocomplete it
 * returns the locator of the first child, in list order, that offers one, or null when none does.
 */
using Pelvetro.DataController;
using Pelvetro.Engine;

namespace Pelvetro.WPF
{
    internal class ProcessItemListEntry : ProcessListEntryBase
    {
        internal ProcessItemListEntry(CommandFunctionInfo functionInfo) :
            base(functionInfo, NamesActiveDotRegions.ItemList) { }

        internal override ILocator GetAutocompleteLocator()
        {
            foreach (ProcessEntryBase entry in entries)
            {
                ILocator locator = entry.GetAutocompleteLocator();
                if (locator != null)
                {
                    return locator;
                }
            }
            return null;
        }
    }
}
