/*
 * Registers BuildRendering and the names Standard and Formatting under the group "Render";
 * "Standard" is also registered by NamesNotation under "Notations".
 */
namespace Pelvetro.Engine;

public static class NamesRender
{
    public static int BuildRendering;

    public static int Standard;
    public static int Formatting;

    private static MathNameList internalNameList;

    public static void SetupNames(MathNameList nameList)
    {
        internalNameList = nameList;
        BuildRendering = RegisterName("BuildRendering");
        Standard = RegisterName("Standard");
        Formatting = RegisterName("Formatting");
    }

    private static int RegisterName(string name)
    {
        return internalNameList.RegisterName(name, "Render");
    }
}
