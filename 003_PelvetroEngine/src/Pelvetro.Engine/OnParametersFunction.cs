/*
 * Applies a function expression to each parameter of a target and rebuilds the target from the
 * results, building with the caller's bindings. Execute takes the two call parameters and passes
 * them to ApplyToParameters, which does the per-parameter work. CanProcess is the hook that
 * decides whether each parameter is built.
 */
using System;
using System.Collections.Generic;

namespace Pelvetro.Engine
{
	internal class OnParametersFunction : FunctionBase
	{
		public OnParametersFunction() : base(NamesInternal.OnParameters)
		{ } 

		/// <summary>
		/// Signature: the first parameter has the W variable type, the second is a function from
		/// the U variable to the V variable, and the result is the X variable.
		/// </summary>
		protected override IEnumerable<MathOnlyObj> GetTypes()
		{
			int nameIDType = MathCommon.NameList.RegisterName("W", "Variables");
			yield return new MathOnlyObj(nameIDType);

			nameIDType = MathCommon.NameList.RegisterName("U", "Variables");
			MathOnlyObj funcListType = new MathOnlyObj(nameIDType);

			nameIDType = MathCommon.NameList.RegisterName("V", "Variables");
			MathOnlyObj funcReturnType = new MathOnlyObj(nameIDType);

			MathOnlyObj funcType = new MathOnlyObj(NamesTypes.To)
				{
					funcListType,
					funcReturnType
				};
			yield return funcType;

			nameIDType = MathCommon.NameList.RegisterName("X", "Variables");
			yield return new MathOnlyObj(nameIDType);
		}

		public override MathInfo Execute(MathInfo exprInfo, MathBindingList bindings, MathContext context, DetailBuilder details)
		{
			MathInfo resultExpr = null;
			if (exprInfo.ParameterCount != 2)
			{
				context.AddError(new ErrorMessage("The OnParameters function call must have two parameters."));
				return null;
			}

			MathInfo funcExpr = exprInfo.Parameter(1);

			MathInfo targetExpr = exprInfo.Parameter(2);

			// The locals are passed crosswise: parameter 2 (held in targetExpr) becomes
			// ApplyToParameters' function, and parameter 1 (held in funcExpr) becomes its target.
			// This matches the signature, where the second type is the function.
			resultExpr = ApplyToParameters(targetExpr, funcExpr, bindings, context, details);

			return resultExpr;
		}

		/// <summary>
		/// Builds function(par) for every parameter of the target. A null or CodeNull result keeps
		/// the original parameter. A monoid result with the target's name and no Highlight property
		/// is spliced flat, and anything else replaces the parameter. The replaced target is
		/// returned only if some parameter changed; otherwise the result is null.
		/// </summary>
		protected MathInfo ApplyToParameters(MathInfo functionExpr, MathInfo target, MathBindingList bindings, MathContext context, DetailBuilder details)
		{
			MathInfo result = null;
			bool changed = false;
			List<MathInfo> parList = new List<MathInfo>();
			foreach (MathInfo par in target.Parameters)
			{
				MathInfo parInfo = functionExpr.Add(par);
				if (CanProcess(changed))
				{
					MathInfo newPar = context.Builder.Build(parInfo, bindings, context, details);
					if (newPar != null && newPar.IsSameAs(Predefined.CodeNull))
					{
						newPar = null;
					}
					if (newPar != null)
					{
						changed = true;
						if (newPar.IsMonoid && newPar.NameID == target.NameID)
						{
							if (newPar.GetProperty(PropertyType.Highlight) == null)
							{
								foreach (MathInfo newParItem in newPar)
								{
									parList.Add(newParItem);
								}
							}
							else 
							{
								parList.Add(newPar);
							}
						}
						else
						{
							parList.Add(newPar);
						}
					}
					else 
					{
						parList.Add(par);
					}
				}
				else 
				{
					parList.Add(par);
				}
			}
			if (changed)
			{
				result = target.Replace(parList);
			}
			
			return result;
		}

		/// <summary>
		/// Hook for derived classes. It receives whether an earlier parameter already changed;
		/// returning false leaves the current parameter as it is, without building it. Here every
		/// parameter is processed.
		/// </summary>
		protected virtual bool CanProcess(bool changed)
		{
			return true;
		}
	}
}
