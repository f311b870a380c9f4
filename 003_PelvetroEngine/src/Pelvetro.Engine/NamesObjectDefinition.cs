/*
 * Registers three object-definition names and uses two of them in IsRenderingDefinition, which
 * decides from a MathOnlyObj's NameID and parameter count whether it is a rendering definition.
 * SetupNames is public here and has to run first.
 */
namespace Pelvetro.Engine;

public static class NamesObjectDefinition
{
    public static int NamespaceDefinition;
    public static int RenderingDefinition;
    public static int RenderingDefinition1;

    private static MathNameList internalNameList;

    /// <summary>
    /// Accepts RenderingDefinition with one or two parameters and RenderingDefinition1 with exactly
    /// two; e.g. RenderingDefinition with three parameters, or RenderingDefinition1 with one,
    /// returns false.
    /// </summary>
    public static bool IsRenderingDefinition(MathOnlyObj renderingDef)
    {
        // Before SetupNames both IDs are 0, so an object whose NameID is 0 with one or two
        // parameters would also match.
        if (renderingDef.NameID == RenderingDefinition
                && renderingDef.ParameterCount == 1)
        {
            return true;
        }
        else if (renderingDef.NameID == RenderingDefinition
                && renderingDef.ParameterCount == 2)
        {
            return true;
        }
        else if (renderingDef.NameID == RenderingDefinition1
                && renderingDef.ParameterCount == 2)
        {
            return true;
        }

        return false;
    }

    private static int RegisterName(string name)
    {
        return internalNameList.RegisterName(name, "ObjectDefinition");
    }

    public static void SetupNames(MathNameList nameList)
    {
        internalNameList = nameList;
        NamespaceDefinition = RegisterName("NamespaceDefinition");
        RenderingDefinition = RegisterName("RenderingDefinition");
        RenderingDefinition1 = RegisterName("RenderingDefinition1");
    }
}
