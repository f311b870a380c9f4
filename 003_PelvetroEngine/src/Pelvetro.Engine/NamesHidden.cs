/*
 * Registers twelve names, from Properties and FindReplace to the margin and alignment names, and
 * keeps their IDs in static fields that stay 0 until SetupNames runs with a MathNameList.
 */
namespace Pelvetro.Engine;

public static class NamesHidden
{
    public static int Properties;
    public static int FindReplace;
    public static int SymClipboard;
    public static int Document;
    public static int LinkList;
    public static int LeftMargin;
    public static int CenterMargin;
    public static int RightMargin;
    public static int Align;
    public static int Left;
    public static int Center;
    public static int Right;

    private static MathNameList internalNameList;

    private static int RegisterName(string name)
    {
        // Unlike the sibling Names classes, the group argument passed here is empty.
        return internalNameList.RegisterName(name, "");
    }

    internal static void SetupNames(MathNameList nameList)
    {
        internalNameList = nameList;
        // The texts "Properties" and "Document" are also registered by NamesProperties and
        // NamesNotation, with different group arguments.
        Properties = RegisterName("Properties");
        FindReplace = RegisterName("FindReplace");
        SymClipboard = RegisterName("SymClipboard");
        Document = RegisterName("Document");
        // The registered text contains a space ("Link list"), so it does not match the field name,
        // unlike every other entry here.
        LinkList = RegisterName("Link list");
        LeftMargin = RegisterName("LeftMargin");
        CenterMargin = RegisterName("CenterMargin");
        RightMargin = RegisterName("RightMargin");
        Align = RegisterName("Align");
        Left = RegisterName("Left");
        Center = RegisterName("Center");
        Right = RegisterName("Right");
    }
}
