
/*
 * Keeps ids for ten names registered in the "ExecutionDetails" namespace, filled by SetupNames in
 * declaration order. Binding and UnitTest share their text with fields of NamesCore and NamesCode
 * but are registered here under "ExecutionDetails", so each class holds its own registration.
 * Every field reads 0 until SetupNames runs.
 */
namespace Pelvetro.Engine;

public static class NamesExecutionDetails
{
    public static int Binding;
    public static int Function;
    public static int InternalFunction;
    public static int Clause;
    public static int UnitTest;
    public static int PatternMatchFailed;
    public static int MatchDetail;
    public static int ConditionDetail;
    public static int MultipleMatches;
    public static int MatchFailed;

    private static MathNameList internalNameList;

    static int RegisterName(string name)
    {
        return internalNameList.RegisterName(name, "ExecutionDetails");
    }
    internal static void SetupNames(MathNameList nameList)
    {
        internalNameList = nameList;
        Binding = RegisterName("Binding");
        Function = RegisterName("Function");
        InternalFunction = RegisterName("InternalFunction");
        Clause = RegisterName("Clause");
        UnitTest = RegisterName("UnitTest");
        PatternMatchFailed = RegisterName("PatternMatchFailed");
        MatchDetail = RegisterName("MatchDetail");
        ConditionDetail = RegisterName("ConditionDetail");
        MultipleMatches = RegisterName("MultipleMatches");
        MatchFailed = RegisterName("MatchFailed");
    }

}
