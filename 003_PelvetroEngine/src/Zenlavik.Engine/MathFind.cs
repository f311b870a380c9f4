using System;
using System.Linq;
using System.Collections.Generic;

namespace Zenlavik.Engine {
    /// <summary>
    /// Represents the results of matching an expression in the notebook.
    /// Location identifies how to replace the result into the expression if replace was seleted
    /// </summary>
    public class FindResult {
        /// <summary>
        /// The location in the expression to replace (in the original namespace including any variables to the sub-expression
        /// </summary>
        public MathLocation Location;

        /// <summary>
        /// The replace expression (in the original namespace).
        /// </summary>
        public MathOnlyObj Result;
    }

    /// <summary>
    /// All of the results for one expression in the notebook.
    /// Contains the expression, the replaced expression, and the set of replaced sub-expressions
    /// These results can be expanded and replaced in the expression in the notebook if a replace is selected.
    /// </summary>
    public class FindItem {
        /// <summary>
        /// The ContainerID for the expression
        /// </summary>
        public Guid ContainerID;

        /// <summary>
        /// The expression that was found.
        /// </summary>
        public MathOnlyObj Expression;

        /// <summary>
        /// The modified expression, with all of the corresponding replaced expressions applied in place..
        /// </summary>
        public MathOnlyObj ReplaceExpression;

        /// <summary>
        /// The containing math-only expression (if the expression is in the notebook)
        /// </summary>
        public MathOnlyObj GoToExpr;

        /// <summary>
        /// Has this item been replaced or not
        /// </summary>
        public bool Replaced;

        /// <summary>
        /// The associated NoteBookItem (if the Expression is in the notebook)
        /// </summary>
        public ModuleItem Item;

        public bool IsObjectModuleNamespace;

        /// <summary>
        /// Builds the replace expression by replacing each 'found' location, with the found sub-genertedExpression.
        /// </summary>
        public void BuildReplaceExpression() {
            // Locations were recorded against Expression, so they are applied to a copy and
            // Expression stays as found. Results arrive children first. Where both a
            // sub-expression and its parent matched, the parent's result is written last and
            // replaces the child's.
            ReplaceExpression = new MathOnlyObj(Expression);
            foreach (FindResult res in Results) {
                res.Location.Get(ReplaceExpression).ReplaceBy(res.Result);
            }
        }

        /// <summary>
        /// The list of found/replaced sub-expressions, with the original replace-location.
        /// </summary>
        public List<FindResult> Results = new List<FindResult>();
    }

    /// <summary>
    /// Generates a the logic clause needed to find all/some sub-expressions in each notebook expression that match
    /// the given expression.
    /// </summary>
    public class FindAndReplaceProcessor {
        #region Member Fields
        /// <summary>
        /// The find or find/replace expression.
        /// </summary>
        private MathInfo clause;
        /// <summary>
        /// The location in <see cref="clause"> where the sub-expression for match or replace is placed
        /// </summary>
        private MathLocation replaceLocation;
        private ISymComparer executableComparer;
        private ISymComparer variableComparer;
        /// <summary>
        /// Defines if we are just finding expressions or doing find/replace.
        /// </summary>
        private readonly FindType whichFind;
        private readonly FindIncludeType whichInclude;
        private readonly FindReplaceMode mode;

        /// <summary>
        /// Maintains the notebook and executable dictionary.
        /// </summary>
        private readonly IObjectDataProvider dataProvider;

        /// <summary>
        /// The context for the find/replace process.
        /// </summary>
        private readonly MathContext context;
        private readonly Canceler cancel;
        /// <summary>
        /// The status of a find/replace (if the stop button was pressed, it indicates it was incomplete).
        /// </summary>
        public FindAndReplaceStatus Status = FindAndReplaceStatus.Complete;
        #endregion

        /// <summary>
        /// Initializes all of the member variables as defined by the passed in parameters.
        /// </summary>
        /// <param name="whichFind">Are we just finding sub-expressions, or a find/replace.</param>
        /// <param name="whichInclude">Which results are included.</param>
        /// <param name="mode">The find/replace mode.</param>
        /// <param name="dataProvider">The engine data provider.</param>
        /// <param name="cancel"></param>
        public FindAndReplaceProcessor(FindType whichFind, FindIncludeType whichInclude, FindReplaceMode mode, IObjectDataProvider dataProvider, Canceler cancel) {
            this.whichFind = whichFind;
            this.whichInclude = whichInclude;
            this.mode = mode;
            this.dataProvider = dataProvider;
            this.cancel = cancel;
            context = new MathContext(cancel, dataProvider, dataProvider.TypeComparer, ExecDetailStatus.DetailsOff);
        }

