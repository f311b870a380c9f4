/*
 * Registers the notation names Automatic, Standard and Document under the group "Notations";
 * "Standard" and "Document" are also registered by NamesRender and NamesHidden with other groups.
 */
namespace Pelvetro.Engine;

public static class NamesNotation
{
    public static int Automatic;
    public static int Standard;
    public static int Document;

    private static MathNameList internalNameList;

    private static int RegisterName(string name)
    {
        return internalNameList.RegisterName(name, "Notations");
    }

    internal static void SetupNames(MathNameList nameList)
    {
        internalNameList = nameList;
        Automatic = RegisterName("Automatic");
        Standard = RegisterName("Standard");
        Document = RegisterName("Document");
    }
}
