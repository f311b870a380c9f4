/*
 * Sorts the parameters of a list-object expression by their name text and returns a new expression
 * with the same name and type. Anything whose object definition is not a list object yields null.
 */
using System.Collections.Generic;
using System.Linq;

namespace Pelvetro.Engine
{
	internal class OrderByNameFunction : FunctionBase
	{
		public OrderByNameFunction()
			: base(NamesInternal.OrderByName)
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
				context.AddError(new ErrorMessage("The OrderByName function call must have one parameter."));
				return null;
			}

			MathInfo param1 = exprInfo.Parameter(1);

			IObjectDefinition objDef = context.TypeComparer.GetObjectDefinition(param1);
			if (objDef != null && objDef.TypeDefinition.IsListObject)
			{
				// OrderBy is a stable sort using the default string comparison, so parameters with
				// equal names keep their relative order; for example (c, a, b) becomes (a, b, c).
				List<MathInfo> order = new List<MathInfo>(param1.Parameters);
				result = new MathInfo
				(
					param1.NameID,
					order.OrderBy(item => MathCommon.NameList.GetName(item.NameID)),
					null,
					param1.ExpressionType,
					context.TypeComparer
				);
			}

			return result;
		}
	}
}
