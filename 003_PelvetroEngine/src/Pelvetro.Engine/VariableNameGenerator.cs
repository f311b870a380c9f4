/*
 * Hands out successive variable name IDs, starting after the registered name "a". Each Next
 * advances through GenerateNextVariableName, so the first call returns the successor of "a".
 */
namespace Pelvetro.Engine
{
    public class VariableNameGenerator
    {
        int nextVariableName;

        public VariableNameGenerator()
        {
            nextVariableName = MathCommon.NameList.RegisterName("a", "");
        }

        public int Next()
        {
            nextVariableName = VariableFunctions.GenerateNextVariableName(nextVariableName);
            return nextVariableName;
        }
    }
}
