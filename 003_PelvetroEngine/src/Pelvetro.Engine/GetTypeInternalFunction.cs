/*
 * Returns the type of its single parameter as an expression.
 */
using System;
using System.Collections.Generic;

namespace Pelvetro.Engine
{
	internal class GetTypeInternalFunction : FunctionBase
	{
		public GetTypeInternalFunction() : base(NamesInternal.GetTypeID)
		{ }

		protected override IEnumerable<MathOnlyObj> GetTypes()
		{
			yield return new MathOnlyObj(NamesTypes.Object);
			yield return new MathOnlyObj(NamesTypes.Type);
		}

		public override MathInfo Execute(MathInfo exprInfo, MathBindingList bindings, MathContext context, DetailBuilder details)
		{
			MathInfo result = null;
			if (exprInfo.ParameterCount != 1)
			{
				context.AddError(new ErrorMessage("The GetType function must have one parameter."));
				return null;
			}

			MathInfo param1 = exprInfo.Parameter(1);
			// For a type that IsTypeN accepts, the type's instance list is returned instead, and a
			// Set-shaped list is turned into a code list with the same members. Any other
			// parameter yields its ExpressionType itself.
			if (TypeFunctions.IsTypeN(param1.ExpressionType))
			{
				result = TypeFunctions.GetTypeNInstanceList(param1.ExpressionType);
				if (result != null && result.NameID == NamesCore.Set)
				{
					result = MathCommon.NewCodeList(result.Parameters, context.TypeComparer);
				}
			}
			else
			{
				result = param1.ExpressionType;
			}
			return result;
		}
	}
}
