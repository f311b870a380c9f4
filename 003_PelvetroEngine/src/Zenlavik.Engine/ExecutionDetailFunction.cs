/*
 * Detail node for a call to a function; each Update re-runs the function to capture its inner
 * trace. The call goes through the version 5 expression builder with a fresh DetailBuilder. The
 * trace's top-level nodes become this node's children, and the node shows Function or
 * InternalFunction(call, result). Descendant binding lists end their lookup here, at the bindings
 * given at construction, and Flatten lifts nested binding lists up to this level.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Zenlavik.Engine
{
    public class ExecutionDetailFunction : ExecutionDetailBuild
    {
        private readonly MathContext context;
        private readonly MathBindingList parentBindings;
        protected MathFunction function;

        public MathInfo ProcessExpr { get; protected set; }
        public MathInfo FunctionExpr { get; protected set; }

        /// <summary>
        /// A function counts as built in when BuiltInFunction is set. This changes only the head of
        /// the displayed expression.
        /// </summary>
        public bool IsInternal { get { return function.BuiltInFunction != null; } }

        public ExecutionDetailFunction(MathFunction function, MathInfo processExpr, MathBindingList parentBindings, MathContext context)
        {
            this.function = function;
            this.context = context;
            this.parentBindings = parentBindings;
            ProcessExpr = processExpr;
            // The call as displayed, with its head renamed to the function's own name ID.
            FunctionExpr = ProcessExpr.Rename(function.NameID);
        }

        public override IEnumerable<MathBindingBase> GetParentBindings()
        {
            if (parentBindings != null)
            {
                foreach (var binding in parentBindings.Bindings)
                {
                    yield return binding;
                }
            }
        }

        public override void Update()
        {
            // The shared context is cleared before the re-run and bound to the calling thread's
            // SynchronizationContext, which is null on a thread that has none.
            context.Clear();
            context.UIContext = SynchronizationContext.Current;

            // Currently, V5 is all that is used for custom functions.
            var builder = context.DataProvider.GetExprBuilder(ExprBuilderVersion.Version5);
            // Because the root is null, the first detail the execution adds becomes the root, and
            // that root's children become this node's items below.
            var builderDetails = new DetailBuilder(null);
            try
            {
                Result = builder.ExecuteFunction(function, ProcessExpr, parentBindings, context, builderDetails);
                // Any Null result, with or without parameters, counts as no result and is shown as
                // Null below.
                if (Result != null && Result.NameID == NamesCode.Null)
                {
                    Result = null;
                }
            }
            catch
            {
            }
            
            // Children from an earlier Update are dropped. The new ones are added directly, so
            // their Parent still points at the builder's root node rather than this one.
            items.Clear();
            foreach (var item in builderDetails.Root.Items)
            {
                items.Add(item);
            }

            var builtin = IsInternal;
            MathOnlyObj resultExpr = Result == null ? new MathOnlyObj(NamesCode.Null) : new MathOnlyObj(Result);
            MathOnlyObj funcExpr;
            // Both branches build the same two-part expression and differ only in the head name.
            if (!builtin)
            {
                funcExpr = new MathOnlyObj(NamesExecutionDetails.Function);
                funcExpr.Add(new MathOnlyObj(FunctionExpr));
                funcExpr.Add(resultExpr);
            }
            else
            {
                funcExpr = new MathOnlyObj(NamesExecutionDetails.InternalFunction);
                funcExpr.Add(new MathOnlyObj(FunctionExpr));
                funcExpr.Add(resultExpr);
            }

            Expression = funcExpr;
        }

        // Go down branches until a binding fails.
        public override void Flatten()
        {
            // Used to track the processed items
            var doneItems = new List<ExecutionDetailBindingList>();
            // Same lifting pass as ExecutionDetailClause.Flatten: nested binding lists move up
            // beside their parent. For example, [A] with A holding [B, x] becomes [A, B], with A
            // holding [x].
            var bindList = MatchList.FirstOrDefault(item => !doneItems.Contains(item));
            while (bindList != null)
            {
                doneItems.Add(bindList);
                foreach (var subItem in bindList.Items)
                {
                    if (subItem is ExecutionDetailBindingList)
                    {
                        items.Add(subItem);
                    }
                }
                bindList.RemoveBindingLists();
                bindList = MatchList.FirstOrDefault(item => !doneItems.Contains(item));
            }

            // Unlike the clause version, a single remaining binding list is unwrapped even when
            // other items sit beside it. Its children, including any Error, are appended after
            // those items.
            if (MatchList.Count() == 1)
            {
                bindList = MatchList.First();
                RemoveBindingLists();
                foreach (var item in bindList.Items)
                {
                    items.Add(item);
                }
            }

            base.Flatten();
        }
    }
}
