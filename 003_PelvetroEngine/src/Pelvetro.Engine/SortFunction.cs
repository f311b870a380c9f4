/*
 * Sorts the parameters of the first argument with a comparison function named by the second
 * argument, then rebuilds the expression under the same name from the sorted items. The nested
 * SortComparer calls that function through MathContext.ProcessFunction for each pair and maps its
 * result to -1, 0 or 1.
 */
using System;
using System.Collections.Generic;

namespace Pelvetro.Engine
{
	internal class SortFunction : FunctionBase
	{
		public SortFunction()
			: base(NamesInternal.Sort)
		{ }

		protected override IEnumerable<MathOnlyObj> GetTypes()
		{
			int typeNameID = MathCommon.NameList.RegisterName("U", "Variables");

			yield return new MathOnlyObj(typeNameID);
			yield return new MathOnlyObj(NamesTypes.Object);
			yield return new MathOnlyObj(typeNameID);
		}

		public override MathInfo Execute(MathInfo exprInfo, MathBindingList bindings, MathContext context, DetailBuilder details)
		{
			MathInfo result = null;
			if (exprInfo.ParameterCount != 2)
			{
				context.AddError(new ErrorMessage("The Sort function must have two parameters."));
				return null;
			}

			MathInfo param1 = exprInfo.Parameter(1);
			MathInfo param2 = exprInfo.Parameter(2);

			List<MathInfo> parList = new List<MathInfo>();
			// Any parameter count is accepted for param1; an expression with no parameters
			// rebuilds to an empty one.
			foreach (MathInfo item in param1)
			{
				parList.Add(item);
			}

			// Only the name ID of parameter 2 is used; the comparison function is looked up and
			// called by that ID.
			SortComparer sorter = new SortComparer(param2.NameID, context);
			// List.Sort is not stable, so items the function rates as equal may change places.
			parList.Sort(sorter);

			MathOnlyObj newInfo = new MathOnlyObj(param1.NameID);
			foreach (MathInfo item in parList)
			{
				newInfo.Add(new MathOnlyObj(item));
			}
			result = TypeInferencer.Inference(newInfo, context.TypeComparer);
			return result;
		}

		private class SortComparer : IComparer<MathInfo>
		{
			private readonly int compareFunctionNameID;
			private readonly MathContext context;

			internal SortComparer(int sortFunctionNameID, MathContext context)
			{
				this.compareFunctionNameID = sortFunctionNameID;
				this.context = context;
			}

			/// <summary>
			/// Maps the function's result to an order. A Num above zero gives 1, a Minus wrapping a
			/// single Num gives -1, and anything else gives 0, including a zero or negative Num, a
			/// null result or any other shape. For example, Num 5 gives 1 and Minus(Num 3) gives
			/// -1.
			/// </summary>
			public int Compare(MathInfo x, MathInfo y)
			{
				int result = 0;

				// x and y are passed as the first two of five parameters with the rest null,
				// together with the context's data provider and type comparer.
				MathInfo funcExpr = MathContext.ProcessFunction(compareFunctionNameID, MathCommon.GetParameters(x, y, null, null, null), context.DataProvider, context.TypeComparer);
				if (funcExpr != null)
				{
					if (funcExpr.NameID == NamesMath.Num)
					{
						int nValue = (int)funcExpr.GetValue().Value;
						if (nValue > 0)
						{
							result = 1;
						}
					}
					else if (funcExpr.NameID == NamesMath.Minus && funcExpr.ParameterCount == 1 && funcExpr.Parameter(1).NameID == NamesMath.Num)
					{
						result = -1;
					}
				}

				return result;
			}
		}
	}
}
