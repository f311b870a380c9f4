/*
 * Undoes the numbering made by ConvertToUniqueExpr on its single argument. Visible Unique markers
 * are first renamed back to the hidden marker name. UniqueExpr.ConvertFromUniqueExpr then strips
 * every hidden marker and keeps its first parameter.
 */
using MathCommon;

namespace Zenlavik.Engine
{
    internal class ConvertFromUniqueExpr : TypeFunctionBase
    {
        public ConvertFromUniqueExpr()
            : base(MathCommon.NameList.RegisterName("ConvertFromUniqueExpr", "Test"))
        {
        }

        public override MathInfo Execute(MathInfo exprInfo, MathBindingList bindings, MathContext context, MathCommon.DetailBuilder details)
        {
            if (exprInfo.ParameterCount != 1)
            {
                context.AddError(new ErrorMessage(string.Format("The ConvertFromUniqueExpr function must have one parameter.")));
                return null;
            }

            var expr = exprInfo.Parameter(1);
            // A null result from Rename leaves the argument as it was.
            var unique_result = expr.Rename(NamesTest.Unique, UniqueExpr.RE_HiddenUniqueID);
            if (unique_result != null)
                expr = unique_result;

            return UniqueExpr.ConvertFromUniqueExpr(expr);
        }
    }
}
