/*
 * Removes repeated parameters from a list-object expression. It collects MathOnlyObj copies of the
 * parameters into a hash set and rebuilds the list under the same name.
 */
using System.Collections.Generic;

namespace Pelvetro.Engine
{
	internal class RemoveDuplicatesFunction : FunctionBase
	{
		public RemoveDuplicatesFunction()
			: base(NamesInternal.RemoveDuplicates)
		{ }

		protected override IEnumerable<MathOnlyObj> GetTypes()
		{
			int nameIDContent = MathCommon.NameList.RegisterName("U", "Variables");

			yield return new MathOnlyObj(nameIDContent);
			yield return new MathOnlyObj(nameIDContent);
		}

		public override MathInfo Execute(MathInfo exprInfo, MathBindingList bindings, MathContext context, DetailBuilder details)
		{
			MathInfo result = null;
			if (exprInfo.ParameterCount != 1)
			{
				context.AddError(new ErrorMessage("The RemoveDuplicates function must have one parameter."));
				return null;
			}

			HashSet<MathOnlyObj> parameterList = new HashSet<MathOnlyObj>();
			MathInfo param1 = exprInfo.Parameter(1);
			if (param1.IsListObject)
			{
				// Duplicates are judged by MathOnlyObj's own equality and hash code.
				foreach (MathOnlyObj item in new MathOnlyObj(exprInfo.Parameter(1)))
				{
					parameterList.Add(item);
				}

				// When the set is as large as the parameter list, nothing was repeated, and null
				// signals no change. For example, (a, b, a) gives a set of 2 against a count of 3,
				// so a list of a and b is rebuilt.
				if (parameterList.Count == param1.ParameterCount)
				{
					return null;
				}
				MathOnlyObj mathInfo = new MathOnlyObj(param1.NameID);
				// Items come out in HashSet enumeration order, which is not guaranteed to follow
				// the input order.
				foreach (MathOnlyObj item in parameterList)
				{
					mathInfo.Add(item);
				}
				result = TypeInferencer.Inference(mathInfo, context.TypeComparer);
			}

			return result;
		}
	}
}
