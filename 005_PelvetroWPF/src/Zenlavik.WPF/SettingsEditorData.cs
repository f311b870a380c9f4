/*
 * Autocomplete options; the defaults are current library on and Both included.
 */
namespace Zenlavik.WPF
{
    public class AutocompleteSettings
    {
        public bool CurrentLibrary = true;
        public bool DisplayAll;
        public AutocompleteInclude Include = AutocompleteInclude.Both;
    }
}
