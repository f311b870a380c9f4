/*
 * Holds integer ids for a fixed set of names, each registered in the "Active.Code" namespace of a
 * shared name list. SetupNames must run first: it stores the list, then fills every public field
 * in turn. Until then the fields hold 0, and RegisterName would call through a null list.
 */
using SymCore;

namespace Pelvetro.Engine;

public class NamesActiveDotCode
{
    public static int List;
    public static int ShowList;
    public static int ShowListCommand;
    public static int CommandResult;
    public static int Expression;
    public static int HighlightExpression;
    public static int DisplayExpression;
    public static int Clipboard;
    public static int Setting;

    private static MathNameList internalNameList;

    static int RegisterName(string name)
    {
        return internalNameList.RegisterName(name, "Active.Code");
    }
    public static void SetupNames(MathNameList nameList)
    {
        internalNameList = nameList;

        List = RegisterName("List");
        ShowList = RegisterName("ShowList");
        ShowListCommand = RegisterName("ShowListCommand");
        CommandResult = RegisterName("CommandResult");
        Expression = RegisterName("Expression");
        HighlightExpression = RegisterName("HighlightExpression");
        DisplayExpression = RegisterName("DisplayExpression");
        Clipboard = RegisterName("Clipboard");
        Setting = RegisterName("Setting");
    }
}
