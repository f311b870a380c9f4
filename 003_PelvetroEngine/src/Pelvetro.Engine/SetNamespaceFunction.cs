/*
 * Moves an expression into a namespace. Its name text is kept and re-registered under the
 * namespace given by parameter 2, and the expression is renamed to the new ID.
 */
using System.Collections.Generic;

namespace Pelvetro.Engine
{
	internal class SetNamespaceFunction : FunctionBase
	{
		public SetNamespaceFunction()
			: base(NamesInternal.SetNamespace)
		{ }

		protected override IEnumerable<MathOnlyObj> GetTypes()
		{
			int nameIDContent = MathCommon.NameList.RegisterName("U", "Variables");

			yield return new MathOnlyObj(nameIDContent);
			yield return new MathOnlyObj(NamesTypes.Namespace);
			yield return new MathOnlyObj(nameIDContent);
		}

		public override MathInfo Execute(MathInfo exprInfo, MathBindingList bindings, MathContext context, DetailBuilder details)
		{
			MathInfo result = null;
			if (exprInfo.ParameterCount != 2)
			{
				context.AddError(new ErrorMessage("The SetNamespace function must have two parameters."));
				return null;
			}

			// Both parameters are built with the caller's bindings; a build that returns null
			// falls back to the unbuilt parameter.
			MathInfo param1 = context.Builder.Build(exprInfo.Parameter(1), bindings, context, details) ?? exprInfo.Parameter(1);
			MathInfo param2 = context.Builder.Build(exprInfo.Parameter(2), bindings, context, details) ?? exprInfo.Parameter(2);

			string newNamespace = GetNamespaceName(param2);
	
			// RegisterName returns the ID for the same name text in the new namespace, and Rename
			// gives parameter 1 that ID.
			int newNameID = MathCommon.NameList.RegisterName(MathCommon.NameList.GetName(param1.NameID), newNamespace);

			result = param1.Rename(newNameID);

			return result;
		}

		/// <summary>
		/// Joins nested namespace expressions with dots by following a single parameter that is
		/// itself typed as a namespace. For example, A with parameter B, which has parameter C,
		/// gives "A.B.C". Any other shape stops at the current name.
		/// </summary>
		private static string GetNamespaceName(MathInfo nsExpr)
		{
			string result = MathCommon.NameList.GetName(nsExpr.NameID);
			if (nsExpr.ParameterCount == 1)
			{
				MathInfo parInfo = nsExpr.Parameter(1);
				if (parInfo.ExpressionType.IsSameAs(Predefined.TypeNamespace))
				{
					result += "." + GetNamespaceName(parInfo);
				}
			}
			return result;
		}
	}
}
