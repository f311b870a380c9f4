/*
 * Keeps ids for the names of the "Code" namespace and tests whether a name and a parameter count
 * form a type definition. SetupNames stores the shared list and then runs four setup methods in a
 * fixed order, each registering one group through RegisterName. The order of those calls, not the
 * order of the field declarations, sets the order in which names reach the list. IsTypeDefinition
 * reads TypeDefinition and TypeDefinition1, so its answers mean something only after SetupNames
 * has run.
 */
using System.Dynamic;

namespace Pelvetro.Engine;

public static class NamesCode
{
    public static int Assert;
    public static int AssertList;
    public static int Bindings;
    public static int CatchNull;
    public static int ElseList;
    public static int Match;
    public static int MatchIn;
    public static int MatchInIndexed;
    public static int MatchParameters;
    public static int OnParameters;
    public static int Range;
    public static int UnitTest;
    public static int UnitTestGenerator;

    public static int List;
    public static int ParameterInfo;
    public static int ParameterList;
    public static int UnitTestResult;

    public static int NamespaceDefinition;
    public static int TypeDefinition;
    public static int TypeDefinition1;
    public static int FunctionCall;

    public static int GetExporters;
    public static int GetCopyExporters;
    public static int GetImporters;

    public static int CommandResult;
    public static int Expression;
    public static int HighlightExpression;
    public static int DisplayExpression;
    public static int Clipboard;
    public static int Setting;

    public static int Break;
    public static int Exception;
    public static int Null;
    public static int Return;

    public static int StackOverflow;

    public static int Autocomplete;
    public static int AutocompleteIgnore;
    public static int BuildAll;
    public static int Commutative;
    public static int Monoid;
    public static int ObjectGenerator;
    public static int Override;
    public static int IsVariable;

    private static MathNameList internalNameList;

    /// <summary>
    /// Two forms count: TypeDefinition with exactly one parameter, or TypeDefinition1 with exactly
    /// two. For example, (TypeDefinition, 2) and (TypeDefinition1, 1) both give false, and any
    /// other name gives false whatever the count.
    /// </summary>
    public static bool IsTypeDefinition(int nameId, int paramCount)
    {
        if (nameId == TypeDefinition && paramCount == 1)
        {
            return true;
        }
        if (nameId == TypeDefinition1 && paramCount == 2)
        {
            return true;
        }
        return false;
    }
    /// <summary>
    /// internalNameList must be set before the group methods run, since each of them registers
    /// through it.
    /// </summary>
    public static void SetupNames(MathNameList nameList)
    {
        internalNameList = nameList;
        SetupExecutableCodeObjects();
        SetupNonExecutableCodeObjects();
        SetupNullTypedObjects();
        SetupCodeProperties();
    }

    /// <summary>
    /// First group, registered in alphabetical order from Assert to UnitTestGenerator.
    /// </summary>
    private static void SetupExecutableCodeObjects()
    {
        Assert = RegisterName("Assert");
        AssertList = RegisterName("AssertList");
        Bindings = RegisterName("Bindings");
        CatchNull = RegisterName("CatchNull");
        ElseList = RegisterName("ElseList");
        Match = RegisterName("Match");
        MatchIn = RegisterName("MatchIn");
        MatchInIndexed = RegisterName("MatchInIndexed");
        MatchParameters = RegisterName("MatchParameters");
        OnParameters = RegisterName("OnParameters");
        Range = RegisterName("Range");
        UnitTest = RegisterName("UnitTest");
        UnitTestGenerator = RegisterName("UnitTestGenerator");
    }

    /// <summary>
    /// Second group. CommandResult, Expression, HighlightExpression, DisplayExpression, Clipboard
    /// and Setting share their text with fields of NamesActiveDotCode but are registered here under
    /// "Code", so the two classes hold separate registrations.
    /// </summary>
    private static void SetupNonExecutableCodeObjects()
    {
        CommandResult = RegisterName("CommandResult");
        FunctionCall = RegisterName("FunctionCall");
        GetExporters = RegisterName("GetExporters");
        GetCopyExporters = RegisterName("GetCopyExporters");
        GetImporters = RegisterName("GetImporters");
        List = RegisterName("List");
        NamespaceDefinition = RegisterName("NamespaceDefinition");
        ParameterInfo = RegisterName("ParameterInfo");
        ParameterList = RegisterName("ParameterList");
        TypeDefinition = RegisterName("TypeDefinition");
        TypeDefinition1 = RegisterName("TypeDefinition1");
        UnitTestResult = RegisterName("UnitTestResult");
        Expression = RegisterName("Expression");
        HighlightExpression = RegisterName("HighlightExpression");
        DisplayExpression = RegisterName("DisplayExpression");
        Clipboard = RegisterName("Clipboard");
        Setting = RegisterName("Setting");
        StackOverflow = RegisterName("StackOverflow");
    }

    /// <summary>
    /// Third group; it runs after the second, so these names follow StackOverflow in registration
    /// order.
    /// </summary>
    private static void SetupNullTypedObjects()
    {
        Break = RegisterName("Break");
        Exception = RegisterName("Exception");
        Null = RegisterName("Null");
        Return = RegisterName("Return");
    }

    /// <summary>
    /// Last group; IsVariable is registered between Commutative and Monoid even though its field is
    /// declared after Override.
    /// </summary>
    private static void SetupCodeProperties()
    {
        Autocomplete = RegisterName("Autocomplete");
        AutocompleteIgnore = RegisterName("AutocompleteIgnore");
        BuildAll = RegisterName("BuildAll");
        Commutative = RegisterName("Commutative");
        IsVariable = RegisterName("IsVariable");
        Monoid = RegisterName("Monoid");
        ObjectGenerator = RegisterName("ObjectGenerator");
        Override = RegisterName("Override");
    }

    /// <summary>
    /// Every name from this class goes into the "Code" namespace, and the list must already have
    /// been set by SetupNames.
    /// </summary>
    static int RegisterName(string name)
    {
        return internalNameList.RegisterName(name, "Code");
    }
}