        /// <summary>
        /// Runs the processor. Iterates through the notebook finding all or some (FindInEach) expressions that match the
        /// find/replace expressions
        /// </summary>
        /// <param name="findExpr"></param>
        /// <param name="replaceExpr"></param>
        /// <returns></returns>
        public IEnumerable<FindItem> Find(MathOnlyObj findExpr, MathOnlyObj replaceExpr) {
            int inferenceCount = 0; 
            int count = 0;

            // Both comparers must exist before the clause is built, because BuildFindReplaceClause
            // converts with them.
            executableComparer = new CompareExecutable(dataProvider.TypeComparer);
            variableComparer = new CompareNamespace("Variables");

            BuildFindReplaceClause(findExpr, replaceExpr);

            // One item gathers results, and a fresh one is made only after yielding. Expressions
            // without matches therefore reuse the empty item, and callers may keep each yielded
            // item.
            FindItem findItem = new FindItem();

            foreach (ExprIndexerItem entry in dataProvider.ExpressionList) {
                // Cancellation is checked between expressions. Items already yielded stay as they
                // are.
                if (cancel.Canceled)
                    break;
                count++;

                // A stored inference is reused, and inference runs only on a miss.
                MathInfo exprInfo = TypeInferencer.Lookup(entry.MathOnly, context.TypeComparer);

                if (exprInfo == null) {
                    exprInfo = TypeInferencer.Inference(entry.MathOnly, context.TypeComparer, null);
                    inferenceCount++;
                }

                // Matching runs in the data namespace. Each result is converted back before it is
                // stored.
                exprInfo = exprInfo.ToDataNamespace(executableComparer);

                // Takes the results and adds them to our find replace results list
                findItem.Results.AddRange(BuildResults(exprInfo));

                if (findItem.Results.Count > 0) {
                    findItem.ContainerID = entry.ContainerId;
                    // Expression is a copy with highlights cleared, while GoToExpr keeps the
                    // notebook object itself.
                    findItem.Expression = new MathOnlyObj(entry.MathOnly);
                    findItem.Expression.ClearHighlight();
                    findItem.GoToExpr = entry.MathOnly;
                    if (mode == FindReplaceMode.Replace)
                        findItem.BuildReplaceExpression();

                    yield return findItem;

                    findItem = new FindItem();
                }
            }
        }

        /// <summary>
        /// Builds the logic clause that when run against an expression (with clause.replace(data, expr-as-data)),
        /// will fill in the replaceLocation with all sub-expressions that match the find expression
        /// </summary>
        /// <param name="findExpr"></param>
        /// <param name="replaceExpr"></param>
        private void BuildFindReplaceClause(MathOnlyObj findExpr, MathOnlyObj replaceExpr) {
            // Initialize the clause
            MathOnlyObj assertExpr = new MathOnlyObj(NamesCode.Assert);

            // Reserve a sub-expression in the assert statement to hold the result of the match against the logic clause
            MathOnlyObj matchClause = new MathOnlyObj(NamesCode.Match);

            // Copy the expression to be used for the matches.
            MathOnlyObj findExpressionClone = new MathOnlyObj(findExpr);

            // Do not include any highlight information as that could (possibly) prevent matches
            findExpressionClone.ClearHighlight();
            // Converted the same way as each notebook expression, so names compare alike.
            findExpressionClone.ToDataNamespace(executableComparer);
            // If we are looking for the expression as a pattern, unify the variables so they match anything.
            if (whichFind == FindType.Pattern) {
                // In Pattern mode the variables are turned back into variables, so they can bind
                // to any sub-expression.
                findExpressionClone.FromDataNamespace(variableComparer);
            }

            // Add the MatchPattern information (find all matches in) with the temporary variable to that information and then add this to the overall
            // clause.
            matchClause.Add(MathCommon.NewEmptyBox());
            matchClause.Add(findExpressionClone);
            // Assert's first child is Match, and Match's first child is the empty box added above.
            // That box is the slot at path {0, 0}.
            assertExpr.Add(matchClause);

            // If it is a find and replace then add the replaceExpr to the overall clause.
            // Otherwise, if it is an only find, make that the function returns true for every replacement.
            if (mode == FindReplaceMode.Replace) {
                MathOnlyObj replaceExpressionClone = new MathOnlyObj(replaceExpr);
                replaceExpressionClone.ClearHighlight();
                // The replace expression is inferred before conversion. In Pattern mode its
                // variables are restored the same way as the find expression's.
                MathOnlyObj replaceExpr1 = new MathOnlyObj(TypeInferencer.Inference(replaceExpressionClone, dataProvider.TypeComparer, null).ToDataNamespace(executableComparer));

                if (whichFind == FindType.Pattern)
                    replaceExpr1.FromDataNamespace(variableComparer);

                assertExpr.Add(replaceExpr1);
            }
            else
                assertExpr.Add(new MathOnlyObj(NamesLogic.True));

            // Record the overall location in the execution body that holds the sub-expression to replace with the replace expr
            // ()->Assert(Match(Empty, findExpr), replaceExpr)
            replaceLocation = new MathLocation(new List<int>() { 0, 0 });
            // The {0, 0} path must agree with the order of the Add calls above; moving the box
            // means changing the path. In Find mode the second argument of Assert is True, so
            // every match gives a non-null result. The clause is inferred once per Find and reused
            // for every sub-expression, with only the slot swapped.
            clause = TypeInferencer.Inference(assertExpr, dataProvider.TypeComparer, null);
        }

