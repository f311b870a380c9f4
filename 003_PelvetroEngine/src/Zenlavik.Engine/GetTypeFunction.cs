/*
 * Implements GetType with one or two arguments. It infers types for the wrapped call and returns
 * the type object built by GetTypeBase. The protected constructor and ExecuteGetType let
 * subclasses reuse this pipeline under another name ID with their own argument checks, as
 * GetTypeWithDeclarations does.
 */
namespace Zenlavik.Engine
{
    internal class GetTypeFunction : GetTypeBase
    {
        public GetTypeFunction()
            : base(NamesCore.GetTypeID)
        {
        }

        protected GetTypeFunction(int nameId)
            : base(nameId)
        {
        }

        public override MathInfo Execute(MathInfo exprInfo, MathBindingList bindings, MathContext context, DetailBuilder details)
        {
            if (exprInfo.ParameterCount != 1 && exprInfo.ParameterCount != 2)
            {
                context.AddError(new ErrorMessage(("The GetType function must have one or two parameters.")));
                return null;
            }
            return ExecuteGetType(exprInfo, context.TypeComparer, Predefined.TypeObject);
        }

        /// <summary>
        /// The order matters: wrap, build and solve the term list, apply result types, then build
        /// the type object, which reads ExpressionType from every node.
        /// </summary>
        protected MathInfo ExecuteGetType(MathInfo exprInfo, ITypeComparer typeComparer, MathInfo requiredType)
        {
            exprInfo = new MathInfo(new MathOnlyObj(exprInfo), typeComparer);

            TermListV45 terms = GetTermList(exprInfo, typeComparer);
            TypeSolution solution = terms.Solution;

            MathInfo typedExprInfo = terms.Expr.ApplyTypes(solution.ResultTypes, Predefined.TypeObject);

            return GetTypeObject(typedExprInfo, typeComparer);
        }
    }
}
