/*
 * Replaces the sub-expression at a location inside the content with a built replacement and
 * returns the flattened result.
 */
using System;
using System.Collections.Generic;

namespace Pelvetro.Engine
{
	internal class ReplaceAtFunction : FunctionBase
	{
		public ReplaceAtFunction()
			: base(NamesInternal.ReplaceAt)
		{
		}

		protected override IEnumerable<MathOnlyObj> GetTypes()
		{
			int nameIDVar = MathCommon.NameList.RegisterName("U", "Variables");

			yield return new MathOnlyObj(nameIDVar);
			yield return new MathOnlyObj(NamesTypes.Location);
			yield return new MathOnlyObj(NamesTypes.Object);
			yield return new MathOnlyObj(nameIDVar);
		}

		public override MathInfo Execute(MathInfo exprInfo, MathBindingList bindings, MathContext context, DetailBuilder details)
		{
			if (exprInfo.ParameterCount != 3)
			{
				context.AddError(new ErrorMessage("The ReplaceAt function must have three parameters."));
				return null;
			}

			MathInfo content = exprInfo.Parameter(1);
			MathInfo locationExpr = exprInfo.Parameter(2);
			// Only the replacement is built, and with no bindings; the content and the location
			// are used as given.
			MathInfo replace = context.Builder.Build(exprInfo.Parameter(3), null, context, details);

			MathInfo contentResult = null;

			// A location that cannot be read from the At expression records an error, and null is
			// returned.
			MathLocation location = MathLocation.CreateFromAtExpr(locationExpr);
			if (location == null)
			{
				context.AddError(new ErrorMessage(string.Format("Invalid location in ReplaceAt function - {0}", locationExpr)));
			}
			else
			{
				// A location that finds nothing in the content, or a replacement that fails to
				// build, gives null without an error.
				if (location.Get(content) != null && replace != null)
				{
					contentResult = content.ReplaceAtNew(location, replace).Flatten();
					// A monoid left with a single parameter after flattening is unwrapped to that
					// parameter; for example, T(x) becomes x.
					if (contentResult.IsMonoid && contentResult.ParameterCount == 1)
					{
						contentResult = contentResult.Parameter(1);
					}
				}
			}

			return contentResult;
		}
	}
}
