/*
 * Keeps IDs for the names Num, SciNum, Minus, On and Point, registered under the group "Math" by
 * SetupNames; the fields stay 0 until that call stores the list and fills them in order.
 */
using System.Numerics;

namespace Pelvetro.Engine;

public static class NamesMath
{
    public static int Num;
    public static int SciNum;
    public static int Minus;
    public static int On;
    public static int Point;

    private static MathNameList internalNameList;

    private static int RegisterName(string name)
    {
        return internalNameList.RegisterName(name, "Math");
    }

    internal static void SetupNames(MathNameList nameList)
    {
        internalNameList = nameList;
        Num = RegisterName("Num");
        SciNum = RegisterName("SciNum");
        Minus = RegisterName("Minus");
        On = RegisterName("On");
        Point = RegisterName("Point");
    }
}
