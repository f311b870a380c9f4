
/*
 * Type query that accepts an expression and an optional required type, infers types across the
 * whole expression, and returns the resulting type as an object.
 */
namespace Zenlavik.Engine
{
    internal class GetTypeLoggedFunction : GetTypeBase
    {
        public GetTypeLoggedFunction() : base(NamesCore.GetTypeLogged)
        {
        }

        public override MathInfo
        Execute(MathInfo exprInfo, MathBindingList bindings, MathContext context, DetailBuilder details)
        {
            if (exprInfo.ParameterCount != 1 && exprInfo.ParameterCount != 2)
            {
                context.AddError(new ErrorMessage(
                    $"The GetType function must have one or two parameters."));
                return null;
            }

            // Without a second parameter the required type defaults to Object. With one, that
            // parameter is first run through type inference and used in its inferred form.
            var typeOption = Predefined.TypeObject;
            if (exprInfo.ParameterCount == 2)
            {
                var typeBody = exprInfo.Parameter(2);
                typeOption = TypeInferencer.Inference(new MathOnlyObj(typeBody),
                    context.TypeComparer, null);
            }

            // All processing stages are enabled. The solution's result types are then applied to
            // the expression before GetTypeObject builds the answer.
            var typeInferenceConfig = new TypeInferenceConfig(typeOption, TypeInferenceProcessing.All);
            var termList = GetTermList(exprInfo, context, typeInferenceConfig);
            var typeSolution = termList.Solution;
            var result = termList.Expr.ApplyTypes(typeSolution.ResultTypes, Predefined.TypeObject);
            return GetTypeObject(result, context.TypeComparer);
        }
    }
}
