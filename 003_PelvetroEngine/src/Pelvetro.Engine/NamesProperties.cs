/*
 * Holds IDs for property and command names such as CommandParameters, ExpressionMode, Deprecated
 * and ImageContent, all registered under the group "Properties". SetupNames, which is public here,
 * stores the list first and then registers each of the 29 names in declaration order through
 * RegisterName; every field reads 0 before that.
 */
namespace Pelvetro.Engine;

public static class NamesProperties
{
    /// <summary>
    /// Set only by SetupNames; RegisterName reads it, so assigning it is the first statement of
    /// SetupNames.
    /// </summary>
    private static MathNameList internalNameList;

    /// <summary>
    /// Each field holds the int that the list's RegisterName returned for the text equal to the
    /// field's name.
    /// </summary>
    public static int CommandParameters;
    public static int CommandTarget;
    public static int ExpressionType;
    public static int Function;
    public static int ShortcutKey;
    public static int SetHasChanged;
    public static int RenderingNameList;
    public static int DisplayName;
    public static int ExpressionMode;
    public static int NameMode;
    public static int TextMode;
    public static int HighlightExpression;
    public static int Expression;
    public static int ExpressionList;
    public static int Normal;
    public static int DisplaySettings;
    public static int CommandList;
    public static int CommandGroups;
    public static int Highlight;
    public static int FromClipboard;
    public static int ModuleSettings;
    public static int Declarations;
    public static int Deprecated;
    public static int DeprecatedRename;
    public static int DeprecatedUpdate;
    public static int Height;
    public static int Width;
    /// <summary>
    /// The text "Properties" is also registered by NamesHidden with an empty group; the group
    /// argument is what separates the two calls.
    /// </summary>
    public static int Properties;
    public static int ImageContent;

    /// <summary>
    /// Calling this again with another list replaces the stored list and re-registers all 29 names
    /// against it.
    /// </summary>
    public static void SetupNames(MathNameList nameList)
    {
        internalNameList = nameList;
        CommandParameters = RegisterName("CommandParameters");
        CommandTarget = RegisterName("CommandTarget");
        ExpressionType = RegisterName("ExpressionType");
        Function = RegisterName("Function");
        ShortcutKey = RegisterName("ShortcutKey");
        SetHasChanged = RegisterName("SetHasChanged");
        RenderingNameList = RegisterName("RenderingNameList");
        DisplayName = RegisterName("DisplayName");
        ExpressionMode = RegisterName("ExpressionMode");
        NameMode = RegisterName("NameMode");
        TextMode = RegisterName("TextMode");
        HighlightExpression = RegisterName("HighlightExpression");
        Expression = RegisterName("Expression");
        ExpressionList = RegisterName("ExpressionList");
        Normal = RegisterName("Normal");
        DisplaySettings = RegisterName("DisplaySettings");
        CommandList = RegisterName("CommandList");
        CommandGroups = RegisterName("CommandGroups");
        Highlight = RegisterName("Highlight");
        FromClipboard = RegisterName("FromClipboard");
        ModuleSettings = RegisterName("ModuleSettings");
        Declarations = RegisterName("Declarations");
        Deprecated = RegisterName("Deprecated");
        DeprecatedRename = RegisterName("DeprecatedRename");
        DeprecatedUpdate = RegisterName("DeprecatedUpdate");
        Height = RegisterName("Height");
        Width = RegisterName("Width");
        Properties = RegisterName("Properties");
        ImageContent = RegisterName("ImageContent");
    }

    /// <summary>
    /// Declared after SetupNames but called only from it, so its position in the class has no
    /// effect on the order of registration.
    /// </summary>
    private static int RegisterName(string name)
    {
        return internalNameList.RegisterName(name, "Properties");
    }
}
