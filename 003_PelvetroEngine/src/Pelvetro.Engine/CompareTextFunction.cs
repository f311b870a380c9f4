/*
 * Compares two Text expressions ignoring case and returns the ordinal comparison as an integer
 * number expression; any other pair of parameters yields null.
 */
using System;
using System.Collections.Generic;

namespace Pelvetro.Engine
{
	internal class CompareTextFunction : FunctionBase
	{
		public CompareTextFunction() : base(NamesInternal.CompareText)
		{ }

		protected override IEnumerable<MathOnlyObj> GetTypes()
		{
			yield return new MathOnlyObj(NamesTypes.Text);
			yield return new MathOnlyObj(NamesTypes.Text);
			yield return new MathOnlyObj(NamesTypes.Integer);
		}

		public override MathInfo Execute(MathInfo exprInfo, MathBindingList bindings, MathContext context, DetailBuilder details)
		{
			MathInfo result = null;
			if (exprInfo.ParameterCount != 2)
			{
				context.AddError(new ErrorMessage("The CompareText function must have two parameters."));
				return null;
			}

			MathInfo param1 = exprInfo.Parameter(1);
			MathInfo param2 = exprInfo.Parameter(2);

			// Both parameters must already be Text nodes. string.Compare with OrdinalIgnoreCase
			// gives a negative, zero or positive value; for example "abc" against "ABD" gives a
			// negative number.
			if (param1.NameID == NamesText.Text && param2.NameID == NamesText.Text)
			{
				string param1Text = param1.GetText();
				string param2Text = param2.GetText();

				result = TypeInferencer.Inference(MathCommon.NewNumber(string.Compare(param1Text, param2Text, StringComparison.OrdinalIgnoreCase)), context.TypeComparer);
			}

			return result;
		}
	}
}
