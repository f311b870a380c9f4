/*
 * Registers the region and formatting names, such as FormattedRegion, Paragraph, the bullet,
 * numbered, margin and border formats, and the item operations InsertItem and DeleteItems, under
 * the group "Regions". The fields stay 0 until SetupNames stores the MathNameList and fills them.
 */
namespace Pelvetro.Engine;

public static class NamesRegions
{
    public static int AutoNumberGroup;
    public static int AutoNumberValue;
    public static int BorderFormat;
    public static int BulletFormat;
    public static int CanFormat;
    public static int ContentList;
    public static int FormattedRegion;
    public static int ItemList;
    public static int MarginFormat;
    public static int NumberedFormat;
    public static int Paragraph;
    public static int Items;
    public static int InsertItem;
    public static int DeleteItems;

    private static MathNameList internalNameList;

    private static int RegisterName(string name)
    {
        return internalNameList.RegisterName(name, "Regions");
    }

    /// <summary>
    /// Internal, so only code in this assembly can run the registration; a second call replaces the
    /// stored list and registers every name again.
    /// </summary>
    internal static void SetupNames(MathNameList nameList)
    {
        internalNameList = nameList;
        AutoNumberGroup = RegisterName("AutoNumberGroup");
        AutoNumberValue = RegisterName("AutoNumberValue");
        BorderFormat = RegisterName("BorderFormat");
        BulletFormat = RegisterName("BulletFormat");
        CanFormat = RegisterName("CanFormat");
        ContentList = RegisterName("ContentList");
        FormattedRegion = RegisterName("FormattedRegion");
        ItemList = RegisterName("ItemList");
        MarginFormat = RegisterName("MarginFormat");
        // Paragraph is registered before NumberedFormat, the reverse of their declaration order.
        Paragraph = RegisterName("Paragraph");
        NumberedFormat = RegisterName("NumberedFormat");
        Items = RegisterName("Items");
        InsertItem = RegisterName("InsertItem");
        DeleteItems = RegisterName("DeleteItems");
    }
}
