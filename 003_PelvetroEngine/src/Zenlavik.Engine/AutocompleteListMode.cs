/*
 * Modes for showing an autocomplete list and categories for how its entries display.
 */
namespace Zenlavik.Engine
{
    public enum AutocompleteListMode { Expression, Space, CtrlSpace }
    public enum AutocompleteDisplayType { Compatible, TypeError, AutocompleteIgnore, Invalid }
}
