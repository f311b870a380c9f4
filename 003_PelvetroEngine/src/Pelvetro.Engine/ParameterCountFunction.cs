/*
 * Returns the number of direct parameters of its single argument as a number expression; for
 * example, an argument with three parameters gives 3.
 */
using System;
using System.Collections.Generic;

namespace Pelvetro.Engine
{
	internal class ParameterCountFunction : FunctionBase
	{
		public ParameterCountFunction() : base(NamesInternal.ParameterCount)
		{ }

		protected override IEnumerable<MathOnlyObj> GetTypes()
		{
			yield return new MathOnlyObj(NamesTypes.Object);
			yield return new MathOnlyObj(NamesTypes.Integer);
		}

		public override MathInfo Execute(MathInfo exprInfo, MathBindingList bindings, MathContext context, DetailBuilder details)
		{
			MathInfo result = null;
			// A call with any count other than one records an error and yields null.
			if (exprInfo.ParameterCount != 1)
			{
				context.AddError(new ErrorMessage("The ParameterCount function must have one parameter."));
				return null;
			}

			MathInfo param1 = exprInfo.Parameter(1);
			result = MathCommon.NewNumber(param1.ParameterCount, context.TypeComparer);

			return result;
		}

	}
}
