/*
 * Keeps ids for the names registered in the "Core" namespace. SetupNames stores the list passed to
 * it, then registers every field's name through RegisterName in a sequence of its own, grouped by
 * blank lines that do not follow the field declarations. Each field holds 0 until its call runs,
 * and RegisterName would go through a null list if SetupNames had not stored one. One field,
 * GetTypeID, is registered under text that differs from its own name.
 */
namespace Pelvetro.Engine;

public static class NamesCore
{
    public static int Yes;
    public static int Maybe;

    /// <summary>
    /// Field declarations are grouped by blank lines only for reading; they carry no order into the
    /// name list.
    /// </summary>
    public static int GetKeyDefinitions;
    public static int GetModifierKeyDefinitions;
    public static int GetColorDefinitions;

    public static int GetCommandDefinitions;
    public static int GetLibraryDefinitions;
    public static int GetNamespaceDefinitions;
    public static int GetNotationDefinitions;
    public static int GetBuiltInFunctionDefinitions;
    public static int GetCodeFunctionDefinitions;
    public static int GetTypeInferenceFunctionDefinitions;
    public static int GetTypeObjectDefinitions;
    public static int GetExternalFunctions;

    public static int At;
    public static int Binding;
    public static int BindingList;
    public static int ClauseList;
    public static int CtrlSpace;
    public static int Declarations;

    public static int DefaultValue;
    public static int Define;
    public static int DynamicTyping;
    public static int EmptyBox;
    public static int Hyperlink;
    public static int In;
    public static int IsMember;
    public static int Keystroke;
    public static int Let;
    public static int NewClause;
    /// <summary>
    /// None is a registered name like the others: its field holds whatever id the list returns, not
    /// a null marker.
    /// </summary>
    public static int None;
    /// <summary>
    /// ObjectDefinition and ObjectName are the heads that ModuleItem's MathInfo constructor checks
    /// for: an ObjectDefinition with four parameters, whose first parameter is an ObjectName with
    /// two.
    /// </summary>
    public static int ObjectDefinition;
    public static int ObjectName;
    public static int PlainList;
    public static int QuickAccessList;
    public static int ResultType;
    public static int Set;
    public static int Space;
    public static int Subscript;
    public static int TestList;

    public static int Tree;
    public static int TypeLocation;
    public static int TypeUnion;
    public static int TypeIntersection;
    /// <summary>
    /// Copy and Paste share their text with fields of NamesCommands but are registered under
    /// "Core", so the two classes keep separate registrations.
    /// </summary>
    public static int Copy;
    public static int ExportModule;
    public static int Paste;
    public static int BulletOptions;
    public static int NumberingOptions;
    public static int StandardCommandList;
    public static int CommandLists;

    /// <summary>
    /// TypeCondition and TypeSetting are registered near the end, right after Subtype.
    /// </summary>
    public static int TypeCondition;
    public static int TypeSetting;

    public static int GetTermPairs;
    public static int GetTermPairsWithRequiredType;
    public static int GetTermPairsWithDeclarations;
    public static int GetRefinedTermPairs;
    public static int GetRefinedTermPairsWithDeclarations;
    public static int GetRefinedTermPairs2;
    public static int GetRefinedTermPairs3;
    public static int GetRefinedTermPairsPartial;
    public static int GetRefinedTermPairsPartialWithDeclarations;
    public static int GetRefineOrder;
    public static int GetRefineResults;
    public static int GetRefineCompound;
    public static int GetTypeLogged;
    public static int GetTypeID;
    public static int GetTypeWithRequiredType;
    public static int GetTypeWithDeclarations;
    public static int GetTypeOld;
    public static int GetTypeDefinitions;
    public static int GetTypeDefinitionsWithDeclarations;
    public static int EvaluateUnionIntersection;
    public static int ValidateSolution;
    public static int ValidateSolutionWithDeclarations;
    public static int ValidateMostGeneral;
    public static int GetTypeErrors;
    /// <summary>
    /// Subtype is declared among the type-inference fields but is registered with the last group,
    /// just after Set.
    /// </summary>
    public static int Subtype;
    public static int InstanceList;
    public static int Value;
    public static int ExpressionPlaceholder;
    public static int DeclarationPlaceholder;

    /// <summary>
    /// Set by SetupNames and read by every RegisterName call; it stays null until then.
    /// </summary>
    private static MathNameList internalNameList;

