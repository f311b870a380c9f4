/*
 * Keeps ids for the names of the "Commands" namespace. SetupNames stores the list passed in and
 * registers all twenty-five names in the same order the fields are declared. Each field then holds
 * the id returned for the name spelled like it, and every field reads 0 until that call.
 */
using SymCore;

namespace Pelvetro.Engine;

public static class NamesCommands
{
    public static int IncreaseIndent;
    public static int DecreaseIndent;
    public static int NumberedList;
    public static int BulletedList;
    public static int ClearStyles;
    public static int Cut;
    public static int Copy;
    public static int Paste;
    public static int Backspace;
    public static int Enter;
    public static int Escape;
    public static int Delete;
    public static int Insert;
    public static int Tab;
    public static int ShiftLeftArrow;
    public static int ShiftRightArrow;
    public static int ShiftTab;
    public static int CtrlDelete;
    public static int CtrlInsert;
    public static int ApplyTextStyle;
    public static int Validate;
    public static int TextInput;
    public static int CommandShortcut;
    public static int CommandGroupShortcut;
    public static int StandardCommands;

    private static MathNameList internalNameList;

    /// <summary>
    /// Fixes the namespace to "Commands", so Copy and Paste here are separate registrations from
    /// the Copy and Paste fields of NamesCore, which use "Core". ModuleItem.IsCommand compares
    /// MemberNamespace against this same text.
    /// </summary>
    static int RegisterName(string name)
    {
        return internalNameList.RegisterName(name, "Commands");
    }
    /// <summary>
    /// Internal, so only code in this assembly can start registration; the stored list is used by
    /// every RegisterName call that follows.
    /// </summary>
    internal static void SetupNames(MathNameList nameList)
    {
        internalNameList = nameList;
        IncreaseIndent = RegisterName("IncreaseIndent");
        DecreaseIndent = RegisterName("DecreaseIndent");
        NumberedList = RegisterName("NumberedList");
        BulletedList = RegisterName("BulletedList");
        ClearStyles = RegisterName("ClearStyles");
        Cut = RegisterName("Cut");
        Copy = RegisterName("Copy");
        Paste = RegisterName("Paste");
        Backspace = RegisterName("Backspace");
        Enter = RegisterName("Enter");
        Escape = RegisterName("Escape");
        Delete = RegisterName("Delete");
        Insert = RegisterName("Insert");
        Tab = RegisterName("Tab");
        ShiftLeftArrow = RegisterName("ShiftLeftArrow");
        ShiftRightArrow = RegisterName("ShiftRightArrow");
        ShiftTab = RegisterName("ShiftTab");
        CtrlDelete = RegisterName("CtrlDelete");
        CtrlInsert = RegisterName("CtrlInsert");
        ApplyTextStyle = RegisterName("ApplyTextStyle");
        Validate = RegisterName("Validate");
        TextInput = RegisterName("TextInput");
        CommandShortcut = RegisterName("CommandShortcut");
        CommandGroupShortcut = RegisterName("CommandGroupShortcut");
        StandardCommands = RegisterName("StandardCommands");
    }

}
