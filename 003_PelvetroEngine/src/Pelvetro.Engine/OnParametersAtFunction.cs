/*
 * Applies a function expression to each parameter of a target. The function receives a
 * ParameterInfo node carrying the target, the parameter's location in it as a symbol, and the
 * parameter itself. Each result replaces the parameter it came from. A result that is a monoid
 * with the target's name and no Highlight property is spliced in flat. If no parameter produced a
 * result, the call returns null.
 */
using System;
using System.Collections.Generic;

namespace Pelvetro.Engine
{
	internal class OnParametersAtFunction : FunctionBase
	{
		public OnParametersAtFunction() : base(NamesInternal.OnParametersAt)
		{ }

		/// <summary>
		/// Signature: the target has the registered W variable type, the function goes from
		/// Parameter to the U variable, and the result is the X variable.
		/// </summary>
		protected override IEnumerable<MathOnlyObj> GetTypes()
		{
			int nameIDType = MathCommon.NameList.RegisterName("W", "Variables");
			yield return new MathOnlyObj(nameIDType);

			nameIDType = MathCommon.NameList.RegisterName("U", "Variables");
			MathOnlyObj funcListType = new MathOnlyObj(nameIDType);

			MathOnlyObj funcParamType = new MathOnlyObj(NamesTypes.Parameter);

			MathOnlyObj funcType = new MathOnlyObj(NamesTypes.To)
				{
					funcParamType,
					funcListType
				};
			yield return funcType;

			nameIDType = MathCommon.NameList.RegisterName("X", "Variables");
			yield return new MathOnlyObj(nameIDType);
		}

		public override MathInfo Execute(MathInfo exprInfo, MathBindingList bindings, MathContext context, DetailBuilder details)
		{
			MathInfo result = null;
			if (exprInfo.ParameterCount != 2)
			{
				context.AddError(new ErrorMessage("The OnParameters function call must have two parameters."));
				return null;
			}

			MathInfo targetInfo = exprInfo.Parameter(1);

			MathInfo functionExpr = exprInfo.Parameter(2);
			if (functionExpr != null)
			{
				bool changed = false;
				List<MathInfo> itemCol = new List<MathInfo>();
				// Each parameter is built with no bindings, as a call formed by appending its
				// ParameterInfo node to the function expression.
				foreach (MathInfo par in targetInfo.Parameters)
				{
					MathInfo functParam = new MathInfo(NamesCode.ParameterInfo, BuildFunctionParam(par, targetInfo, context.TypeComparer), null, Predefined.TypeObject, context.TypeComparer);
					MathInfo parInfo = functionExpr.Add(functParam);
					MathInfo newPar = context.Builder.Build(parInfo, null, context, details);
					// A CodeNull result counts as no result, and the original parameter is kept.
					if (newPar != null && newPar.IsSameAs(Predefined.CodeNull))
					{
						newPar = null;
					}
					if (newPar != null)
					{
						changed = true;
						// Splicing example: for target T(a, b), if the function turns a into T(c,
						// d) with no Highlight property, then c and d take a's place, giving T(c,
						// d, b). A highlighted result is kept whole.
						if (newPar.IsMonoid && newPar.NameID == targetInfo.NameID)
						{
							if (newPar.GetProperty(PropertyType.Highlight) == null)
							{
								foreach (MathInfo newParItem in newPar)
								{
									itemCol.Add(newParItem);
								}
							}
							else
							{
								itemCol.Add(newPar);
							}
						}
						else
						{
							itemCol.Add(newPar);
						}
					}
					else
					{
						itemCol.Add(par);
					}
				}
				// A new target is made with Replace only when at least one parameter built to a
				// result; otherwise null is returned.
				if (changed)
				{
					result = targetInfo.Replace(itemCol);
				}
			}

			return result;
		}

		/// <summary>
		/// Yields the target, then the location symbol, then the parameter; this is the order the
		/// ParameterInfo node's parameters take.
		/// </summary>
		protected static IEnumerable<MathInfo> BuildFunctionParam(MathInfo nxtParam, MathInfo target, ITypeComparer typeComparer)
		{
			yield return target;
			MathLocation paramLocation = MathLocation.Create(target, nxtParam);
			yield return paramLocation.ToSym(typeComparer);
			yield return nxtParam;
		}
	}
}
