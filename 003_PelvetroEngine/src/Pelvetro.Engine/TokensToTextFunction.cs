/*
 * Converts between token structures and expressions. TokensToText joins the text of a token list
 * into lines split at CR tokens, or reads the text of a single token. TokenToExpression turns one
 * token into a local name or a number, or a whole token list into a number. Both return null when
 * the input has none of the expected shapes or does not validate.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Pelvetro.Engine
{
	internal class TokensToTextFunction : FunctionBase
	{
		public TokensToTextFunction()
			: base(NamesInternal.TokensToText)
		{ }

		protected override IEnumerable<MathOnlyObj> GetTypes()
		{
			yield return new MathOnlyObj(NamesTypes.TokenType);
			yield return new MathOnlyObj(NamesTypes.Text);
		}

		public override MathInfo Execute(MathInfo exprInfo, MathBindingList bindings, MathContext context, DetailBuilder details)
		{
			MathInfo result = null;
			if (exprInfo.ParameterCount != 1)
			{
				context.AddError(new ErrorMessage("The TokensToText function must have one parameter."));
				return null;
			}

			MathInfo param1 = exprInfo.Parameter(1);
			// A non-empty token list becomes a text content list of lines, and a single line is
			// unwrapped to a plain Text. For example, tokens "a", "b", CR, "c" give the lines "ab"
			// and "c".
			if (param1.NameID == NamesText.TokenList && param1.ParameterCount > 0)
			{
				MathOnlyObj textBlock = new MathOnlyObj(NamesText.TextContentList);
				foreach (MathOnlyObj textBlockLine in GetTokenLines(param1))
				{
					textBlock.Add(textBlockLine);
				}

				if (textBlock.ParameterCount == 1)
				{
					textBlock = textBlock.Parameter(1);
				}
				result = TypeInferencer.Inference(textBlock, context.TypeComparer);
			}
			else
			{
				// Anything else must be a Token holding one Text; its text is copied into a new
				// Text node.
				string tokenStr = GetTokenText(param1);
				if (tokenStr != null)
				{
					MathOnlyObj newExpr = new MathOnlyObj(NamesText.Text);
					newExpr.Properties.SetText(tokenStr);
					result = TypeInferencer.Inference(newExpr, context.TypeComparer);
				}
			}

			return result;
		}

		/// <summary>
		/// Returns the text of a Token with exactly one Text parameter, and null for any other
		/// shape, CR tokens included.
		/// </summary>
		private static string GetTokenText(MathInfo exprInfo)
		{
			string result = null;
			if (exprInfo.NameID == NamesText.Token && exprInfo.ParameterCount == 1)
			{
				MathInfo tokenParam = exprInfo.Parameter(1);
				if (tokenParam.NameID == NamesText.Text)
				{
					result = tokenParam.GetText();
				}
			}
			return result;
		}

		/// <summary>
		/// Accumulates token text and emits a line at each CR token; tokens of any other shape add
		/// nothing. Consecutive CRs emit empty lines. The trailing line is emitted only if it is
		/// non-empty, so a list ending in CR produces no empty last line.
		/// </summary>
		private static IEnumerable<MathOnlyObj> GetTokenLines(MathInfo exprInfo)
		{
			bool lineEnd = false;
			StringBuilder sb = new StringBuilder();
			foreach (MathInfo item in exprInfo)
			{
				string tokenText = GetTokenText(item);
				if (tokenText != null)
				{
					sb.Append(tokenText);
				}
				else if (item.NameID == NamesText.TokenCR)
				{
					lineEnd = true;
				}

				if (lineEnd)
				{
					lineEnd = false;
					yield return MathCommon.NewText(sb.ToString());
					sb.Clear();
				}
			}
			if (sb.Length > 0)
			{
				yield return MathCommon.NewText(sb.ToString());
			}
		}
	}

	internal class TokenToExpression : FunctionBase
	{
		public TokenToExpression()
			: base(NamesInternal.TokenToExpression)
		{ }

		protected override IEnumerable<MathOnlyObj> GetTypes()
		{
			yield return new MathOnlyObj(NamesTypes.TokenType);
			yield return new MathOnlyObj(NamesTypes.Object);
		}

		public override MathInfo Execute(MathInfo exprInfo, MathBindingList bindings, MathContext context, DetailBuilder details)
		{
			MathInfo result = null;
			if (exprInfo.ParameterCount != 1)
			{
				context.AddError(new ErrorMessage("The TokenToExpression function must have one parameter."));
				return null;
			}

			MathInfo param1 = exprInfo.Parameter(1);
			// A single Token with one Text parameter is checked as a name first. If it is a valid
			// name, it is registered in the Local namespace; otherwise it becomes a number if it
			// validates as one.
			if (param1.NameID == NamesText.Token && param1.ParameterCount == 1)
			{
				MathInfo textParam = param1.Parameter(1);
				if (textParam.NameID == NamesText.Text)
				{
					string text = textParam.GetText();
					SymNameNumberValidation nameNumVal = new SymNameNumberValidation(text);

					if (nameNumVal.ValidName)
					{
						result = TypeInferencer.Inference(new MathOnlyObj(MathCommon.NameList.RegisterName(text, "Local")), context.TypeComparer);
					}
					else if (nameNumVal.ValidNumber)
					{
						result = TypeInferencer.Inference(MathCommon.NewNumber(text), context.TypeComparer);
					}
				}
			}
			else if (param1.NameID == NamesText.TokenList)
			{
				// For a token list, the text of every one-parameter Token is concatenated and only
				// a number is accepted. For example, "1", ".", "5" join to "1.5", which gives a
				// number only if it validates as one; a name formed this way yields null.
				string text = string.Empty;
				foreach (MathInfo item in param1)
				{
					if (item.NameID == NamesText.Token && item.ParameterCount == 1)
					{
						MathInfo textParam = item.Parameter(1);
						text += textParam.GetText();
					}
				}

				SymNameNumberValidation nameNumVal = new SymNameNumberValidation(text);
				if (nameNumVal.ValidNumber)
				{
					result = TypeInferencer.Inference(MathCommon.NewNumber(text), context.TypeComparer);
				}
			}

			return result;
		}
	}
}
