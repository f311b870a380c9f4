/*
 * Lists the properties of one expression as a code list. The expressions stored on the expression
 * itself as MathInfo properties come first, followed by the property expressions of every object
 * definition registered for its name.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Pelvetro.Engine
{
	internal class PropertiesFunction : FunctionBase
	{
		public PropertiesFunction() : base(NamesInternal.Properties)
		{ }

		protected override IEnumerable<MathOnlyObj> GetTypes()
		{
			yield return new MathOnlyObj(NamesTypes.Object);
			yield return new MathOnlyObj(NamesTypes.Object);
		}

		public override MathInfo Execute(MathInfo exprInfo, MathBindingList bindings, MathContext context, DetailBuilder details)
		{
			if (exprInfo.ParameterCount != 1)
			{
				context.AddError(new ErrorMessage("The Properties function must have one parameter."));
				return null;
			}

			return MathCommon.NewCodeList(
				GetExpressionProperties(exprInfo.Parameter(1), context.TypeComparer), context.TypeComparer);
		}

		private static IEnumerable<MathInfo> GetExpressionProperties(MathInfo expr, ITypeComparer typeComparer)
		{
			// The Cast requires every MathInfo-type property to be a MathInfoProperty.
			foreach (MathInfoProperty propInfo in expr.GetProperties(PropertyType.MathInfo).Cast<MathInfoProperty>())
			{
				yield return propInfo.Expression;
			}

			// A name with no object definition list contributes nothing beyond the expression's
			// own properties.
			IObjectTypeList objDefList = typeComparer.GetObjectDefinitionList(expr.NameID);
			if (objDefList != null)
			{
				foreach (IObjectDefinition objDef in objDefList.Items)
				{
					foreach (ObjectProperty objProp in objDef.GetProperties())
					{
						// Property expressions are filled in on demand: one without ExprInfo is
						// updated from the type comparer before it is yielded, so enumerating also
						// updates the definition's property objects.
						if (objProp.ExprInfo == null)
						{
							objProp.UpdateTypeInfo(typeComparer);
						}
						yield return objProp.ExprInfo;
					}
				}
			}
		}
	}
}