        /// <summary>
        /// Builds the list of sub-expressions that match the find expression
        /// </summary>
        /// <param name="exprInfo">The notebook expression being searched (in the data namespace)</param>
        /// <returns></returns>
        private IEnumerable<FindResult> BuildResults(MathInfo exprInfo) {
            // Find and Replace share one traversal. Any other mode yields no results.
            switch (mode) {
                // We want to find all expressions; Each sub expression
                case FindReplaceMode.Replace:
                // We want to find all matches; Do not recurse once we found an expression
                case FindReplaceMode.Find:
                    return BuildResultsFind(exprInfo, exprInfo);
                default:
                    return BuildResultsNone();
            }
        }

        /// <summary>
        /// Builds the list of results.
        /// Recursively examines the notebook expression; starting at the top expression. If the expressions
        /// mode is 'FindInEach' then the 'find' processing is called on each of the subexpressions first.
        /// If the expressions mode is 'FindInMatched' or 'Find' then the subexpressions are not examined if the
        /// expression matches the find. The results are gathered into an enumerated list.
        /// </summary>
        /// <param name="exprInfo">Notebook expression, in the data namespace</param>
        /// <param name="subExprInfo">The sub-expression being examined as a match</param>
        /// <returns></returns>
        private IEnumerable<FindResult> BuildResultsFind(MathInfo exprInfo, MathInfo subExprInfo) {
            // Checked on every recursive call, so a cancel also stops deep traversal. Results
            // already yielded remain.
            if (context.Cancel.Canceled)
                yield break;

            // Do the sub expressions first
            foreach (MathInfo param in subExprInfo) {
                // Children are yielded before their parent, so results come out innermost first.
                foreach (FindResult res in BuildResultsFind(exprInfo, param)) {
                    yield return res;
                }
            }

            // Build the match expression from the logic clause, and run it against the passed in subExprinfo
            // We can't reuse the matcher because we have a unhandled exception. 
            context.Clear();
            MathInfo loc = replaceLocation.Get(clause);
            MathInfo toBeReplaced = subExprInfo;
            MathInfo expr = clause.Replace(loc, toBeReplaced);
            // The context was cleared just above, so state from the previous build does not reach
            // this one. A null result, or one named Null, means the sub-expression did not match.
            MathInfo result = context.Builder.Build(expr, null, context);

            // If the expression executed (an exception did not occur) the build the FindResult
            // with the position to the find expression and the result to replace (or the replaced expression.)
            if (ShouldIncludeResult(result, exprInfo)) {
                MathOnlyObj exeResult = new MathOnlyObj(result);
                exeResult.FromDataNamespace(executableComparer);
                yield return new FindResult() {
                    Location = MathLocation.Create(exprInfo, subExprInfo),
                    Result = exeResult,
                };
            }
        }

        /// <summary>
        /// The include filters test the whole expression, not the matched sub-expression. With
        /// OnlyTypeError, every match in an expression with any type error is kept, and none in an
        /// expression without one.
        /// </summary>
        private bool ShouldIncludeResult(MathInfo resultInfo, MathInfo exprInfo) {
            if (resultInfo == null)
                return false;
            if (resultInfo.NameID == NamesCode.Null)
                return false;
            switch (whichInclude) {
                case FindIncludeType.OnlyValidationError:
                    return MathInfo.HasValidationError(exprInfo);
                case FindIncludeType.OnlyTypeError:
                    return (exprInfo.CountTypeErrors() > 0);
                case FindIncludeType.All:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Called when not doing a find/replace - does not build the enumerator
        /// </summary>
        /// <returns></returns>
        private IEnumerable<FindResult> BuildResultsNone() {
            // As an iterator, this yields an empty sequence rather than null.
            yield break;
        }
    }
}
