/*
 * Registers the single name AutocompleteShortcut in the "Active.Commands" namespace of the list
 * given to SetupNames, and keeps its id; the field stays 0 until then.
 */
namespace Pelvetro.Engine;

public static class NamesActiveDotCommands
{
    public static int AutocompleteShortcut;

    private static MathNameList internalNameList;

    static int RegisterName(string name)
    {
        return internalNameList.RegisterName(name, "Active.Commands");
    }
    internal static void SetupNames(MathNameList nameList)
    {
        internalNameList = nameList;
        AutocompleteShortcut = RegisterName("AutocompleteShortcut");
    }

}
