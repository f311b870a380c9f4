/*
 * A GetType variant registered under its own name ID that demands exactly two arguments. It then
 * hands the full call to ExecuteGetType unchanged.
 */
namespace Zenlavik.Engine
{
    internal class GetTypeWithDeclarations : GetTypeFunction
    {
        public GetTypeWithDeclarations() : base(NamesCore.GetTypeWithDeclarations)
        {
        }

        public override MathInfo Execute(MathInfo exprInfo, MathBindingList bindings, MathContext context, DetailBuilder details)
        {
            if (exprInfo.ParameterCount != 2)
            {
                context.AddError(new ErrorMessage(("The GetTypeWithDeclarations function must have two parameters.")));
                return null;
            }
            return ExecuteGetType(exprInfo, context.TypeComparer, Predefined.TypeObject);
        }
    }
}
