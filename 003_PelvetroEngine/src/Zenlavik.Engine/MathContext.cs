/*
 * Holds the state of one function evaluation: cancellation, data provider, expression builder,
 * type comparer, result, the single recorded error and the task status. ExecuteFunction and the
 * static ProcessFunction store their outcome in Result and Status. ExecuteTypeFunction instead
 * returns a value converted back from the data namespace. Both paths look the function up by name
 * ID and matching parameters, and they reuse a cached FunctionResult when no detail tracing is
 * requested. They cache a new result only when no error is recorded and the run was not canceled.
 * Clear resets the per-run state before the context is reused.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Zenlavik.Engine
{
    public class MathContext
    {
        /// <summary>
        /// Captured from SynchronizationContext.Current at construction, so it is null when the
        /// context is built on a thread that has none.
        /// </summary>
        public SynchronizationContext UIContext;

        public Canceler Cancel { get; private set; }

        public IErrorMessage Error { get; private set; }

        public int StackDepth = 0;

        public int MaxExecutedStackDepth { get; set; }

        public bool Processing = false;

        public bool Aborted = false;

        public MathTaskStatus Status = MathTaskStatus.New;

        public MathInfo ProcessExpr = null;

        public MathInfo Result = null;

        public DetailBuilder Details = null;

        public List<OverflowEntry> OverflowStack = null;

        public IObjectDataProvider DataProvider { get; }

        public ExprBuilder Builder { get; }

        public ITypeComparer TypeComparer { get; }

        public int ClauseOwnerNameID = -1;

        public ExecDetailStatus DetailsStatus = ExecDetailStatus.DetailsOff;

        public bool BuildUnitTest = false;

        /// <summary>
        /// A null cancel argument is replaced by a fresh Canceler, so Cancel is never null
        /// afterwards. Clear runs before DetailsStatus is assigned and does not reset it.
        /// </summary>
        public MathContext(Canceler cancel, IObjectDataProvider dataProvider, ITypeComparer typeComparer, ExecDetailStatus detailsStatus)
        {
            Cancel = cancel;
            if (Cancel == null)
            {
                Cancel = new Canceler(null);
            }

            DataProvider = dataProvider;
            TypeComparer = typeComparer;
            Builder = dataProvider.GetExprBuilder(ExprBuilderVersion.Version5);
            Clear();

            this.DetailsStatus = detailsStatus;
            this.MaxExecutedStackDepth = 0;

            UIContext = SynchronizationContext.Current;
        }

        /// <summary>
        /// Leaves DetailsStatus at its DetailsOff default.
        /// </summary>
        public MathContext(IObjectDataProvider dataProvider, ITypeComparer typeComparer)
        {
            Cancel = new Canceler(null);
            DataProvider = dataProvider;
            TypeComparer = typeComparer;
            Builder = dataProvider.GetExprBuilder(ExprBuilderVersion.Version5);
            Clear();
            this.MaxExecutedStackDepth = 0;
            UIContext = SynchronizationContext.Current;
        }

        public MathInfo ExecuteTypeFunction(int fnNameId, IEnumerable<MathInfo> paramList, DetailBuilder details = null)
        {
            // Turning details on here stays in effect on the context and also affects later
            // ExecuteMatchFunction calls.
            if (details != null)
            {
                this.DetailsStatus = ExecDetailStatus.DetailsOn;
            }

            CompareExecutable comparer = new CompareExecutable(TypeComparer);

            IEnumerable<MathInfo> convertedParams = null;
            if (paramList != null)
            {
                // Parameters are converted into the data namespace before matching, and the result
                // is converted back at the end; convertedParams stays null when paramList is null.
                convertedParams = paramList.Select(item => item.ToDataNamespace(comparer));
            }

            var matchParamExpr = MathCommon.NewMatchParametersExpr(convertedParams, TypeComparer);

            Counters.SymTypeComparer_ExecuteTypeFunction++;
            MathInfo result = null;

            var fnExpr = DataProvider.Functions.Get(matchParamExpr, fnNameId, -1, TypeComparer);
            try
            {
                if (fnExpr != null)
                {
                    FunctionResult item = Builder.FunctionCache.FunctionResultLookup(fnExpr, matchParamExpr);
                    // The cache is bypassed when details are requested, so that the function
                    // actually runs and fills the DetailBuilder.
                    if (item != null && details == null)
                    {
                        Counters.SymTypeComparer_ExecuteTypeFunctionCache++;
                        result = item.Expr;
                    }
                    else
                    {
                        Counters.SymTypeComparer_ExecuteTypeFunctionProcess++;
                        result = Builder.ExecuteFunction(fnExpr, matchParamExpr, null, this, details);
                        // A result whose name is NamesCode.Null is treated as no result.
                        if (result != null && result.NameID == NamesCode.Null)
                        {
                            result = null;
                        }

                        // Error belongs to the whole context, so an error recorded by any earlier
                        // call on this context also stops caching.
                        if (Error == null)
                        {
                            if (Cancel == null || !Cancel.Canceled)
                            {
                                Builder.FunctionCache.AddFunctionResult(fnExpr, matchParamExpr, result);
                            }
                        }
                    }
                }
            }
            catch (SymStackOverflowException ex)
            {
                // fnExpr is non-null here because execution only happens inside the null check;
                // the exception reports the caller's original paramList, not the converted one.
                MathInfo methodExpr = new MathInfo(fnExpr.NameID, paramList, null, Predefined.TypeObject, this.TypeComparer);
                throw new FunctionException("Execution of a type function resulted in a stack overflow", ex, methodExpr);
            }

            if (result != null)
            {
                // Applies to the cached result as well as to a freshly computed one.
                if (result.NameID == NamesCode.Null)
                {
                    result = null;
                }
                else
                {
                    result = result.FromDataNamespace(comparer);
                }
            }

            return result;
        }

        /// <summary>
        /// Reports the outcome through Status, Result and Error rather than a return value or
        /// exceptions: no matching function gives NoResult, a function with zero clauses gives
        /// Error, and any exception is recorded as an ExceptionErrorMessage.
        /// </summary>
        public void ExecuteFunction(int functionNameId, MathInfo matchParamExpr)
        {
            try
            {
                var functionExpr = DataProvider.Functions.Get(matchParamExpr, functionNameId, -1, TypeComparer);
                if (functionExpr != null)
                {
                    if (functionExpr.Clauses.Count() > 0)
                    {
                        ExecuteMatchFunction(functionExpr, matchParamExpr);
                    }
                    else
                    {
                        Status = MathTaskStatus.Error;
                        AddError(new ErrorMessage($"The function {MathCommon.NameList.GetName(functionExpr.NameID)} has no clauses.  This can be caused if the function assigned to a command has a different number of parameters from the definition of the command"));
                    }
                }
                else
                {
                    Status = MathTaskStatus.NoResult;
                }
            }
            catch (System.Exception ex)
            {
                // AddError throws when Error is already set, so a context must be cleared before
                // it is reused after a failure.
                Status = MathTaskStatus.Error;
                AddError(new ExceptionErrorMessage("Exception", ex));
            }
        }

        /// <summary>
        /// Runs on a fresh context without details, so a failure shows only as a null return;
        /// Status and Error are discarded with the context.
        /// </summary>
        public static MathInfo ProcessFunction(int functionNameId, IEnumerable<MathInfo> paramList, IObjectDataProvider dataProvider, ITypeComparer typeComparer)
        {
            var matchParamExpr = MathCommon.NewMatchParametersExpr(paramList, typeComparer);
            MathContext context = new MathContext(dataProvider, typeComparer);
            context.ExecuteFunction(functionNameId, matchParamExpr);
            return context.Result;
        }

        private void ExecuteMatchFunction(MathFunction function, MathInfo matchExpr)
        {
            // Each run with details on gets a new DetailBuilder, replacing any earlier one.
            if (this.DetailsStatus == ExecDetailStatus.DetailsOn)
            {
                Details = new DetailBuilder(null);
            }

            try
            {
                // Without details the cache is checked first; a hit sets Result without running
                // the function, and Status then becomes ResultReady or NoResult.
                if (Details == null)
                {
                    FunctionResult functionResult = Builder.FunctionCache.FunctionResultLookup(function, matchExpr);
                    if (functionResult != null)
                    {
                        Result = functionResult.Expr;
                    }
                    else
                    {
                        // The binding list's third argument is false here and true on the detail
                        // path below.
                        Result = Builder.ExecuteFunction(function, matchExpr, new MathBindingList(DataProvider, TypeComparer, false), this, Details);
                        if (Result != null && Result.NameID == NamesCode.Null)
                        {
                            Result = null;
                        }

                        if (Error == null && (Cancel == null || !Cancel.Canceled))
                        {
                            Builder.FunctionCache.AddFunctionResult(function, matchExpr, Result);
                        }
                    }
                }
                else
                {
                    Result = Builder.ExecuteFunction(function, matchExpr, new MathBindingList(DataProvider, TypeComparer, true), this, Details);
                    if (Result != null && Result.NameID == NamesCode.Null)
                    {
                        Result = null;
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Set directly rather than through AddError, so this does not throw when an error
                // already exists; it overwrites that error.
                Error = new ErrorMessage(ex.Message);
            }

            // Status is chosen in this order: error, then result, then NoResult. For example, a
            // cached null result with no error gives NoResult.
            if (Error != null)
            {
                Status = MathTaskStatus.Error;
            }
            else if (Result != null)
            {
                Status = MathTaskStatus.ResultReady;
            }
            else
            {
                Status = MathTaskStatus.NoResult;
            }
        }

        /// <summary>
        /// Leaves Cancel, DetailsStatus, OverflowStack, ProcessExpr and MaxExecutedStackDepth as
        /// they are.
        /// </summary>
        public void Clear()
        {
            Status = MathTaskStatus.New;
            Result = null;
            Details = null;
            StackDepth = 0;
            Processing = false;
            Aborted = false;
            Error = null;
        }

        /// <summary>
        /// A context holds only one error: a second call throws SymException quoting both messages
        /// instead of replacing the first.
        /// </summary>
        public void AddError(IErrorMessage errMsg)
        {
            if (Error != null)
            {
                throw new Common.SymException(string.Format("currentError is already set, previous error - {0}, new error - {1}", Error.Text, errMsg.Text));
            }

            Error = errMsg;
            Status = MathTaskStatus.Error;
        }

        /// <summary>
        /// Creates the list only once and keeps an existing one, so repeated calls keep the entries
        /// already collected.
        /// </summary>
        internal void SetStackOverflow()
        {
            if (this.OverflowStack == null)
            {
                this.OverflowStack = new List<OverflowEntry>();
            }
        }

        /// <summary>
        /// SetStackOverflow must have run first; while OverflowStack is still null this throws
        /// NullReferenceException.
        /// </summary>
        internal void AddStackError(int nameId, MathInfo matchExpr)
        {
            this.OverflowStack.Add(new OverflowEntry(nameId, matchExpr));
        }
    }

    public class OverflowEntry
    {
        public int Function;
        public MathInfo MatchExpr;

        public OverflowEntry(int function, MathInfo matchExpr)
        {
            this.Function = function;
            this.MatchExpr = matchExpr;
        }

        /// <summary>
        /// Formats as "namespace.name: expression", with "null" when no match expression was
        /// stored.
        /// </summary>
        public override string ToString()
        {
            string functionName = MathCommon.NameList.GetName(this.Function);
            string functionNamespace = MathCommon.NameList.GetNamespaceName(this.Function);
            string exprText = this.MatchExpr == null ? "null" : this.MatchExpr.ToString();
            string text = functionNamespace + "." + functionName + ": " + exprText;
            return text;
        }
    }
}
