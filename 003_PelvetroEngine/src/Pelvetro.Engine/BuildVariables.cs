/*
 * Registers BuildClause in the "Build" namespace of the list passed to SetupNames and keeps its
 * id, which is 0 before that call.
 */
namespace Pelvetro.Engine;

public static class NamesBuild
{
    public static int BuildClause;
    private static MathNameList internalNameList;
    static int RegisterName(string name)
    {
        return internalNameList.RegisterName(name, "Build");
    }
    internal static void SetupNames(MathNameList nameList)
    {
        internalNameList = nameList;
        BuildClause = RegisterName("BuildClause");
    }
}
