/*
 * Rewrites MathInfo expression trees into their built form. Variables are replaced from a
 * MathBindingList. Function redexes are matched against definitions from context.DataProvider, and
 * their clauses are executed. Other expressions have their parameters built bottom-up and are then
 * reassembled. Build is the recursive entry, and execution runs Build, then ApplyFunctionCall or
 * ApplyFunctionExecute, then ExecuteFunction, then ProcessClause, then Build again on each clause
 * body. The MathContext carries shared state through the recursion: cancellation, errors, stack
 * depth and the current clause owner. With a DetailBuilder, each function and clause becomes a
 * trace node and FunctionCache is bypassed; without one, results are memoized.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Pelvetro.Engine
{    
    public class ExprBuilder
    {
        /// <summary>
        /// ExecuteFunction stops and flags a stack overflow once context.StackDepth reaches this
        /// many nested function executions.
        /// </summary>
        public const int MaxAllowedStackDepth = 800;
        public static int MaxExecutedStackDepth = 0;

        /// <summary>
        /// Memoizes results keyed by function and built match parameters; consulted only when no
        /// DetailBuilder is recording a trace.
        /// </summary>
        public Memoizer FunctionCache { get; } = new Memoizer();

        public HashSet<int> CodeObjects { get; }
        public HashSet<int> MatchObjects { get; }

        public ExprBuilder()
        {
            CodeObjects = BuildCodeObjectList();
            MatchObjects = BuildMatchObjectList();
        }

        public static HashSet<int> BuildMatchObjectList()
        {
            var objects = new HashSet<int>
            {
                NamesCode.Match,
                NamesCode.MatchIn,
                NamesCode.MatchInIndexed
            };
            return objects;
        }

        public static HashSet<int> BuildCodeObjectList()
        {
            var objects = new HashSet<int>
            {
                NamesCode.Match,
                NamesCode.MatchIn,
                NamesCode.MatchInIndexed,
                NamesCode.MatchParameters,
                NamesCode.Range
            };
            return objects;
        }

        /// <summary>
        /// Unlike the MatchObjects set, this also accepts MatchParameters; BuildParameters uses it
        /// to keep a built ParameterList as one argument instead of splicing it into a match
        /// object.
        /// </summary>
        public static bool IsMatchObject(int nameId)
        {
            if (nameId == NamesCode.Match) { return true; }
            if (nameId == NamesCode.MatchIn) { return true; }
            if (nameId == NamesCode.MatchInIndexed) { return true; }
            if (nameId == NamesCode.MatchParameters) { return true; }
            return false;
        }

        public static MathInfo BuildClause(MathInfo clauseInfo, MathContext context, MathBindingList bindings)
        {
            // The clause goes into the data namespace with this comparer before the BuildClause
            // definitions see it, and comes back out with the same comparer afterwards.
            var rc = new CompareExecutableAndSettingsAndRegions(context.TypeComparer);
            var dataClause = clauseInfo.ToDataNamespace(rc);
            // Items whose names are bound variables are converted back out of the data namespace;
            // with null bindings the clause is unchanged.
            dataClause = MoveBindingsFromDataNamespace(dataClause, bindings);

            // Wraps the clause as the single parameter of a BuildClause object and builds that, so
            // BuildClause definitions rewrite the clause.
            var dataCodeBuild = new MathInfo(NamesBuild.BuildClause, null, null, Predefined.TypeObject, context.TypeComparer);
            dataCodeBuild = dataCodeBuild.Add(dataClause);
            MathInfo buildResult;
            try
            {
                buildResult = context.Builder.Build(dataCodeBuild, bindings, context, null);
            }
            catch (SymStackOverflowException ex)
            {
                throw new FunctionException("Build of clause caused a stack overflow", ex, dataCodeBuild);
            }
            // No rewrite, meaning null or Code.Null, keeps the original clause exactly as given.
            if (buildResult == null || buildResult.NameID == NamesCode.Null)
            {
                buildResult = clauseInfo;
            }
            else
            {
                buildResult = buildResult.FromDataNamespace(rc);
            }
            // A build that ends in the Exception object becomes a FunctionException carrying the
            // wrapped clause.
            if (buildResult.NameID == NamesCode.Exception)
            {
                throw new FunctionException("Build of clause generated the Exception object", null, dataCodeBuild);
            }
            return buildResult;
        }

        private static MathInfo MoveBindingsFromDataNamespace(MathInfo dataExpr, MathBindingList bindings)
        {
            if (bindings != null)
            {
                // The comparer lists only the bound variable name IDs, so only those items leave
                // the data namespace.
                var rc = new CompareListOfItems();
                foreach (var binding in bindings.Keys)
                {
                    rc.AddItem(binding.NameID);
                }
                return dataExpr.FromDataNamespace(rc);
            }
            return dataExpr;
        }

        public static MathInfo BuildExecutableUnitTest(MathInfo execExprInfo, MathContext context, MathBindingList bindings)
        {
            // Skips the rewrite entirely when no BuildClause definitions exist, returning the
            // input as is.
            if (context.TypeComparer.GetObjectDefinitionList(NamesBuild.BuildClause) is null) { return execExprInfo; }
            return BuildClause(execExprInfo, context, bindings) ?? execExprInfo;
        }


        public static MathInfo BuildExecutableExpr(MathInfo execExprInfo, MathContext context)
        {
            return BuildClause(execExprInfo, context, null) ?? execExprInfo;
        }

        public MathInfo ExecuteFunction(MathFunction function, MathInfo matchExpr, MathBindingList parentBindings,
                                          MathContext context, DetailBuilder details)
        {
            MathInfo exprResult = null;
            IDetailDisplay functionDetail = null;
            // A canceled or already failed context returns null and leaves the stack depth
            // untouched.
            if (!context.Cancel.Canceled && !context.HasError)
            {
                // Depth counts nested function executions in this context, and
                // MaxExecutedStackDepth keeps the peak; depths 1, 2, 3, 2 leave it at 3.
                context.StackDepth++;
                if (context.StackDepth > context.MaxExecutedStackDepth)
                {
                    context.MaxExecutedStackDepth = context.StackDepth;
                }
                // At depth 800 the function is not executed, and the overflow marker is returned
                // as its result.
                if (context.StackDepth >= MaxAllowedStackDepth)
                {
                    context.SetStackOverflow();
                    context.AddError(new ErrorMessage("Stack overflow"));
                    exprResult =  Predefined.CodeStackOverflow;
                }
                else
                {
                    try
                    {
                        // parentDetail is where clause details get recorded; it becomes null when
                        // this function's clauses are not to be traced.
                        var parentDetail = details;
                        if (details != null)
                        {
                            // Inside a clause trace, the clause node itself receives the
                            // function's result instead of a new child node.
                            if (details.Current is ExecutionDetailClause)
                            {
                                functionDetail = details.Current;
                            }
                            else
                            {
                                functionDetail = details.AddChild(new ExecutionDetailFunction(function, matchExpr, parentBindings, context), true);
                                // ExecuteNextFunction is one-shot: it lets this single call trace
                                // its clauses and is then cleared.
                                if (details.ExecuteNextFunction)
                                {
                                    details.ExecuteNextFunction = false;
                                }
                                else
                                {
                                    // Clauses of an untraced function are not recorded; a
                                    // placeholder marks that the function has clauses behind it.
                                    parentDetail = null;
                                    if (function.Clauses.FirstOrDefault() != null)
                                    {
                                        functionDetail.Add(new ExecutionDetailPlaceholder());
                                    }
                                }
                            }
                        }
                        if (function.BuiltInFunction != null)
                        {
                            // Built-in functions compute the result directly and skip clause
                            // matching.
                            exprResult = function.BuiltInFunction.Execute(matchExpr, parentBindings, context, details);
                        }
                        else
                        {
                            foreach (var clause in function.Clauses)
                            {
                                // Clauses are tried in declared order; cancellation, or an error
                                // left by an earlier clause, stops the loop.
                                if (context.Cancel.Canceled) { break; }
                                if (context.HasError) { break; }
                                var clauseResult = ProcessClause(clause, matchExpr, context, parentDetail);
                                if (clauseResult != null)
                                {
                                    // A null or Code.Null clause result means the clause did not
                                    // apply, and the next one is tried.
                                    if (clauseResult.NameID != NamesCode.Null)
                                    {
                                        // With BuildFirst the first applicable clause wins. With
                                        // BuildAll, results are gathered into one List by
                                        // BuildListResult, a Return result stops the loop and a
                                        // Break result is skipped.
                                        if (function.ProcessingType == MathFunctionProcessingType.BuildFirst)
                                        {
                                            exprResult = clauseResult;
                                            break;
                                        }
                                        else if (function.ProcessingType == MathFunctionProcessingType.BuildAll)
                                        {
                                            if (clauseResult.NameID == NamesCode.Return) { break; }
                                            if (clauseResult.NameID == NamesCode.Break) { continue; }
                                            exprResult = BuildListResult(exprResult, clauseResult, context.TypeComparer);
                                        }
                                    }
                                }
                            }
                            // Break and Return are control markers, not values, so a function that
                            // ends on one yields null.
                            if (exprResult != null)
                            {
                                if (exprResult.NameID == NamesCode.Break || exprResult.NameID == NamesCode.Return)
                                {
                                    exprResult = null;
                                }
                            }
                        }
                    }
                    finally
                    {
                        // With an error status and no result, the context's Result is returned so
                        // the error value reaches the caller.
                        if (context.Status == MathTaskStatus.Error && exprResult == null)
                        {
                            exprResult = context.Result;
                        }
                        if (functionDetail != null)
                        {
                            functionDetail.SetResult(exprResult);
                            // Moves the trace cursor back to the enclosing node so that later
                            // siblings attach in the right place.
                            if (functionDetail.Parent != null)
                            {
                                details.SetCurrent(functionDetail.Parent);
                            }
                        }
                    }
                }
                // Depth is restored on both the overflow path and the normal path.
                context.StackDepth--;
            }
            // While an overflow is recorded, each level adds its function name and match
            // expression as it returns, so the stack error lists the chain of calls.
            if (context.OverflowStack != null)
            {
                context.AddStackError(function.NameID, matchExpr);
            }
            return exprResult;
        }

        public MathInfo Build(MathInfo exprInfo, MathBindingList parentBindings, MathContext context, DetailBuilder details = null)
        {
            MathInfo buildResult = exprInfo;
            // A canceled build returns the expression unchanged.
            if (context.Cancel.Canceled) { return buildResult; }
            // Three cases: substitution of a bound variable, direct execution of a function redex,
            // or building the parameters and then trying a Num application.
            if (exprInfo.IsVariable && parentBindings != null)
            {
                buildResult = BuildTermReplacedExprFromBindings(exprInfo, parentBindings, context, details);
            }
            else if (IsExecutableFunction(exprInfo, parentBindings))
            {
                // FunctionCall(owner, call) resolves the call relative to an owner; any other
                // redex is looked up by its own name.
                buildResult = exprInfo.NameID == NamesCode.FunctionCall
                                  ? ApplyFunctionCall(exprInfo, parentBindings, context, details)
                                  : ApplyFunctionExecute(exprInfo, parentBindings, context, details);
            }
            else
            {
                var bindingsToUse = parentBindings;
                if (exprInfo.IsFunction)
                {
                    // Variables that the function expression binds are added as unbound to a new
                    // binding list, so calls containing them are not executed while the parameters
                    // are built (see IsExecutableFunction).
                    var functionVars = VariableFunctions.GetBoundVariables(exprInfo, context.TypeComparer).ToList();
                    if (functionVars.Count > 0)
                    {
                        bindingsToUse = parentBindings == null
                                            ? new MathBindingList(context.DataProvider, context.TypeComparer, details != null)
                                            : new MathBindingList(parentBindings, false);
                        bindingsToUse.AddUnboundVariables(functionVars);
                    }
                }
                buildResult = BuildParameters(exprInfo, bindingsToUse, context, details);
                // After the parameters are built, Num(fn, arg) with fn a non-data function is
                // applied: Num(f(a), b) becomes f(a, b) and is executed.
                if (IsExecutableOn(buildResult, context.TypeComparer))
                {
                    var onFunction = BuildFnExprFromOn(buildResult, context, details);
                    if (onFunction != null)
                    {
                        buildResult = onFunction.NameID == NamesCode.FunctionCall
                                          ? ApplyFunctionCall(onFunction, parentBindings, context, details)
                                          : ApplyFunctionExecute(onFunction, parentBindings, context, details);
                    }
                }
            }
            return buildResult;
        }

        public MathInfo BuildStep(MathInfo exprInfo, MathBindingList parentBindings, MathContext context, DetailBuilder details)
        {
            // Single rewrite at the top level only: unlike Build, parameters are not built first
            // and cancellation is not checked.
            MathInfo buildResult = exprInfo;
            if (exprInfo.IsVariable && parentBindings != null)
            {
                buildResult = BuildTermReplacedExprFromBindings(exprInfo, parentBindings, context, details);
            }
            else if (IsExecutableFunction(exprInfo, parentBindings))
            {
                buildResult = exprInfo.NameID == NamesCode.FunctionCall
                                  ? ApplyFunctionCall(exprInfo, parentBindings, context, details)
                                  : ApplyFunctionExecute(exprInfo, parentBindings, context, details);
            }
            else if (IsExecutableOn(buildResult, context.TypeComparer))
            {
                var onFunction = BuildFnExprFromOn(buildResult, context, details);
                if (onFunction != null)
                {
                    return onFunction.NameID == NamesCode.FunctionCall
                                        ? ApplyFunctionCall(onFunction, parentBindings, context, details)
                                        : ApplyFunctionExecute(onFunction, parentBindings, context, details);
                }
            }
            return buildResult;
        }

        private MathInfo BuildFnExprFromOn(MathInfo exprInfo, MathContext context, DetailBuilder details)
        {
            // Both parts are built without bindings, then the built argument is appended as the
            // function's last parameter.
            var fnInfo = exprInfo.Parameter(1);
            var fnBuilt = Build(fnInfo, null, context, details) ?? fnInfo;
            if (fnBuilt != null)
            {
                var onInfo = exprInfo.Parameter(2);
                var onBuilt = Build(onInfo, null, context, details) ?? onInfo;
                return fnBuilt.Add(onBuilt);
            }
            return null;
        }

        private MathInfo BuildParameters(MathInfo exprInfo, MathBindingList parentBindings, MathContext context, DetailBuilder details)
        {
            var rebuild = false;
            var paramList = new List<MathInfo>();
            // Parameters are built left to right, and rebuild records whether the result must
            // differ from exprInfo.
            foreach (var paramInfo in exprInfo)
            {
                var builtParameter = Build(paramInfo, parentBindings, context, details);
                // A parameter that builds to null is dropped from a List, but turns any other
                // expression into null.
                if (builtParameter == null)
                {
                    rebuild = true;
                    if (exprInfo.NameID == NamesCode.List) { continue; }
                    return null;
                }
                if (IsCodeNullTypedObject(exprInfo, builtParameter)) { return builtParameter; }//(short-circuit) Build(Code.Null) = Code.Null
                if (builtParameter.ID == paramInfo.ID)   // if Not rebuilt
                {
                    if (exprInfo.NameID == NamesCode.List && builtParameter.NameID == NamesCode.Null && builtParameter.ParameterCount == 0)
                    {   // skip non-typed code nulls in lists
                        rebuild = true;
                    }
                    else
                    {
                        paramList.Add(builtParameter);
                    }
                    continue;
                }

                // For a changed parameter: a ParameterList is spliced in unless the parent is a
                // match object, a parameter that CanFlatten into the parent is spliced, and an
                // untyped Code.Null inside a List is dropped.
                rebuild = true;
                if (builtParameter.NameID == NamesCode.ParameterList)
                {
                    if (!IsMatchObject(exprInfo.NameID))
                    {
                        paramList.AddRange(builtParameter.Parameters);
                    }
                    else
                    {
                        paramList.Add(builtParameter);
                    }
                }
                else if (builtParameter.CanFlatten(exprInfo.NameID))
                {
                    paramList.AddRange(builtParameter.Parameters);
                }
                else
                {
                    if (exprInfo.NameID == NamesCode.List && builtParameter.NameID == NamesCode.Null) { continue; }     // skip non-typed code nulls in lists
                    paramList.Add(builtParameter);
                }
            }
            // When nothing changed, the original object is returned with its ID intact, so callers
            // can see that it was not rebuilt.
            var buildResult = exprInfo;
            if (rebuild)
            {
                if (paramList.Count == 1)
                {   // check if the built result is actually a parameter list and flatten if so, but not for Parameter() calls
                    var singleParam = paramList[0];
                    if (singleParam.NameID == NamesCode.ParameterList && !IsMatchObject(exprInfo.NameID))
                    {
                        paramList.Clear();
                        paramList.AddRange(singleParam.Parameters);
                    }
                }
                buildResult = BuildResultExpr(exprInfo, paramList);
            }
            return buildResult;
        }

        /// <summary>
        /// True when the built parameter is a Code-namespace value of the Null type, which then
        /// replaces its whole parent. CatchNull, List and ParameterList parents are exempt, and so
        /// are List or ParameterList values.
        /// </summary>
        private static bool IsCodeNullTypedObject(MathInfo exprInfo, MathInfo paramInfo)
        {
            if (exprInfo.NameID == NamesCode.CatchNull) { return false; }
            if (exprInfo.NameID == NamesCode.List) { return false; }
            if (exprInfo.NameID == NamesCode.ParameterList) { return false; }
            if (paramInfo.ExpressionType.IsSameAs(Predefined.TypeNull) && paramInfo.Namespace == "Code" && paramInfo.NameID != NamesCode.List && paramInfo.NameID != NamesCode.ParameterList)
            {
                return true;
            }
            return false;
        }

        private static MathInfo BuildResultExpr(MathInfo exprInfo, List<MathInfo> paramList)
        {
            MathInfo buildResult;
            // A monoid left with one parameter collapses to it, e.g. a two-parameter monoid that
            // lost one part becomes the other part; a monoid that started with one parameter keeps
            // its wrapper.
            if (exprInfo.IsMonoid && paramList.Count == 1 && exprInfo.ParameterCount != 1)
            {
                buildResult = paramList[0];
            }
            else if (exprInfo.NameID == NamesCode.List && paramList.Count == 0)
            {   // no (!List()) or (!List(Null))
                // An empty List builds to null, which a List one level up then drops.
                buildResult = null;
            }
            else
            {
                buildResult = exprInfo.Replace(paramList);
                buildResult = buildResult.Flatten();
            }
            return buildResult;
        }

        /// <summary>
        /// Merges one clause result into the running BuildAll result: null + x = x, List(a) +
        /// List(b,c) = List(a,b,c), List(a) + d = List(a,d), x + List(b) = List(x,b), x + y =
        /// List(x,y).
        /// </summary>
        private static MathInfo BuildListResult(MathInfo result, MathInfo matchResult, ITypeComparer typeComparer)
        {
            if (result == null)
            {
                result = matchResult;
            }
            else if (result.NameID == NamesCode.List)
            {
                if (matchResult.NameID == NamesCode.List)
                {
                    var lparams = new List<MathInfo>(result.Parameters);
                    lparams.AddRange(matchResult.Parameters);
                    result = MathCommon.NewCodeList(lparams, typeComparer);
                }
                else
                {
                    result = result.Add(matchResult);
                }
            }
            else
            {
                var resultList = new List<MathInfo> { result };
                if (matchResult.NameID == NamesCode.List)
                {
                    resultList.AddRange(matchResult.Parameters);
                }
                else
                {
                    resultList.Add(matchResult);
                }
                result = MathCommon.NewCodeList(resultList, typeComparer);
            }
            return result;
        }

        private MathInfo ApplyFunctionCall(MathInfo functionExpr, MathBindingList parentBindings, MathContext context, DetailBuilder details)
        {
            var functionOwner = functionExpr.Parameter(1);
            var functionParameters = functionExpr.Parameter(2);
            // Base resolves to the first library container of the current clause owner other than
            // the owner itself, e.g. containers [Owner, LibA, LibB] give LibA; with no other
            // container Base stays the owner.
            if (functionOwner.NameID == NamesSym.Base)
            {
                var library = context.DataProvider.GetLibraryContainers(context.ClauseOwnerNameID).Select(c => c.Member.NameID).ToList();
                if (library.Count > 0)
                {
                    if (library.First() == context.ClauseOwnerNameID) { library.RemoveAt(0); }
                    if (library.Count > 0)
                    {
                        functionOwner = new MathInfo(library[0], NamesTypes.Library);
                    }
                }
                functionExpr = functionExpr.Replace(new[] { functionOwner, functionParameters });
            }

            int functionNameID = functionParameters.NameID;
            var function = context.DataProvider.Functions.Get(functionParameters, functionNameID, functionOwner.NameID, context.TypeComparer);
            if (function != null)
            {
                // Arguments are wrapped in a MatchParameters expression. Call-by-name functions
                // get them unbuilt, together with the caller's bindings; other functions get built
                // arguments and no bindings.
                var matchParamExpr = MathCommon.NewMatchParametersExpr(functionParameters.Parameters, context.TypeComparer);
                if (!function.IsCallByName)
                {
                    matchParamExpr = BuildParameters(matchParamExpr, parentBindings, context, details);
                }
                // A parameter that built to null makes the whole call null.
                if (matchParamExpr == null) { return null; }
                // The cache is used only when no trace is being recorded, so a traced run always
                // executes and records its nodes.
                if (details == null)
                {
                    var lookupFunctionResult = FunctionCache.FunctionResultLookup(function, matchParamExpr);
                    if (lookupFunctionResult != null)
                    {
                        return lookupFunctionResult.Expr;
                    }
                    MathInfo webResultExpr;
                    if (function.IsCallByName)
                    {
                        webResultExpr = ExecuteFunction(function, matchParamExpr, parentBindings, context, details);
                    }
                    else
                    {
                        webResultExpr = ExecuteFunction(function, matchParamExpr, null, context, details);
                        // Only results of functions that are not call-by-name are cached, and only
                        // after a run without error or cancellation; this path caches whatever the
                        // function's IsCached flag says.
                        if (!context.HasError)
                        {
                            if (context.Cancel == null || !context.Cancel.Canceled)
                            {
                                FunctionCache.AddFunctionResult(function, matchParamExpr, webResultExpr);
                            }
                        }

                    }
                    return webResultExpr;
                }
                else
                {
                    var boundVars = function.IsCallByName ? parentBindings : null;
                    return ExecuteFunction(function, matchParamExpr, boundVars, context, details);
                }
            }

            // With no matching function, the call part is returned without its owner wrapper.
            return functionParameters;
        }

        private MathInfo ApplyFunctionExecute(MathInfo functionCallExpr, MathBindingList parentBindings, MathContext context, DetailBuilder details)
        {
            try
            {
                int functionNameID = functionCallExpr.NameID;
                var function = context.DataProvider.Functions.Get(functionCallExpr, functionNameID, -1, context.TypeComparer);
                if (function != null)
                {
                    var matchParamExpr = MathCommon.NewMatchParametersExpr(functionCallExpr.Parameters, context.TypeComparer);
                    if (!function.IsCallByName)
                    {
                        matchParamExpr = BuildParameters(matchParamExpr, parentBindings, context, details);
                    }
                    // Here a null from BuildParameters becomes Code.Null, whereas
                    // ApplyFunctionCall returns null in the same case.
                    if (matchParamExpr == null) { return Predefined.CodeNull; }
                    // Building can replace the MatchParameters wrapper when a Null-typed argument
                    // short-circuits it; that Null value becomes the call's result, and any other
                    // shape is an error.
                    if (matchParamExpr.NameID != NamesCode.MatchParameters)
                    {
                        if (matchParamExpr.ExpressionType.NameID == NamesTypes.Null) { return matchParamExpr; }
                        context.AddError(new ErrorMessage("Invalid expression after building parameters."));
                        return Predefined.CodeNull;
                    }
                    if (details == null)
                    {
                        var lookupFunctionResult = FunctionCache.FunctionResultLookup(function, matchParamExpr);
                        if (lookupFunctionResult != null)
                        {
                            return lookupFunctionResult.Expr;
                        }
                        MathInfo webResultExpr;
                        if (function.IsCallByName)
                        {
                            webResultExpr = ExecuteFunction(function, matchParamExpr, parentBindings, context, details);
                        }
                        else
                        {
                            webResultExpr = ExecuteFunction(function, matchParamExpr, null, context, details);
                            // On this path, results are cached only for functions flagged
                            // IsCached.
                            if (function.IsCached && !context.HasError)
                            {
                                if (context.Cancel == null || !context.Cancel.Canceled)
                                {
                                    FunctionCache.AddFunctionResult(function, matchParamExpr, webResultExpr);
                                }
                            }
                        }
                        return webResultExpr;
                    }
                    else
                    {
                        return function.IsCallByName
                               ? ExecuteFunction(function, matchParamExpr, parentBindings, context, details)
                               : ExecuteFunction(function, matchParamExpr, null, context, details);
                    }
                }
                return functionCallExpr;
            }
            catch (SymException ex)
            {
                // Engine exceptions are wrapped again with the call expression attached.
                throw new FunctionException(string.Format("Function error - {0}", ex.Message), ex, functionCallExpr);
            }
        }

        private MathInfo ProcessClause(SymClause clause, MathInfo matchExpr, MathContext context, DetailBuilder details)
        {
            MathInfo clauseResult = null;
            var clauseInfo = clause.ExeClauseInfo;
            IDetailDisplay clauseDetail = null;
            if (details != null)
            {
                clauseDetail = details.AddChild(new ExecutionDetailClause(clauseInfo, clause.ID), true);
            }
            // The clause owner is swapped in for the build, so Base calls resolve against it, and
            // restored in finally even when the build throws.
            int startingOwner = context.ClauseOwnerNameID;
            try
            {
                context.ClauseOwnerNameID = clause.OwnerNameID;
                // A two-parameter LambdaAbstraction takes the match parameters one at a time; any
                // other clause matches matchExpr into a fresh binding list and builds the clause
                // body with it.
                if (clauseInfo.NameID == NamesInternal.LambdaAbstraction && clauseInfo.ParameterCount == 2)
                {
                    clauseResult = ProcessLambdaAbstraction(clauseInfo, matchExpr, context, details);
                }
                else
                {
                    var matchBindings = new MathBindingList(matchExpr, context.DataProvider, context.TypeComparer, details != null);
                    clauseResult = Build(clauseInfo, matchBindings, context, details);
                }
            }
            finally
            {
                context.ClauseOwnerNameID = startingOwner;
                if (context.Status == MathTaskStatus.Error && clauseResult == null)
                {
                    clauseResult = context.Result;
                }
                if (details != null)
                {
                    clauseDetail.SetResult(clauseResult);
                    details.SetCurrent(clauseDetail.Parent);
                }
            }
            return clauseResult;
        }

        /// <summary>
        /// LambdaAbstraction(clauseInfo, anExpr)
        ///   binds the match parameters to the "holes" (variables) provided in the abstraction
        ///   binding happens from innermost lambda to the outermost, similar to how function calls are performed on left to right (left to right, insideout)
        /// Examples:
        ///      Match(Lambda(@$(1,<x>), @$(2,<y>), @<x>, <x+y>), @$(1,2))
        ///        @<x>: x is bound to 1						=> Lambda(@$(2,<y>), 1/{<x>}, <1+y>)
        ///        @<y>: y is bound to 2						=> 1/{<x>}+2/{<y>} = 3
        ///      Match(Lambda(@$(1,<x>), @$(2,<y>), @<x>, <x+y>), @$(2,3))
        ///        @<x>: x is bound to 2						=> Lambda(@$(3,<y>}, 2/{<x>}, <2+y>)
        ///        @<y>: y is bound to 3						=> 2/{<x>}+3/{<y>} = 5
        /// </summary>
        private MathInfo ProcessLambdaAbstraction(MathInfo clauseInfo, MathInfo matchExpr, MathContext context, DetailBuilder details)
        {
            var resultExpr = clauseInfo;
            // Each argument is appended and the lambda is built. If the result stops being a
            // two-parameter LambdaAbstraction while arguments remain, the clause returns null.
            // With no arguments, the clause is returned unbuilt.
            for (int i = 1; i <= matchExpr.ParameterCount; i++)
            {
                if (resultExpr != null && resultExpr.NameID == NamesInternal.LambdaAbstraction && resultExpr.ParameterCount == 2)
                {
                    resultExpr = resultExpr.Add(matchExpr.Parameter(i));
                    resultExpr = Build(resultExpr, null, context, details);
                }
                else
                {
                    resultExpr = null;
                    break;
                }
            }
            return resultExpr;
        }

        private static bool IsExecutableFunction(MathInfo expr, MathBindingList parentBindings)
        {
            var functionExpr = expr;
            // For FunctionCall(owner, call) the call part decides, but the unbound-variable check
            // still looks at the whole expression.
            if (functionExpr.NameID == NamesCode.FunctionCall && functionExpr.ParameterCount == 2)
            {
                functionExpr = functionExpr.Parameter(2);
            }
            if (functionExpr.IsFunction && functionExpr.IsRedex && !functionExpr.IsData)
            {
                // Any unbound variable from the bindings inside the expression blocks execution.
                if (parentBindings == null || !parentBindings.ContainsUnboundVariables(expr))
                {
                    return true;
                }
            }
            return false;
        }

        private static bool IsExecutableOn(MathInfo exprInfo, ITypeComparer typeComparer)
        {
            if (exprInfo == null) { return false; }
            // Accepts Num(fn, arg) with fn a non-data function, and nested forms such as
            // Num(Num(fn, a), b), checked recursively through the first parameter.
            if (exprInfo.NameID == NamesMath.Num && exprInfo.ParameterCount == 2)
            {
                var fnInfo = exprInfo.Parameter(1);
                if (fnInfo.IsFunction && !fnInfo.IsData) { return true; }
                if (fnInfo.NameID == NamesMath.Num && fnInfo.ParameterCount == 2)
                {
                    return IsExecutableOn(fnInfo, typeComparer);
                }
            }
            return false;
        }

        private MathInfo BuildTermReplacedExprFromBindings(MathInfo patternInfo, MathBindingList bindings, MathContext context, DetailBuilder details)
        {
            // With no binding, a variable that has parameters still gets them built; a plain
            // variable is returned as is.
            var binding = bindings.Lookup(patternInfo);
            if (binding == null)
            {
                if (patternInfo.ParameterCount > 0)
                {
                    return BuildParameters(patternInfo, bindings, context, details);
                }
                return patternInfo;
            }
            MathInfo result = null;
            // A binding without a value yields null.
            if (binding.Value != null)
            {
                if (VariableFunctions.IsSimpleVariable(patternInfo))
                {   // return a variable with a pattern type (i.e. match x returns x a)
                    result = binding.Value;
                }
                else
                {
                    // A variable applied to arguments takes the bound value with the built
                    // arguments appended, and is executed if that forms a redex or a Num
                    // application.
                    result = BuildTermReplacedVariableWithParameters(patternInfo, binding.Value, bindings, context, details);
                    if (result != null)
                    {
                        if (IsExecutableFunction(result, bindings))
                        {
                            result = Build(result, bindings, context, details);
                        }
                        else if (IsExecutableOn(result, context.TypeComparer))
                        {
                            result = Build(result, bindings, context, details);
                        }
                    }
                }
            }
            return result;
        }

        private MathInfo BuildTermReplacedVariableWithParameters(MathInfo patternInfo, MathInfo expr, MathBindingList bindings, MathContext context, DetailBuilder details)
        {
            var paramList = new List<MathInfo>();
            for (var i = 0; i < patternInfo.ParameterCount; i++)
            {
                var pattern = patternInfo.Parameter(i + 1);
                var builtParameter = Build(pattern, bindings, context, details);
                // An argument that builds to null, or to an untyped Code.Null, makes the whole
                // substitution null.
                if (builtParameter == null) { return null; }
                if (builtParameter.NameID == NamesCode.Null && builtParameter.ParameterCount == 0) { return null; }
                if (builtParameter.NameID == NamesCode.ParameterList)
                {
                    if (!IsMatchObject(patternInfo.NameID))
                    {
                        paramList.AddRange(builtParameter.Parameters);
                    }
                    else
                    {
                        paramList.Add(builtParameter);
                    }
                }
                else
                {
                    // An argument with the same name as a monoid value is spliced: value Plus(a)
                    // with argument Plus(b, c) appends b and c.
                    if (expr.IsMonoid && expr.NameID == builtParameter.NameID)
                    {
                        paramList.AddRange(builtParameter.Parameters);
                    }
                    else
                    {
                        paramList.Add(builtParameter);
                    }
                }
            }
            // With no arguments built, the bound value is returned unchanged.
            if (paramList.Count > 0)
            {
                var replParams = new List<MathInfo>(expr.Parameters);
                var replType = expr.ExpressionType;
                foreach (var param in paramList)
                {
                    replParams.Add(param);
                    // Each appended argument peels one level off a To(A, B) function type; To(A,
                    // To(B, C)) with two arguments ends as C.
                    if (replType.NameID == NamesTypes.To && replType.ParameterCount == 2)
                    {
                        replType = replType.Parameter(2);
                    }
                }
                expr = expr.ReplaceParameterAndType(replParams, replType, null);
            }
            return expr;
        }

    }
}
