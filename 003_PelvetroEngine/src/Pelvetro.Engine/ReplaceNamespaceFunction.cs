/*
 * Moves an expression from one namespace to another. Parameter 2 names the old namespace and
 * parameter 3 the new one, and SwapNamespaces on parameter 1 does the work with those two names.
 */
using System.Collections.Generic;

namespace Pelvetro.Engine
{
	internal class ReplaceNamespaceFunction : FunctionBase
	{
		public ReplaceNamespaceFunction()
			: base(NamesInternal.ReplaceNamespace)
		{ }

		protected override IEnumerable<MathOnlyObj> GetTypes()
		{
			int nameIDContent = MathCommon.NameList.RegisterName("U", "Variables");

			yield return new MathOnlyObj(nameIDContent);
			yield return new MathOnlyObj(NamesTypes.Namespace);
			yield return new MathOnlyObj(NamesTypes.Namespace);
			yield return new MathOnlyObj(nameIDContent);
		}

		public override MathInfo Execute(MathInfo exprInfo, MathBindingList bindings, MathContext context, DetailBuilder details)
		{
			MathInfo result = null;
			if (exprInfo.ParameterCount != 3)
			{
				context.AddError(new ErrorMessage("The ReplaceNamespace function must have three parameters."));
				return null;
			}

			MathInfo param1 = exprInfo.Parameter(1);
			MathInfo param2 = exprInfo.Parameter(2);
			MathInfo param3 = exprInfo.Parameter(3);
			// Only the name of each namespace expression is read, so any parameters on it are
			// ignored here. SetNamespace, by contrast, joins nested namespaces with dots.
			string oldNSName = MathCommon.NameList.GetName(param2.NameID);
			string newNSName = MathCommon.NameList.GetName(param3.NameID);
			result = param1.SwapNamespaces(oldNSName, newNSName, context.TypeComparer);

			return result;
		}
	}
}
