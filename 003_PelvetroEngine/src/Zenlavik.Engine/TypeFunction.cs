/*
 * Implements the Type function, which returns its single parameter's expression type. When that
 * type is TypeN, it returns the instance list instead, and a Set instance list becomes a code list
 * built with the context's type comparer.
 */
using System;
using System.Collections.Generic;

namespace Zenlavik.Engine
{
    internal class TypeFunction : FunctionBase
    {
        public TypeFunction() : base(NamesInternal.Type)
        {
        }

        protected override IEnumerable<MathOnlyObj> GetTypes()
        {
            yield return new MathOnlyObj(NamesTypes.Object);
            yield return new MathOnlyObj(NamesTypes.Type);
        }

        public override MathInfo Execute(MathInfo exprInfo, MathBindingList bindings, MathContext context,
                                         DetailBuilder details)
        {
            // Any parameter count other than one adds an error to the context and returns null
            // instead of throwing.
            if (exprInfo.ParameterCount != 1)
            {
                context.AddError(new ErrorMessage("The Type function must have one parameter."));
                return null;
            }

            MathInfo parameter = exprInfo.Parameter(1);
            if (TypeFunctions.IsTypeN(parameter.ExpressionType))
            {
                MathInfo typeInstanceList = TypeFunctions.GetTypeNInstanceList(parameter.ExpressionType);
                // A null instance list skips this branch and is returned as null.
                if (typeInstanceList != null && typeInstanceList.NameID == NamesCore.Set)
                {
                    return (MathCommon.NewCodeList(typeInstanceList.Parameters, context.TypeComparer));
                }

                return (typeInstanceList);
            }

            return (parameter.ExpressionType);
        }
    }
}
