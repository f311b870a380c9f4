/*
 * Wraps UniqueExpr.ConvertToUniqueExpr as a one-argument test function, then renames the hidden
 * marker nodes to the visible Unique name. ConvertFromUniqueExpr reverses both steps.
 */
using MathCommon;

namespace Zenlavik.Engine
{
    // converts a tree to a tree of unique objects
    internal class ConvertToUniqueExpr : TypeFunctionBase
    {
        public ConvertToUniqueExpr()
            : base(MathCommon.NameList.RegisterName("ConvertToUniqueExpr", "Test"))
        {
        }

        public override MathInfo Execute(MathInfo exprInfo, MathBindingList bindings, MathContext context, MathCommon.DetailBuilder details)
        {
            if (exprInfo.ParameterCount != 1)
            {
                context.AddError(new ErrorMessage(string.Format("The ConvertToUniqueExpr function must have one parameter.")));
                return null;
            }

            MathInfo result = UniqueExpr.ConvertToUniqueExpr(exprInfo.Parameter(1), context.TypeComparer);

            // The rename must come after the conversion, because the conversion is what creates
            // the hidden markers. A null from Rename keeps the converted tree unchanged.
            var unique_result = result.Rename(UniqueExpr.RE_HiddenUniqueID, NamesTest.Unique);
            if (unique_result != null)
                result = unique_result;

            return result;
        }
    }
}
