/*
 * Implements three Code-group functions. Assert matches a pattern condition against the current
 * bindings and builds its second parameter for the first usable match. AssertList builds the
 * second parameter for every match and gathers the results into one code list. ElseList returns
 * the first parameter that builds to something other than a bare Null. Both Assert variants first
 * reduce a reducible condition and re-run executable rewriting on a rebuilt call, then hand the
 * condition and body to a private helper that drives the matcher. When nothing yields a result
 * they return Predefined.CodeNull; a wrong parameter count records an error and returns null.
 */
using System;
using System.Collections.Generic;

namespace Pelvetro.Engine
{
	/// <summary>
	/// Base for functions in the Code group; all it adds is setting Group while passing the name ID
	/// through.
	/// </summary>
	internal abstract class CodeFunctionBase : FunctionBase
	{
		public CodeFunctionBase(int nameId) : base(nameId) { Group = InternalFunctionGroup.Code; }
	}

	internal class AssertFunction : CodeFunctionBase
	{
		public AssertFunction() : base(NamesCode.Assert)
		{ }

		/// <summary>
		/// Signature: a pattern match for the condition, then the same registered variable twice,
		/// so the body's type and the result type are tied to one variable.
		/// </summary>
		protected override IEnumerable<MathOnlyObj> GetTypes()
		{
			yield return new MathOnlyObj(NamesTypes.PatternMatch);
			int nameIDVar = MathCommon.NameList.RegisterName("U", "Variables");
			yield return new MathOnlyObj(nameIDVar);
			yield return new MathOnlyObj(nameIDVar);
		}

		public override MathInfo Execute(MathInfo exprInfo, MathBindingList bindings, MathContext context, DetailBuilder details)
		{
			// Exactly two parameters are required: the condition and the expression to build for a
			// match.
			if (exprInfo.ParameterCount != 2)
			{
				context.AddError(new ErrorMessage(string.Format("The Assert function must have two parameters.")));
				return null;
			}

			MathInfo condition = exprInfo.Parameter(1);
			MathInfo build = exprInfo.Parameter(2);

			// A reducible condition is built first. The call is then rebuilt around the built
			// condition and passed through BuildExecutableExpr, which may turn it into something
			// other than a two-parameter Assert.
			if (condition.IsRedex)
			{
				MathInfo conditionBuildInfo = context.Builder.Build(condition, bindings, context, details);
				if (conditionBuildInfo != null)
				{

					MathInfo caseInfo = new MathInfo(NamesCode.Assert, MathCommon.GetParameters(conditionBuildInfo, build), null, exprInfo.ExpressionType, context.TypeComparer);
					caseInfo = ExprBuilder.BuildExecutableExpr(caseInfo, context);
					// If the rewrite still yields a two-parameter Assert, its parameters are taken
					// from the rewritten form and matched directly; otherwise the rewritten
					// expression is built as a whole.
					if (caseInfo.NameID == NamesCode.Assert && caseInfo.ParameterCount == 2)
					{
						condition = caseInfo.Parameter(1);
						build = caseInfo.Parameter(2);
						return BuildAssert(condition, build, bindings, context, details);
					}
					return context.Builder.Build(caseInfo, bindings, context, details);
				}
				// A condition that fails to build makes the whole call return null. AssertList
				// instead goes on and builds the original condition again.
				return null;
			}

			return BuildAssert(condition, build, bindings, context, details);
		}

