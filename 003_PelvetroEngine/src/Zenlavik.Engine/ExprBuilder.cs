/*
 * Evaluates expression trees. Build walks an expression, swaps bound variables for their values
 * and builds parameters bottom-up. Any call it finds goes through ApplyFunctionCall or
 * ApplyFunctionExecute, which look up a MathFunction, build its arguments into a MatchParameters
 * expression and hand that to ExecuteFunction. ExecuteFunction runs a built-in or tries the
 * function's clauses through ProcessClause, which builds each clause against bindings made from
 * the arguments, so Build and ExecuteFunction recurse into each other. One MathContext is shared
 * through the whole recursion: its cancel flag and error stop work, its StackDepth limits nesting,
 * and its ClauseOwnerNameID is set per clause. Function results are memoized in FunctionCache only
 * while no DetailBuilder is tracing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Zenlavik.Engine
{
    /// <summary>
    /// Each instance owns its own FunctionCache, so memoized results are reused only by builds that
    /// go through the same ExprBuilder.
    /// </summary>
    public class ExprBuilder
    {
        /// <summary>
        /// ExecuteFunction will not go deeper once context.StackDepth reaches this value. The call
        /// that raises the depth to 800 returns Predefined.CodeStackOverflow instead of running the
        /// function, and it records an error on the context.
        /// </summary>
        public const int MaxAllowedStackDepth = 800;

        /// <summary>
        /// Keyed by MathFunction and built MatchParameters expression. It is written only when no
        /// DetailBuilder is active, the function is not call-by-name, and the run ended with no
        /// error and no cancel; ApplyFunctionExecute additionally requires IsCached.
        /// </summary>
        public Memoizer FunctionCache { get; } = new Memoizer();
        public static int MaxExecutedStackDepth;
        /// <summary>
        /// Holds the Match, MatchIn, MatchInIndexed, MatchParameters and Range ids, filled once by
        /// the constructor.
        /// </summary>
        public HashSet<int> CodeObjects { get; }

        /// <summary>
        /// Holds only Match, MatchIn and MatchInIndexed; the static IsMatchObject used by the build
        /// code also accepts MatchParameters.
        /// </summary>
        public HashSet<int> MatchObjects { get; }

        /// <summary>
        /// Both sets are fresh HashSet instances per builder, so changing one instance's set does
        /// not affect another.
        /// </summary>
        public ExprBuilder()
        {
            CodeObjects = BuildCodeObjectList();
            MatchObjects = BuildMatchObjectList();
        }

        public HashSet<int> BuildMatchObjectList()
        {
            return new HashSet<int>(){
                NamesCode.Match,
                NamesCode.MatchIn,
                NamesCode.MatchInIndexed
            };
        }

        public HashSet<int> BuildCodeObjectList()
        {
            return new HashSet<int>(){
                NamesCode.Match,
                NamesCode.MatchIn,
                NamesCode.MatchInIndexed,
                NamesCode.MatchParameters,
                NamesCode.Range
            };
        }

        /// <summary>
        /// Decides how a ParameterList produced by building a parameter is placed. For these heads
        /// it stays one nested parameter; for any other head its items are spliced into the
        /// parent's parameter list.
        /// </summary>
        public static bool IsMatchObject(int nameId)
        {
            return (nameId == NamesCode.Match ||
                    nameId == NamesCode.MatchIn ||
                    nameId == NamesCode.MatchInIndexed ||
                    nameId == NamesCode.MatchParameters);
        }

        #region -- Build clause and functions with bindings --
        /// <summary>
        /// Builds a whole clause with caller-supplied bindings. The clause is moved into the data
        /// namespace, then the names that are binding keys are moved back out. The result is
        /// wrapped in a BuildClause expression, built through context.Builder, and converted back
        /// from the data namespace. If building gives null or a Null object, the untouched input
        /// clause is returned instead. If building gives an Exception object, a FunctionException
        /// is thrown.
        /// </summary>
        public static MathInfo BuildClause(MathInfo clauseInfo, MathContext context, MathBindingList bindings)
        {
            CompareExecutableAndSettingsAndRegions compare =
                new CompareExecutableAndSettingsAndRegions(context.TypeComparer);
            // The same comparer converts into and out of the data namespace, so the round trip
            // uses one set of rules.
            MathInfo dataClauseInfo = clauseInfo.ToDataNamespace(compare);
            dataClauseInfo = MoveBindingsFromDataNamespace(dataClauseInfo, bindings);

            // The wrapper's head is the registered BuildClause id, and its single parameter is the
            // converted clause.
            MathInfo expr = new MathInfo(NamesBuild.BuildClause,
                null, null, Predefined.TypeObject, context.TypeComparer);
            expr = expr.Add(dataClauseInfo);
            MathInfo newExpr;
            try
            {
                // Goes through context.Builder rather than this static method's class, so which
                // builder's FunctionCache is used depends on the context.
                newExpr = context.Builder.Build(expr, bindings, context, null);
            }
            catch (SymStackOverflowException ex)
            {
                throw new FunctionException("Build of clause caused a stack overflow", ex, expr);
            }
            // A null or Null result means nothing was built, so the caller gets back the original
            // clause, not its data-namespace copy.
            if (newExpr != null && newExpr.NameID != NamesCode.Null)
            {
                newExpr = newExpr.FromDataNamespace(compare);
            }
            else
            {
                newExpr = clauseInfo;
            }

            if (newExpr.NameID == NamesCode.Exception)
            {
                throw new FunctionException("Build of clause generated the Exception object", null, expr);
            }

            return newExpr;
        }

        /// <summary>
        /// Gathers the NameID of every binding key into a CompareListOfItems and converts only
        /// those items out of the data namespace. With null bindings the expression is returned as
        /// it is.
        /// </summary>
        private static MathInfo MoveBindingsFromDataNamespace(MathInfo dataExpr, MathBindingList bindings)
        {
            if (bindings != null)
            {
                CompareListOfItems objectList = new CompareListOfItems();
                foreach (MathInfo bindingObject in bindings.Keys)
                {
                    objectList.AddItem(bindingObject.NameID);
                }
                return dataExpr.FromDataNamespace(objectList);
            }
            else
            {
                return dataExpr;
            }
        }

        /// <summary>
        /// Same as BuildClause with the given bindings; if the result is null, the input expression
        /// is returned.
        /// </summary>
        public MathInfo BuildExecutableUnitTest(MathInfo execExprInfo, MathContext context, MathBindingList bindings)
        {
            MathInfo exprInfo = BuildClause(execExprInfo, context, bindings);
            return exprInfo == null ? execExprInfo : exprInfo;
        }

        /// <summary>
        /// Builds with no bindings, so no names are moved back out of the data namespace; if the
        /// result is null, the input expression is returned.
        /// </summary>
        public MathInfo BuildExecutableExpr(MathInfo execExprInfo, MathContext context)
        {
            MathInfo exprInfo = BuildClause(execExprInfo, context, null);
            return exprInfo == null ? execExprInfo : exprInfo;
        }
        #endregion


        /// <summary>
        /// Runs one function on an already built MatchParameters expression and returns its result,
        /// or null when nothing matched. StackDepth is raised for the duration of the call and
        /// lowered again on the normal path. Whenever context.OverflowStack is set, each frame adds
        /// its function id and match expression to the stack error as it returns, so the recorded
        /// trace grows while the recursion unwinds.
        /// </summary>
        public MathInfo ExecuteFunction(MathFunction function,
            MathInfo matchExpr, MathBindingList parentBindings,
            MathContext context, DetailBuilder details)
        {
            MathInfo result = null;
            IDetailDisplay functionDisplay = null;

            // A cancelled run or an already recorded error skips all work and returns null,
            // without touching StackDepth.
            if (!context.Cancel.Canceled)
            {
                if (context.Error == null)
                {
                    ++context.StackDepth;
                    if (context.StackDepth > context.MaxExecutedStackDepth)
                    {
                        context.MaxExecutedStackDepth = context.StackDepth;
                    }
                    // The overflow path records the error but still falls through to the decrement
                    // below, so depth stays balanced.
                    if (context.StackDepth >= MaxAllowedStackDepth)
                    {
                        context.SetStackOverflow();
                        context.AddError(new ErrorMessage("Stack overflow"));
                        result = Predefined.CodeStackOverflow;
                    }
                    else
                    {
                        try
                        {
                            DetailBuilder useDetails = details;
                            if (details != null)
                            {
                                // When the current detail node is a clause, the function's result
                                // is written onto that clause node instead of onto a new child.
                                if (details.Current is ExecutionDetailClause)
                                {
                                    functionDisplay = details.Current;
                                }
                                else
                                {
                                    functionDisplay = details.AddChild(
                                        new ExecutionDetailFunction(function, matchExpr, parentBindings, context), true);

                                    // ExecuteNextFunction is a one-shot flag that is consumed
                                    // here. Without it, useDetails becomes null, so the clauses of
                                    // this function run untraced, and a placeholder marks that
                                    // clauses exist.
                                    if (details.ExecuteNextFunction)
                                    {
                                        details.ExecuteNextFunction = false;
                                    }
                                    else
                                    {
                                        useDetails = null; // no clause details
                                        if (function.Clauses.FirstOrDefault() != null && functionDisplay != null)
                                        {
                                            functionDisplay.Add(new ExecutionDetailPlaceholder());
                                        }
                                    }
                                }
                            }

                            if (function.BuiltInFunction != null)
                            {
                                // Built-ins receive the original details even when clause tracing
                                // was switched off for this call.
                                result = function.BuiltInFunction.Execute(matchExpr, parentBindings, context, details);
                            }
                            else
                            {
                                // Clauses are tried in declaration order, and the loop stops as
                                // soon as a cancel or an error appears.
                                foreach (SymClause clause in function.Clauses)
                                {
                                    if (context.Cancel.Canceled)
                                    {
                                        break;
                                    }

                                    if (context.Error != null)
                                    {
                                        break;
                                    }

                                    MathInfo clauseMatchResult = ProcessClause(
                                        clause, matchExpr, context, useDetails);
                                    // A null or Null clause result means the clause did not apply,
                                    // and the next clause is tried.
                                    if (clauseMatchResult != null && clauseMatchResult.NameID != NamesCode.Null)
                                    {
                                        // FirstMatch returns the first applying clause. BuildAll
                                        // collects every result: for clauses giving a, Break,
                                        // List(b,c), Return, d, the result is List(a,b,c) and d is
                                        // never tried. Any other processing type collects nothing.
                                        if (function.ProcessingType == MathFunctionProcessingType.FirstMatch)
                                        {
                                            result = clauseMatchResult;
                                            break;
                                        }
                                        else if (function.ProcessingType == MathFunctionProcessingType.BuildAll)
                                        {
                                            if (clauseMatchResult.NameID == NamesCode.Return)
                                            {
                                                break;
                                            }
                                            else if (clauseMatchResult.NameID != NamesCode.Break)
                                            {
                                                result = BuildListResult(result, clauseMatchResult, context.TypeComparer);
                                            }
                                            //else ignore break
                                        }
                                    }
                                }
                                // Under FirstMatch a clause may itself return Break or Return;
                                // such a marker becomes null, so callers never see it.
                                if (result != null)
                                {
                                    if (result.NameID == NamesCode.Break ||
                                        result.NameID == NamesCode.Return)
                                    {
                                        result = null;
                                    }
                                }
                            }
                        }
                        finally
                        {
                            // When the task went into error and nothing was produced, the
                            // context's stored result (possibly an exception result) is returned
                            // instead.
                            if (context.Status == MathTaskStatus.Error && result == null)
                            {
                                result = context.Result;
                            }

                            // Moving the DetailBuilder cursor back to the parent lets later
                            // sibling calls attach at the right level of the trace.
                            if (functionDisplay != null)
                            {
                                functionDisplay.SetResult(result);
                                if (functionDisplay.Parent != null)
                                {
                                    details?.SetCurrent(functionDisplay.Parent);
                                }
                            }
                        }
                    }
                    // Pairs with the increment above for both the overflow path and the normal
                    // path.
                    --context.StackDepth;
                }
            }
            if (context.OverflowStack != null)
            {
                context.AddStackError(function.NameID, matchExpr);
            }
            return result;
        }

        #region -- Build Functions -----------------------------------
        /// <summary>
        /// Returns the built expression, null when building failed, or the input unchanged when the
        /// run is cancelled or there is nothing to do. Variables are replaced from bindings, and
        /// ready calls are executed. Any other expression has its parameters built recursively. If
        /// that produces a Num application headed by a function, the application is executed too.
        /// </summary>
        public MathInfo Build(MathInfo exprInfo, MathBindingList parentBindings,
            MathContext context, DetailBuilder details)
        {
            MathInfo resultExpr = exprInfo;

            if (!context.Cancel.Canceled)
            {
                // A variable is only replaced when bindings exist; with no bindings it falls
                // through and is treated as an ordinary expression.
                if (exprInfo.IsVariable && parentBindings != null)
                {
                    resultExpr = BuildTermReplacedExprFromBindings(exprInfo, parentBindings, context, details);
                }
                else if (IsExecutableFunction(exprInfo, parentBindings))
                {
                    // FunctionCall(owner, call) goes through owner-aware lookup; any other
                    // executable head is looked up by its own name.
                    resultExpr = (exprInfo.NameID == NamesCode.FunctionCall)
                        ? ApplyFunctionCall(exprInfo, parentBindings, context, details)
                        : ApplyFunctionExecute(exprInfo, parentBindings, context, details);
                }
                else
                {
                    MathBindingList useBindings = parentBindings;

                    if (exprInfo.IsFunction)
                    {
                        // Variables bound by this expression get a new binding list, derived from
                        // the parent's when there is one, and are added to it as unbound. This
                        // keeps them from being replaced while the body is built, and the parent's
                        // list is not modified.
                        List<MathInfo> vars = VariableFunctions.GetBoundVariables(exprInfo, context.TypeComparer).ToList();
                        if (vars.Count > 0)
                        {
                            useBindings = (parentBindings == null)
                                ? new MathBindingList(context.DataProvider, 
                                    context.TypeComparer, details != null)
                                : new MathBindingList(parentBindings, false);
                            useBindings.AddUnboundVariables(vars);
                        }
                    }

                    // Parameters are built with the scoped bindings, but the Num application below
                    // executes with parentBindings.
                    resultExpr = BuildParameters(exprInfo, useBindings, context, details);
                    if (IsExecutableOn(resultExpr, context.TypeComparer))
                    {
                        MathInfo funcExpr = BuildFnExprFromOn(resultExpr, context, details);
                        if (funcExpr != null)
                        {
                            resultExpr = (funcExpr.NameID == NamesCode.FunctionCall)
                                ? ApplyFunctionCall(funcExpr, parentBindings, context, details)
                                : ApplyFunctionExecute(funcExpr, parentBindings, context, details);
                        }
                    }
                }
            }
            return resultExpr;
        }

        /// <summary>
        /// Does a single top-level step: replace a bound variable, run a ready call, or apply a Num
        /// application. Unlike Build it does not check for cancel and never builds nested
        /// parameters.
        /// </summary>
        public MathInfo BuildStep(MathInfo exprInfo, MathBindingList parentBindings,
            MathContext context, DetailBuilder details)
        {
            MathInfo resultExpr = exprInfo;
            if (exprInfo.IsVariable && parentBindings != null)
            {
                resultExpr = BuildTermReplacedExprFromBindings(exprInfo, parentBindings, context, details);
            }
            else if (IsExecutableFunction(exprInfo, parentBindings))
            {
                resultExpr = (exprInfo.NameID == NamesCode.FunctionCall)
                    ? ApplyFunctionCall(exprInfo, parentBindings, context, details)
                    : ApplyFunctionExecute(exprInfo, parentBindings, context, details);
            }
            else if (IsExecutableOn(resultExpr, context.TypeComparer))
            {
                MathInfo funcExpr = BuildFnExprFromOn(resultExpr, context, details);
                if (funcExpr != null)
                {
                    return (funcExpr.NameID == NamesCode.FunctionCall)
                        ? ApplyFunctionCall(funcExpr, parentBindings, context, details)
                        : ApplyFunctionExecute(funcExpr, parentBindings, context, details);
                }
            }
            return resultExpr;
        }

        /// <summary>
        /// Turns Num(f, x) into f with x appended as a further parameter, building both parts first
        /// with no bindings. A part that builds to null is kept as it was. For Num(Num(f, a), b),
        /// the inner Num is built first, which can itself apply f to a, and b is then appended to
        /// that result.
        /// </summary>
        private MathInfo BuildFnExprFromOn(MathInfo exprInfo, MathContext context, DetailBuilder details)
        {
            MathInfo currentExpr = exprInfo.Parameter(1);  // Num
            MathInfo param1 = Build(currentExpr, null, context, details) ?? currentExpr;

            if (param1 != null)
            {
                currentExpr = exprInfo.Parameter(2); // On
                MathInfo param2 = Build(currentExpr, null, context, details) ?? currentExpr;
                // Add appends param2 to param1's parameters, producing the call that Build then
                // executes.
                return param1.Add(param2);
            }
            return null;
        }

        /// <summary>
        /// Builds every parameter and returns either the input instance, when nothing changed, or a
        /// rebuilt expression. Outside a List, a parameter that builds to null makes the whole
        /// result null. Changed ParameterList results are spliced in, unless the head is a match
        /// object; other results are spliced when CanFlatten allows. For example, List(a, f(x))
        /// where f(x) builds to ParameterList(b, c) becomes List(a, b, c).
        /// </summary>
        private MathInfo BuildParameters(MathInfo exprInfo, MathBindingList parentBindings,
            MathContext context, DetailBuilder details)
        {
            bool rebuild = false;
            List<MathInfo> paramList = new List<MathInfo>();
            foreach (MathInfo param in exprInfo)
            {
                // Each parameter is built with the same bindings and details, so detail nodes for
                // sibling parameters appear in order.
                MathInfo result = Build(param, parentBindings, context, details);
                if (result == null)
                {
                    // some functions in Lists (e.g. Standard.toUpper when math is entered)
                    // are not ready for combo and predicate types to be built
                    // so in those cases just ignore failures and leave such elements as-is

                    rebuild = true;
                    // Only a List tolerates a failed element; for any other head the failure
                    // propagates as null.
                    if (exprInfo.NameID != NamesCode.List)
                    {
                        return null;
                    }
                }
                else
                {
                    // A Null-typed object from the Code namespace replaces the whole expression
                    // being built, which lets it pass upward through every enclosing head except
                    // CatchNull, List and ParameterList.
                    if (IsCodeNullTypedObject(exprInfo, result))
                    {
                        return result;
                    }

                    // The same ID means building left the parameter untouched, so it is kept as it
                    // is, with one exception: a bare Null inside a List is dropped.
                    if (result.ID == param.ID)
                    {
                        if (exprInfo.NameID == NamesCode.List && result.NameID == NamesCode.Null && result.ParameterCount == 0)
                        {
                            rebuild = true; // Null parameters within Lists are removed
                        }
                        else
                        {
                            paramList.Add(result);
                        }
                    }
                    else
                    {
                        rebuild = true;
                        if (result.NameID == NamesCode.ParameterList)
                        {
                            if (!IsMatchObject(exprInfo.NameID))
                            {
                                paramList.AddRange(result.Parameters);
                            }
                            else
                            {
                                paramList.Add(result);
                            }
                        }
                        else if (result.CanFlatten(exprInfo.NameID))
                        {
                            paramList.AddRange(result.Parameters);
                        }
                        else if (exprInfo.NameID == NamesCode.List && result.NameID == NamesCode.Null)
                        {
                            // leave out resulting inner list that's empty
                        }
                        else
                        {
                            paramList.Add(result);
                        }
                    }
                }
            }

            MathInfo resultExpr = exprInfo;
            // When nothing changed, the original instance is returned, which lets callers detect
            // "unchanged" by comparing IDs.
            if (rebuild)
            {
                // A single unchanged ParameterList left as the only parameter is unwrapped into
                // its items, except under a match object.
                if (paramList.Count == 1)
                {
                    MathInfo item = paramList[0];
                    if (item.NameID == NamesCode.ParameterList && !IsMatchObject(exprInfo.NameID))
                    {
                        paramList.Clear();
                        paramList.AddRange(item.Parameters);
                    }
                }
                resultExpr = BuildResultExpr(exprInfo, paramList);
            }
            return resultExpr;
        }

        /// <summary>
        /// True only for a result that is Null-typed, lies in the Code namespace, and is not itself
        /// a List or ParameterList, and only when the enclosing head is not CatchNull, List or
        /// ParameterList.
        /// </summary>
        private bool IsCodeNullTypedObject(MathInfo exprInfo, MathInfo paramInfo)
        {
            if (exprInfo.NameID == NamesCode.CatchNull)
            {
                return false;
            }

            if (exprInfo.NameID == NamesCode.List || exprInfo.NameID == NamesCode.ParameterList)
            {
                return false;
            }

            if (paramInfo.ExpressionType.IsSameAs(Predefined.TypeNull) &&
                paramInfo.Namespace == "Code" &&
                paramInfo.NameID != NamesCode.List &&
                paramInfo.NameID != NamesCode.ParameterList)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// A monoid left with one parameter collapses to that parameter: Op(a, b) that rebuilds to
        /// one item gives the item itself. An expression that had exactly one parameter from the
        /// start keeps its head. An empty List becomes null, so callers drop it.
        /// </summary>
        private MathInfo BuildResultExpr(MathInfo exprInfo, List<MathInfo> paramList)
        {
            MathInfo resultExpr;
            if (exprInfo.IsMonoid && paramList.Count == 1 && exprInfo.ParameterCount != 1)
            {
                // if isMonoid, collapse to the parameter when there is one parameter
                resultExpr = paramList[0];
            }
            else if (exprInfo.NameID == NamesCode.List && paramList.Count == 0)
            {
                resultExpr = null; // result.Count == 0
            }
            else
            {
                // Replace swaps in the new parameters, and Flatten then merges any nesting the
                // replacement allows.
                resultExpr = exprInfo.Replace(paramList);
                resultExpr = resultExpr.Flatten();
            }
            return resultExpr;
        }


        /// <summary>
        /// Appends one clause result to the running BuildAll result, flattening Lists one level.
        /// null + x gives x, List(a,b) + List(c) gives List(a,b,c), List(a) + c gives List(a,c), a
        /// + List(b,c) gives List(a,b,c), and a + b gives List(a,b).
        /// </summary>
        private MathInfo BuildListResult(MathInfo result, MathInfo matchResult, ITypeComparer typeComparer)
        {
            if (result == null)
            {
                result = matchResult;
            }
            else if (result.NameID == NamesCode.List)
            {
                if (matchResult.NameID == NamesCode.List)
                {
                    List<MathInfo> catResultList = new List<MathInfo>(result.Parameters);
                    catResultList.AddRange(matchResult.Parameters);
                    result = MathCommon.NewCodeList(catResultList, typeComparer);
                }
                else
                {
                    result = result.Add(matchResult);
                }
            }
            else
            {
                List<MathInfo> cList = new List<MathInfo>() { result };
                if (matchResult.NameID == NamesCode.List)
                {
                    cList.AddRange(matchResult.Parameters);
                }
                else
                {
                    cList.Add(matchResult);
                }
                result = MathCommon.NewCodeList(cList, typeComparer);
            }
            return result;
        }

        /// <summary>
        /// Runs FunctionCall(owner, call) by looking up call's function under the owner. If no
        /// function is found, the bare call is returned without its owner. If the arguments fail to
        /// build, the result is null.
        /// </summary>
        private MathInfo ApplyFunctionCall(MathInfo functionExpr, MathBindingList parentBindings,
            MathContext context, DetailBuilder details)
        {
            MathInfo owner = functionExpr.Parameter(1);
            MathInfo call = functionExpr.Parameter(2);

            // A Base owner is resolved from the library containers of the current clause's owner.
            // If the first container is that owner itself, it is skipped, and the next one becomes
            // the owner. If no other container exists, the Base owner stays in place.
            if (owner.NameID == NamesSym.Base)
            {
                int defaultOwnerID = NamesTypes.Library;
                List<int> order = context.DataProvider.GetLibraryContainers(context.ClauseOwnerNameID).
                    Select(c => c.Member.NameID).ToList();
                if (order.Count > 0)
                {
                    if (order.First() == context.ClauseOwnerNameID)
                    {
                        order.RemoveAt(0);
                    }
                    if (order.Count > 0)
                    {
                        defaultOwnerID = order[0];
                        owner = new MathInfo(defaultOwnerID, NamesTypes.Library);
                    }
                }
                functionExpr = functionExpr.Replace(new List<MathInfo>() { owner, call });
            }

            int nameID = call.NameID;
            MathFunction matchFunction = context.DataProvider.Functions.Get(call, nameID, owner.NameID, context.TypeComparer);
            if (matchFunction != null)
            {
                // Arguments are wrapped as MatchParameters. A call-by-name function receives them
                // unbuilt, so its clauses see the original expressions.
                MathInfo matchExpr = MathCommon.NewMatchParametersExpr(call.Parameters, context.TypeComparer);
                if (!matchFunction.IsCallByName)
                {
                    matchExpr = BuildParameters(matchExpr, parentBindings, context, details);
                }
                if (matchExpr == null)
                {
                    return null;
                }

                FunctionResult functionResult;
                // The cache is used only without details, so a traced run always executes and
                // records its steps.
                if (details == null)
                {
                    // Note: ResultExpr with Functions within are not cached since that can prevent GC from releasing memory
                    functionResult = FunctionCache.FunctionResultLookup(matchFunction, matchExpr);
                    if (functionResult != null)
                    {
                        return functionResult.Expr;
                    }

                    MathInfo resultInfo;
                    // Call-by-name functions run with the caller's bindings and are never cached,
                    // because their result depends on those bindings. Other functions run with no
                    // bindings, and their result is cached when there is no error or cancel,
                    // without checking IsCached.
                    if (matchFunction.IsCallByName)
                    {
                        resultInfo = ExecuteFunction(matchFunction, matchExpr, parentBindings, context, details);
                    }
                    else
                    {
                        resultInfo = ExecuteFunction(matchFunction, matchExpr, null, context, details);
                        if (context.Error == null)
                        {
                            if (context.Cancel == null || !context.Cancel.Canceled)
                            {
                                FunctionCache.AddFunctionResult(matchFunction, matchExpr, resultInfo);
                            }
                        }
                    }
                    return resultInfo;
                }
                else
                {
                    // When tracing, the cache is skipped, but the same binding rule applies.
                    MathBindingList bindings = (matchFunction.IsCallByName) ? parentBindings : null;
                    return ExecuteFunction(matchFunction, matchExpr, bindings, context, details);
                }
            }
            else
            {
                return call;
            }
        }

        /// <summary>
        /// Runs an expression whose own head names a function. The lookup passes -1 as the owner
        /// id. If no function is found, the expression is returned unchanged. A SymException is
        /// rethrown as a FunctionException carrying the expression.
        /// </summary>
        private MathInfo ApplyFunctionExecute(MathInfo functionCallExpr,
            MathBindingList parentBindings, MathContext context, DetailBuilder details)
        {
            try
            {
                int nameID = functionCallExpr.NameID;
                MathFunction functionContext = context.DataProvider.Functions.Get(functionCallExpr, nameID, -1, context.TypeComparer);
                if (functionContext != null)
                {
                    MathInfo matchExpr = MathCommon.NewMatchParametersExpr(functionCallExpr.Parameters, context.TypeComparer);
                    if (!functionContext.IsCallByName)
                    {
                        matchExpr = BuildParameters(matchExpr, parentBindings, context, details);
                    }
                    // Unlike ApplyFunctionCall, failed argument building yields
                    // Predefined.CodeNull rather than null.
                    if (matchExpr == null)
                    {
                        return Predefined.CodeNull;
                    }

                    // The head changes when BuildParameters returns a Code Null object in place of
                    // the MatchParameters wrapper; that Null-typed object is passed on as the
                    // result. Any other change records an error.
                    if (matchExpr.NameID != NamesCode.MatchParameters)
                    {
                        if (matchExpr.ExpressionType.NameID == NamesTypes.Null)
                        {
                            return matchExpr;
                        }

                        context.AddError(new ErrorMessage("Invalid expression after building parameters."));
                        return Predefined.CodeNull;
                    }

                    if (details == null)
                    {
                        // Note: ResultExpr with Functions within are not cached since that can prevent GC from releasing memory
                        FunctionResult functionResult = FunctionCache.FunctionResultLookup(functionContext, matchExpr);
                        if (functionResult != null)
                        {
                            return functionResult.Expr;
                        }

                        MathInfo resultInfo;
                        if (functionContext.IsCallByName)
                        {
                            resultInfo = ExecuteFunction(functionContext, matchExpr, parentBindings, context, details);
                        }
                        else
                        {
                            resultInfo = ExecuteFunction(functionContext, matchExpr, null, context, details);
                            // Only functions marked IsCached are stored, and only after an
                            // error-free, uncancelled run.
                            if (functionContext.IsCached && context.Error == null)
                            {
                                if (context.Cancel == null || !context.Cancel.Canceled)
                                {
                                    FunctionCache.AddFunctionResult(functionContext, matchExpr, resultInfo);
                                }
                            }
                        }
                        return resultInfo;
                    }
                    else
                    {
                        return (functionContext.IsCallByName)
                            ? ExecuteFunction(functionContext, matchExpr, parentBindings, context, details)
                            : ExecuteFunction(functionContext, matchExpr, null, context, details);
                    }
                }
                return functionCallExpr;
            }
            catch (SymException ex)
            {
                throw new FunctionException(string.Format("Function error - {0}", ex.Message), ex, functionCallExpr);
            }
        }
        #endregion


        #region -- Build get bindings and process clause --
        /// <summary>
        /// Builds one clause against the match arguments and returns the result, null when it did
        /// not apply, or the context's result after an error. ClauseOwnerNameID is switched to the
        /// clause's owner for the duration, which is what Base resolution in ApplyFunctionCall
        /// reads. It is restored in finally even if building throws.
        /// </summary>
        private MathInfo ProcessClause(SymClause clause, MathInfo matchExpr, MathContext context,
            DetailBuilder details)
        {
            MathInfo clauseMatchResult = null;
            MathInfo clauseInfo = clause.ExeClauseInfo;
            IDetailDisplay clauseDisplay = null;
            if (details != null)
            {
                clauseDisplay = details.AddChild(new ExecutionDetailClause(clauseInfo, clause.ID), true);
            }
            int previousOwnerID = context.ClauseOwnerNameID;
            try
            {
                context.ClauseOwnerNameID = clause.OwnerNameID;
                // A two-parameter LambdaAbstraction clause takes its arguments one at a time; any
                // other clause is matched through a binding list built from matchExpr.
                if (clauseInfo.NameID == NamesInternal.LambdaAbstraction && clauseInfo.ParameterCount == 2)
                {
                    clauseMatchResult = ProcessLambdaAbstraction(clauseInfo, matchExpr, context, details);
                }
                else
                {
                    MathBindingList bindings = new MathBindingList(matchExpr, context.DataProvider, 
                        context.TypeComparer, details != null);
                    clauseMatchResult = Build(clauseInfo, bindings, context, details);
                }
            }
            finally
            {
                context.ClauseOwnerNameID = previousOwnerID;
                if (context.Status == MathTaskStatus.Error && clauseMatchResult == null)
                {
                    // When details are present, the clause node receives the result, and the
                    // cursor returns to the clause's parent.
                    clauseMatchResult = context.Result; // may be null, or an exception result
                }
                if (details != null)
                {
                    clauseDisplay.SetResult(clauseMatchResult);
                    details.SetCurrent(clauseDisplay.Parent);
                }
            }
            return clauseMatchResult;
        }

        /// <summary>
        /// For each argument, in order, the argument is appended to the current two-parameter
        /// LambdaAbstraction and the result is built with no bindings. Every intermediate result
        /// must again be a two-parameter LambdaAbstraction to accept the next argument; otherwise
        /// the result is null. With zero arguments, the clause comes back unchanged.
        /// </summary>
        private MathInfo ProcessLambdaAbstraction(MathInfo clauseInfo,
            MathInfo matchExpr, MathContext context, DetailBuilder details)
        {
            MathInfo paramExpr = clauseInfo;
            for (int i = 1; i <= matchExpr.ParameterCount; ++i)
            {
                if (paramExpr != null && paramExpr.NameID == NamesInternal.LambdaAbstraction && paramExpr.ParameterCount == 2)
                {
                    paramExpr = paramExpr.Add(matchExpr.Parameter(i));
                    paramExpr = Build(paramExpr, null, context, details);
                }
                else
                {
                    paramExpr = null;
                    break;
                }
            }
            return paramExpr;
        }

        /// <summary>
        /// True when the expression, or the call inside a two-parameter FunctionCall, is a non-data
        /// redex function. The whole expression must also contain no variable that the bindings
        /// hold as unbound; with no bindings that check is skipped.
        /// </summary>
        private bool IsExecutableFunction(MathInfo expr, MathBindingList parentBindings)
        {
            MathInfo item = expr;
            if (expr.NameID == NamesCode.FunctionCall && expr.ParameterCount == 2)
            {
                item = expr.Parameter(2);
            }
            if (item.IsFunction && item.IsRedex && !item.IsData)
            {
                if (parentBindings == null || !parentBindings.ContainsUnboundVariables(expr))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// True for Num(h, x) when h is a non-data function, or when h is itself such a Num,
        /// checked recursively down the chain of first parameters.
        /// </summary>
        private bool IsExecutableOn(MathInfo exprInfo, ITypeComparer typeComparer)
        {
            if (exprInfo == null)
            {
                return false;
            }

            if (exprInfo.NameID == NamesMath.Num && exprInfo.ParameterCount == 2)
            {
                MathInfo param1 = exprInfo.Parameter(1);
                if (param1.IsFunction && !param1.IsData)
                {
                    return true;
                }
                if (param1.NameID == NamesMath.Num && param1.ParameterCount == 2)
                {
                    return IsExecutableOn(param1, typeComparer);
                }
            }
            return false;
        }

        /// <summary>
        /// Replaces a variable using the bindings. An unbound variable keeps its head, and only its
        /// parameters are built. A bound simple variable becomes its value. A bound variable with
        /// parameters has its built arguments appended to the value, and is built again when that
        /// makes it executable. A binding whose Value is null gives null.
        /// </summary>
        private MathInfo BuildTermReplacedExprFromBindings(MathInfo patternInfo,
            MathBindingList bindings, MathContext context, DetailBuilder details)
        {
            MathBindingBase binding = bindings.Lookup(patternInfo);
            if (binding == null)
            {
                if (patternInfo.ParameterCount > 0)
                {
                    return BuildParameters(patternInfo, bindings, context, details);
                }
                return patternInfo;
            }

            MathInfo resultExpr = null;
            if (binding.Value != null)
            {
                if (VariableFunctions.IsSimpleVariable(patternInfo)) // then no params to build
                {
                    resultExpr = binding.Value;
                }
                else
                {
                    resultExpr = BuildTermReplacedVariableWithParameters(
                        patternInfo, binding.Value, bindings, context, details);
                    if (resultExpr != null)
                    {
                        if (IsExecutableFunction(resultExpr, bindings) || IsExecutableOn(resultExpr, context.TypeComparer))
                        {
                            resultExpr = Build(resultExpr, bindings, context, details);
                        }
                    }
                }
            }
            return resultExpr;
        }

        /// <summary>
        /// Builds each argument of the variable pattern and appends the arguments to the bound
        /// value's parameters. Any argument that builds to null or to a bare Null makes the whole
        /// result null. When the value is a monoid and an argument has the same head, that
        /// argument's parameters are spliced in: value Op(a) with argument Op(b, c) gives Op(a, b,
        /// c).
        /// </summary>
        private MathInfo BuildTermReplacedVariableWithParameters(MathInfo patternInfo,
            MathInfo expr, MathBindingList bindings, MathContext context, DetailBuilder details)
        {
            List<MathInfo> paramList = new List<MathInfo>();
            for (int i = 0; i < patternInfo.ParameterCount; i++)
            {
                MathInfo param = patternInfo.Parameter(i + 1);
                MathInfo result = Build(param, bindings, context, details);
                if (result == null)
                {
                    return null;
                }
                if (result.NameID == NamesCode.Null && result.ParameterCount == 0)
                {
                    return null;
                }
                if (result.NameID == NamesCode.ParameterList)
                {
                    if (!IsMatchObject(patternInfo.NameID))
                    {
                        paramList.AddRange(result.Parameters);
                    }
                    else
                    {
                        paramList.Add(result);
                    }
                }
                else if (expr.IsMonoid && expr.NameID == result.NameID)
                {
                    paramList.AddRange(result.Parameters);
                }
                else
                {
                    paramList.Add(result);
                }
            }

            if (paramList.Count > 0)
            {
                List<MathInfo> exprList = new List<MathInfo>(expr.Parameters);
                MathInfo resultType = expr.ExpressionType;
                foreach (MathInfo param in paramList)
                {
                    exprList.Add(param);
                    // Each appended argument peels one To(A, B) level off the type: a value typed
                    // To(Int, To(Int, Int)) given two arguments ends up typed Int. Once the type
                    // is no longer a two-parameter To, it stays as it is.
                    if (resultType.NameID == NamesTypes.To && resultType.ParameterCount == 2)
                    {
                        resultType = resultType.Parameter(2);
                    }
                }
                // With no arguments, the value is returned unchanged.
                expr = expr.ReplaceParameterAndType(exprList, resultType, null);
            }
            return expr;
        }
        #endregion
    }
}
