/*
 * Turns the text form of its single parameter into tokens with MathCommon.Tokenize and returns
 * them type-inferred.
 */
using System.Collections.Generic;

namespace Pelvetro.Engine
{
	internal class TextToTokensFunction : FunctionBase
	{
		public TextToTokensFunction()
			: base(NamesInternal.TextToTokens)
		{ }

		protected override IEnumerable<MathOnlyObj> GetTypes()
		{
			yield return new MathOnlyObj(NamesTypes.Text);
			yield return new MathOnlyObj(NamesTypes.TokenType);
		}

		public override MathInfo Execute(MathInfo exprInfo, MathBindingList bindings, MathContext context, DetailBuilder details)
		{
			MathInfo result = null;
			if (exprInfo.ParameterCount != 1)
			{
				context.AddError(new ErrorMessage("The TextToTokens function must have one parameter."));
				return null;
			}

			MathInfo param1 = exprInfo.Parameter(1);

			// ToText is used, so the parameter need not be a Text node; any expression is
			// tokenized through its text form.
			result = TypeInferencer.Inference(MathCommon.Tokenize(param1.ToText()), context.TypeComparer);

			return result;
		}
	}
}
