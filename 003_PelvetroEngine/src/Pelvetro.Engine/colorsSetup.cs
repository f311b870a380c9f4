/*
 * Registers ARGB in the "Colors" namespace of the list passed to SetupNames and keeps its id,
 * which is 0 before that call.
 */
using SymCore;

namespace Pelvetro.Engine;

public static class NamesColors
{
    public static int ARGB;

    private static MathNameList internalNameList;

    static int RegisterName(string name)
    {
        return internalNameList.RegisterName(name, "Colors");
    }
    internal static void SetupNames(MathNameList nameList)
    {
        internalNameList = nameList;
        ARGB = RegisterName("ARGB");
    }

}