		/// <summary>
		/// Builds the condition, turns it into a matcher and walks its matches in order. The first
		/// valid match whose body builds to a non-null, non-Null expression wins. A match carrying
		/// an exception stops the walk and that exception becomes the result. Bodies that build to
		/// null or Null are skipped, so with no winner the result is CodeNull.
		/// </summary>
		private static MathInfo BuildAssert(MathInfo conditionInfo, MathInfo buildInfo, MathBindingList bindings, MathContext context, DetailBuilder details)
		{
			MathInfo result = null;
			conditionInfo = context.Builder.Build(conditionInfo, bindings, context, details);
			if (conditionInfo != null)
			{
				IPatternMatcher pim = MathCommon.BuildMatcher(conditionInfo);
				foreach (MathBindingList match in pim.MatchList(bindings, context, details))
				{
					IDetailDisplay binDetails = null;
					// While details are recorded, each match gets a child node, and the match's
					// own detail builder is reset to show its binding list.
					if (details != null)
					{
						binDetails = details.AddChild(match.Details.Root, true);
						match.Details.Reset(new ExecutionDetailBindingList(match));
					}
					if (match.Valid)
					{
						MathInfo funcInfo = buildInfo;
						// The body is built with the match's bindings rather than the caller's, so
						// variables bound by the pattern are visible inside it.
						MathInfo resultExpr = context.Builder.Build(funcInfo, match, context, details);
						if (resultExpr == null || resultExpr.NameID == NamesCode.Null)
						{
							continue;
						}
						if (binDetails != null)
						{
							binDetails.SetResult(resultExpr);
						}
						result = resultExpr;
						break;
					}
					else if (match.Exception != null)
					{
						if (binDetails != null)
						{
							binDetails.SetResult(match.Exception);
						}
						result = match.Exception;
						break;
					}
					else if (details != null)
					{
						// For a match that is neither valid nor exceptional, the detail cursor
						// returns to the parent, so the next match's node is added at the same
						// level.
						details.SetCurrent(binDetails.Parent);
					}
				}
			}

			if (result == null)
			{
				result = Predefined.CodeNull;
			}

			return result;
		}

		private static void BuildResultTypes(MathInfo expr, Dictionary<int, TypeResult> typesByNameID, Dictionary<int, TypeResult> resultTypes)
		{
			TypeResult resultType;
			if (typesByNameID.TryGetValue(expr.NameID, out resultType) && !resultTypes.ContainsKey(expr.ID))
			{
				resultTypes.Add(expr.ID, resultType);
			}
			foreach (MathInfo par in expr.Parameters)
			{
				BuildResultTypes(par, typesByNameID, resultTypes);
			}
		}
	}

	internal class AssertListFunction : CodeFunctionBase
	{
		public AssertListFunction()
			: base(NamesCode.AssertList)
		{ }

		protected override IEnumerable<MathOnlyObj> GetTypes()
		{
			yield return new MathOnlyObj(NamesTypes.PatternMatch);
			yield return new MathOnlyObj(MathCommon.NameList.RegisterName("U", "Variables"));
			yield return new MathOnlyObj(MathCommon.NameList.RegisterName("V", "Variables"));
		}

		public override MathInfo Execute(MathInfo exprInfo, MathBindingList bindings, MathContext context, DetailBuilder details)
		{
			if (exprInfo.ParameterCount != 2)
			{
				context.AddError(new ErrorMessage(string.Format("The AssertList function must have two parameters.")));
				return null;
			}

			MathInfo condition = exprInfo.Parameter(1);
			MathInfo build = exprInfo.Parameter(2);

			// This is the same pre-rewrite as Assert. When the condition fails to build, control
			// falls through and BuildAssertList builds the original condition itself.
			if (condition.IsRedex)
			{
				MathInfo conditionBuildInfo = context.Builder.Build(condition, bindings, context, details);
				if (conditionBuildInfo != null)
				{

					MathInfo caseInfo = new MathInfo(NamesCode.AssertList, MathCommon.GetParameters(conditionBuildInfo, build), null, exprInfo.ExpressionType, context.TypeComparer);
					caseInfo = ExprBuilder.BuildExecutableExpr(caseInfo, context);
					if (caseInfo.NameID == NamesCode.AssertList && caseInfo.ParameterCount == 2)
					{
						condition = caseInfo.Parameter(1);
						build = caseInfo.Parameter(2);
						return BuildAssertList(condition, build, bindings, context, details);
					}
					return context.Builder.Build(caseInfo, bindings, context, details);
				}
			}

			return BuildAssertList(condition, build, bindings, context, details);
		}

