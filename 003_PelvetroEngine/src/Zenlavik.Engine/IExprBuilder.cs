using System.Collections.Generic;
using System.Linq;

namespace Zenlavik.Engine
{
    /// <summary> Interface for contextual data </summary>
    public interface IExprBuilder
    {
        /// <summary>
        /// Exposed get-only, so callers share the builder's own cache and cannot swap it for
        /// another. The interface declares no member to clear or reset it, so callers cannot
        /// invalidate it through this interface.
        /// </summary>
        Memoizer FunctionCache { get; }

        /// <summary>
        /// Holds the list of function that have readonly arguments.
        /// </summary>
        HashSet<int> CodeObjects { get; }

        /// <summary>
        /// Holds the list for which information is required as parameters
        /// </summary>
        HashSet<int> MatchObjects { get; }

        /// <summary> Executes a function </summary>
        MathInfo ExecuteFunction(MathFunction function, MathInfo matchExpr, MathBindingList bindings, MathContext context,
                                 DetailBuilder details);

        /// <summary> Builds the executable expression </summary>
        MathInfo BuildExecutableExpr(MathInfo execExprInfo, MathContext context);

        /// <summary> Builds the MathInfo from an exprInfo and context and bindings </summary>
        MathInfo Build(MathInfo exprInfo, MathBindingList parentBindings, MathContext context, DetailBuilder details);

        /// <summary>
        /// A build up to the next EvalAndMatchConst function is call. If unable to do it, it calls the EvalAndMatchConst function.
        /// </summary>
        /// <param name="exprInfo">The MathInfo</param>
        /// <param name="parentBindings">The Parent Binding List</param>
        /// <param name="context">The MathContext</param>
        /// <param name="details">The execuition details</param>
        /// <returns>The resulting MathInfo.</returns>
        MathInfo BuildStep(MathInfo exprInfo, MathBindingList parentBindings, MathContext context, DetailBuilder details);
    }
}
