/*
 * Internal GetType function. It returns the type of its single parameter as the expression stands,
 * without building the parameter first.
 */
using System.Collections.Generic;

namespace Zenlavik.Engine
{
    internal class GetTypeInternalFunction : FunctionBase
    {
        public GetTypeInternalFunction()
            :base(NamesInternal.GetTypeID)
        {
        }

        protected override IEnumerable<MathOnlyObj> GetTypes()
        {
            yield return new MathOnlyObj(NamesTypes.Object);
            yield return new MathOnlyObj(NamesTypes.Type);
        }

        public override MathInfo Execute(MathInfo exprInfo, MathBindingList bindings, MathContext context, DetailBuilder details)
        {
            const int funcDefParam = 1;

            // Exactly one parameter is required. Otherwise an error is recorded on the context and
            // null is returned.
            if (exprInfo.ParameterCount != 1)
            {
                context.AddError(new ErrorMessage("The GetType function must have one parameter."));
                return null;
            }

            // NOTE: The parameter SHOULD be in its original form - not a resolved form as processed.
            var param1Info = exprInfo.Parameter(funcDefParam);

            var typeInfo = param1Info.ExpressionType;

            // For a TypeN type, the instance list is returned instead. A Set of instances comes
            // back as a code list of the set's parameters; any other list, or null, is returned as
            // it is.
            if (TypeFunctions.IsTypeN(typeInfo))
            {
                var typeNargs = TypeFunctions.GetTypeNInstanceList(typeInfo);
                if (typeNargs != null && typeNargs.NameID == NamesCore.Set)
                {
                    return MathCommon.NewCodeList(typeNargs.Parameters, context.TypeComparer);
                }
                return typeNargs;
            }
            return typeInfo;
        }
    }
}