		/// <summary>
		/// Collects results from every valid match in order. A body that builds to a List is
		/// spliced in item by item, and any other non-null, non-Null result is added whole. For
		/// example, matches producing List(a, b) and then c collect a, b, c.
		/// </summary>
		private static MathInfo BuildAssertList(MathInfo conditionInfo, MathInfo buildInfo, MathBindingList bindings, MathContext context, DetailBuilder details)
		{
			MathInfo result = null;
			conditionInfo = context.Builder.Build(conditionInfo, bindings, context, details);
			if (conditionInfo != null)
			{
				IPatternMatcher pim = MathCommon.BuildMatcher(conditionInfo);
				List<MathInfo> matchItemCol = new List<MathInfo>();
				foreach (MathBindingList match in pim.MatchList(bindings, context, details))
				{
					IDetailDisplay binDetails = null;
					if (details != null)
					{
						binDetails = details.AddChild(match.Details.Root, true);
						match.Details.Reset(new ExecutionDetailBindingList(match));
					}
					if (match.Valid)
					{
						MathInfo funcInfo = buildInfo;
						MathInfo nResultExpr = context.Builder.Build(funcInfo, match, context, details);
						if (nResultExpr != null && nResultExpr.NameID != NamesCode.Null)
						{
							if (nResultExpr.NameID == NamesCode.List)
							{
								foreach (MathInfo resItem in nResultExpr.Parameters)
								{
									matchItemCol.Add(resItem);
								}
							}
							else
							{
								matchItemCol.Add(nResultExpr);
							}
							if (binDetails != null)
							{
								binDetails.SetResult(nResultExpr);
							}
						}
					}
					else if (match.Exception != null)
					{
						if (binDetails != null)
						{
							binDetails.SetResult(match.Exception);
						}
						// A match carrying an exception discards everything collected so far, and
						// the exception becomes the result.
						result = match.Exception;
						matchItemCol.Clear();
						break;
					}
					if (details != null)
					{
						details.SetCurrent(binDetails.Parent);
					}
				}

				// If any collected item is typed as the null type and sits in the Code namespace,
				// that single item is returned instead of the list.
				foreach (MathInfo item in matchItemCol)
				{
					if (item.ExpressionType.IsSameAs(Predefined.TypeNull) && item.Namespace == "Code")
					{
						return item;
					}
				}

				// With no collected items, result stays null and the call returns CodeNull.
				if (matchItemCol.Count > 0)
				{
					result = MathCommon.NewCodeList(matchItemCol, context.TypeComparer);
				}
			}
			
			if (result == null)
			{
				result = Predefined.CodeNull;
			}

			return result;
		}
	}

	internal class ElseListFunction : CodeFunctionBase
	{
		public ElseListFunction()
			: base(NamesCode.ElseList)
		{ }

		/// <summary>
		/// Signature: a type list of one registered variable in, and that same variable out.
		/// </summary>
		protected override IEnumerable<MathOnlyObj> GetTypes()
		{
			int nameIDVar = MathCommon.NameList.RegisterName("U", "Variables");
			MathOnlyObj arrParam = new MathOnlyObj(NamesTypes.TypeList)
				{
					new MathOnlyObj(nameIDVar),
				};
			yield return arrParam;
			yield return new MathOnlyObj(nameIDVar);
		}

		/// <summary>
		/// Tries each parameter in order and returns the first built result that is not a bare
		/// Null; a Null that has parameters still counts. The detail cursor is saved and restored
		/// around each build, so every alternative's details start from the same node.
		/// </summary>
		public override MathInfo Execute(MathInfo exprInfo, MathBindingList bindings, MathContext context, DetailBuilder details)
		{
			foreach (MathInfo item in exprInfo.Parameters)
			{
				IDetailDisplay dispContec = details?.Current;
				MathInfo result = context.Builder.Build(item, bindings, context, details);
				details?.SetCurrent(dispContec);
				if (result != null)
				{
					if (result.NameID != NamesCode.Null || result.ParameterCount != 0)
					{
						return result;
					}
				}
			}
			return Predefined.CodeNull;
		}
	}
}
