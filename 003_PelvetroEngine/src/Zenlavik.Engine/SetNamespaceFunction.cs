/*
 * Internal SetNamespace function. It builds its two parameters and returns the first one renamed
 * into the namespace given by the second. GetNamespaceName turns the namespace expression into a
 * dotted name for that renaming.
 */
using System.Collections.Generic;

namespace Zenlavik.Engine
{
    internal class SetNamespaceFunction : FunctionBase
    {
        public SetNamespaceFunction()
            :base(NamesInternal.SetNamespace)
        {
        }

        protected override IEnumerable<MathOnlyObj> GetTypes()
        {
            // The same name ID is used for the first and last type entries, so both refer to one
            // type variable, U.
            var nameIdU = MathCommon.NameList.RegisterName("U", "Variables");

            yield return new MathOnlyObj(nameIdU);
            yield return new MathOnlyObj(NamesTypes.Namespace);
            yield return new MathOnlyObj(nameIdU);
        }

        public override MathInfo Execute(MathInfo exprInfo, MathBindingList bindings, MathContext context, DetailBuilder details)
        {
            if (exprInfo.ParameterCount != 2)
            {
                context.AddError(new ErrorMessage("The SetNamespace function must have two parameters."));
                return null;
            }

            // Each parameter is built with the current bindings. When Build returns null, the
            // unbuilt parameter is used instead.
            var param1Info = context.Builder.Build(exprInfo.Parameter(1), bindings, context, details) ?? exprInfo.Parameter(1);
            var param2Info = context.Builder.Build(exprInfo.Parameter(2), bindings, context, details) ?? exprInfo.Parameter(2);

            var fullName = GetNamespaceName(param2Info);

            // The new name keeps the text of the first parameter's name and registers it under the
            // dotted namespace. For example, x with namespace Inner(Outer) becomes x registered
            // under Inner.Outer.
            var newNameID = MathCommon.NameList.RegisterName(MathCommon.NameList.GetName(param1Info.NameID), fullName);
            return param1Info.Rename(newNameID);
        }

        private string GetNamespaceName(MathInfo nsExpr)
        {
            var nsName = MathCommon.NameList.GetName(nsExpr.NameID);

            // The chain continues only through a single parameter whose type is a namespace, with
            // the inner name first: Inner(Outer) yields Inner.Outer. Any other shape stops the
            // recursion.
            if (nsExpr.ParameterCount == 1)
            {
                var parentExpr = nsExpr.Parameter(1);
                if (parentExpr.ExpressionType.IsSameAs(Predefined.TypeNamespace))
                {
                    nsName += "." + GetNamespaceName(parentExpr);
                }
            }

            return nsName;
        }

    }
}
