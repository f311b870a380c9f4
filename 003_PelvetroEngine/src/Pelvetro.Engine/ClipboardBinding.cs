/*
 * Keeps ids for five names registered in the "Clipboard" namespace, in field order. Expression
 * here is a separate registration from the fields of the same name in NamesCode and
 * NamesActiveDotCode, which use other namespaces.
 */
namespace Pelvetro.Engine;

public static class NamesClipboard
{
    public static int ClipboardList;
    public static int ClipboardItem;
    public static int Expression;
    public static int Image;
    public static int Text;
    private static MathNameList internalNameList;
    static int RegisterName(string name)
    {
        return internalNameList.RegisterName(name, "Clipboard");
    }
    internal static void SetupNames(MathNameList nameList)
    {
        internalNameList = nameList;
        ClipboardList = RegisterName("ClipboardList");
        ClipboardItem = RegisterName("ClipboardItem");
        Expression = RegisterName("Expression");
        Image = RegisterName("Image");
        Text = RegisterName("Text");
    }
}
