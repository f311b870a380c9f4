/*
 * Keeps ids for six names registered in the "Active.Regions" namespace. SetupNames stores the
 * given list and must be called before any field is read, since each field stays 0 until its
 * RegisterName call returns.
 */
using SymCore;

namespace Pelvetro.Engine;

public class NamesActiveDotRegions
{
    public static int ContentList;
    public static int FormattedRegion;
    public static int ItemList;
    public static int Items;
    public static int InsertItem;
    public static int DeleteItems;
    private static MathNameList internalNameList;
    /// <summary>
    /// Every name here goes into the same namespace, so callers pass only the bare name.
    /// </summary>
    static int RegisterName(string name)
    {
        return internalNameList.RegisterName(name, "Active.Regions");
    }
    internal static void SetupNames(MathNameList nameList)
    {
        internalNameList = nameList;

        ContentList = RegisterName("ContentList");
        FormattedRegion = RegisterName("FormattedRegion");
        ItemList = RegisterName("ItemList");
        Items = RegisterName("Items");
        InsertItem = RegisterName("InsertItem");
        DeleteItems = RegisterName("DeleteItems");
    }
}
