/*
 * List entry whose children are joined into a ContentList for the function; for autocomplete it
 * returns the locator of the first child, in list order, that offers one, or null when none does.
 */
using Pelvetro.DataController;
using Pelvetro.Engine;

namespace Pelvetro.WPF
{
    internal class ProcessContentListEntry : ProcessListEntryBase
    {
        public ProcessContentListEntry(CommandFunctionInfo functionInfo) :
            base(functionInfo, NamesActiveDotRegions.ContentList) { }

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
