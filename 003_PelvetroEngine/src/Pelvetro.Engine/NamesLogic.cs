/*
 * Keeps IDs for the logic names True, False, Equal, NotEqual and AndList, each registered under
 * the group "Logic" when SetupNames is given a MathNameList; before that call every field reads 0.
 */
namespace Pelvetro.Engine;

public static class NamesLogic
{
    public static int True;
    public static int False;
    public static int Equal;
    public static int NotEqual;
    public static int AndList;

    private static MathNameList internalNameList;

    private static int RegisterName(string name)
    {
        return internalNameList.RegisterName(name, "Logic");
    }

    internal static void SetupNames(MathNameList nameList)
    {
        internalNameList = nameList;
        True = RegisterName("True");
        False = RegisterName("False");
        Equal = RegisterName("Equal");
        NotEqual = RegisterName("NotEqual");
        AndList = RegisterName("AndList");
    }
}
