
/*
 * Collects every sub-expression that carries a type error after type inference. Execute solves the
 * types of the call expression and applies the resulting types back onto it, passing the
 * predefined object type. GetTypeErrorList then gathers the flagged nodes into a List.
 */
namespace Pelvetro.Engine;

/// <summary>
/// Returns the type errors from the given expression.
/// </summary>
internal partial class GetTypeErrorsFunction
    : TypeFunctionBase
{
    public GetTypeErrorsFunction() : base(NamesCore.GetTypeErrors)
    {
    }
    
    public override MathInfo Execute(MathInfo exprInfo, MathBindingList bindings, MathContext context, DetailBuilder details)
    {
        if (exprInfo.ParameterCount != 1)
        {
            context.AddError(new ErrorMessage("The GetTypeErrors function must have one parameter."));
            return null;
        }

        // The whole call expression is wrapped, not just its argument, and it is rebuilt with the
        // context's type comparer before the term list is made.
        exprInfo = new MathInfo(new MathOnlyObj(exprInfo), context.TypeComparer);
        TermListV45 terms = GetTermList(exprInfo, context.TypeComparer);
        TypeSolution solution = terms.Solution;
        MathInfo result = terms.Expr.ApplyTypes(solution.ResultTypes, Predefined.TypeObject);
               
        var nxt = GetTypeErrorList(result);
        return nxt;
    }

    /// <summary>
    /// Lists the sub-expressions (the expression included) that hold a type error.
    /// </summary>
    private static MathInfo GetTypeErrorList(MathInfo expr)
    {
        var result = new MathInfo(NamesCode.List, NamesTypes.Object);
        foreach (MathInfo errorExpr in GetTypeErrorExpressions(expr))
        {
            result = result.Add(errorExpr);
        }
        return result;
    }

    /// <summary>
    /// Walks depth first in pre-order, so a flagged node is yielded before any flagged nodes
    /// beneath it; nodes without an error message are not yielded, but their children are still
    /// searched.
    /// </summary>
    private static IEnumerable<MathInfo> GetTypeErrorExpressions(MathInfo expr)
    {
        if (expr.TypeErrorMsg != null)
        {
            yield return expr;
        }
        foreach (MathInfo subExpr in expr)
        {
            foreach (MathInfo errorExpr in GetTypeErrorExpressions(subExpr))
            {
                yield return errorExpr;
            }
        }
    }
}