    /// <summary>
    /// Puts each name into the "Core" namespace and returns the id the list gives back.
    /// </summary>
    static int RegisterName(string name)
    {
        return internalNameList.RegisterName(name, "Core");
    }
    /// <summary>
    /// Internal, so registration can only be started from this assembly. Calling it again registers
    /// every name through the new list and overwrites each field.
    /// </summary>
    internal static void SetupNames(MathNameList nameList)
    {
        internalNameList = nameList;


        // Yes and Maybe are registered ahead of every other Core name.
        Yes = RegisterName("Yes");
        Maybe = RegisterName("Maybe");
        // GetColorDefinitions is declared before GetCommandDefinitions but registered after
        // GetLibraryDefinitions; only the calls below set the order.
        GetKeyDefinitions = RegisterName("GetKeyDefinitions");
        GetModifierKeyDefinitions = RegisterName("GetModifierKeyDefinitions");
        GetCommandDefinitions = RegisterName("GetCommandDefinitions");
        GetLibraryDefinitions = RegisterName("GetLibraryDefinitions");
        GetColorDefinitions = RegisterName("GetColorDefinitions");

        GetNamespaceDefinitions = RegisterName("GetNamespaceDefinitions");
        GetNotationDefinitions = RegisterName("GetNotationDefinitions");
        GetBuiltInFunctionDefinitions = RegisterName("GetBuiltInFunctionDefinitions");
        GetCodeFunctionDefinitions = RegisterName("GetCodeFunctionDefinitions");
        GetTypeInferenceFunctionDefinitions = RegisterName("GetTypeInferenceFunctionDefinitions");
        GetTypeObjectDefinitions = RegisterName("GetTypeObjectDefinitions");
        GetExternalFunctions = RegisterName("GetExternalFunctions");

        // The type-inference group starts here with GetTypeDefinitions, which the field list
        // declares much later.
        GetTypeDefinitions = RegisterName("GetTypeDefinitions");
        GetTypeDefinitionsWithDeclarations = RegisterName("GetTypeDefinitionsWithDeclarations");
        GetTermPairs = RegisterName("GetTermPairs");
        GetTermPairsWithRequiredType = RegisterName("GetTermPairsWithRequiredType");
        GetTermPairsWithDeclarations = RegisterName("GetTermPairsWithDeclarations");
        GetRefinedTermPairs = RegisterName("GetRefinedTermPairs");
        GetRefinedTermPairsWithDeclarations = RegisterName("GetRefinedTermPairsWithDeclarations");
        GetRefinedTermPairs2 = RegisterName("GetRefinedTermPairs2");
        GetRefinedTermPairs3 = RegisterName("GetRefinedTermPairs3");
        GetRefinedTermPairsPartial = RegisterName("GetRefinedTermPairsPartial");
        GetRefinedTermPairsPartialWithDeclarations = RegisterName("GetRefinedTermPairsPartialWithDeclarations");
        GetRefineOrder = RegisterName("GetRefineOrder");
        GetRefineResults = RegisterName("GetRefineResults");
        GetRefineCompound = RegisterName("GetRefineCompound");
        GetTypeLogged = RegisterName("GetTypeLogged");

        // The field is named GetTypeID but registered under the text "GetType", so a lookup of
        // "GetType" in Core gets this field's id. It is the only Core field whose registered text
        // differs from its name.
        GetTypeID = RegisterName("GetType");
        GetTypeWithRequiredType = RegisterName("GetTypeWithRequiredType");
        GetTypeWithDeclarations = RegisterName("GetTypeWithDeclarations");
        GetTypeOld = RegisterName("GetTypeOld");
        ValidateSolution = RegisterName("ValidateSolution");
        ValidateSolutionWithDeclarations = RegisterName("ValidateSolutionWithDeclarations");
        ValidateMostGeneral = RegisterName("ValidateMostGeneral");
        GetTypeErrors = RegisterName("GetTypeErrors");
        EvaluateUnionIntersection = RegisterName("EvaluateUnionIntersection");

        Copy = RegisterName("Copy");
        ExportModule = RegisterName("ExportModule");
        Paste = RegisterName("Paste");
        BulletOptions = RegisterName("BulletOptions");
        NumberingOptions = RegisterName("NumberingOptions");
        StandardCommandList = RegisterName("StandardCommandList");
        CommandLists = RegisterName("CommandLists");

        // The remaining names follow. Set and Subtype are registered after TypeIntersection, away
        // from where Set is declared among the earlier single names.
        At = RegisterName("At");
        Binding = RegisterName("Binding");
        BindingList = RegisterName("BindingList");
        ClauseList = RegisterName("ClauseList");
        CtrlSpace = RegisterName("CtrlSpace");
        Declarations = RegisterName("Declarations");
        DefaultValue = RegisterName("DefaultValue");
        Define = RegisterName("Define");
        DynamicTyping = RegisterName("DynamicTyping");
        EmptyBox = RegisterName("EmptyBox");
        Hyperlink = RegisterName("Hyperlink");
        In = RegisterName("In");
        IsMember = RegisterName("IsMember");
        Keystroke = RegisterName("Keystroke");
        Let = RegisterName("Let");
        NewClause = RegisterName("NewClause");
        None = RegisterName("None");
        ObjectDefinition = RegisterName("ObjectDefinition");
        ObjectName = RegisterName("ObjectName");
        PlainList = RegisterName("PlainList");
        QuickAccessList = RegisterName("QuickAccessList");
        ResultType = RegisterName("ResultType");
        Space = RegisterName("Space");
        Subscript = RegisterName("Subscript");
        TestList = RegisterName("TestList");
        Tree = RegisterName("Tree");
        TypeLocation = RegisterName("TypeLocation");
        TypeUnion = RegisterName("TypeUnion");
        TypeIntersection = RegisterName("TypeIntersection");
        Set = RegisterName("Set");
        Subtype = RegisterName("Subtype");
        TypeCondition = RegisterName("TypeCondition");
        TypeSetting = RegisterName("TypeSetting");
        InstanceList = RegisterName("InstanceList");
        Value = RegisterName("Value");
        ExpressionPlaceholder = RegisterName("ExpressionPlaceholder");
        // DeclarationPlaceholder is the last Core registration, so every field has been assigned
        // once this method returns.
        DeclarationPlaceholder = RegisterName("DeclarationPlaceholder");

    }
}
