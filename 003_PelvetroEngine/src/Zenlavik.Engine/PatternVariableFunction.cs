/*
 * Turns a parameterless name into a pattern variable: the same name prefixed with an underscore,
 * registered in the Variables namespace and typed Object.
 */
namespace Zenlavik.Engine
{
    internal class PatternVariableFunction : FunctionBase
    {
        public PatternVariableFunction() : base(NamesInternal.PatternVariable)
        {

        }

        public override MathInfo Execute(MathInfo exprInfo, MathBindingList bindings, MathContext context, DetailBuilder details)
        {
            if (exprInfo.ParameterCount != 1)
            {
                context.AddError(new ErrorMessage("The PatternVariable function must have one parameter."));
                return null;
            }
            MathInfo v = exprInfo.Parameter(1);
            // Example: x gives _x. A compound argument returns null without adding an error.
            if (v.ParameterCount == 0)
            {
                string patName = "_" + MathCommon.NameList.GetName(v.NameID);
                int varId = MathCommon.NameList.RegisterName(patName, "Variables");
                return new MathInfo(varId, null, null, Predefined.TypeObject, context.TypeComparer);
            }
            return null;
        }
    }
}
