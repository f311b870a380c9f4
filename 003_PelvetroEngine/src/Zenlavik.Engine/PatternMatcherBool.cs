/*
 * Matches a condition term against the current bindings and yields binding lists for the pattern
 * engine. A Null-typed condition produces one invalid list that carries it as Exception. A plain
 * boolean condition is evaluated through ProcessBooleanTerm. Any other condition is handed to the
 * matcher that BuildMatcher picks for it. When details are kept, ProcessBooleanTerm also records
 * the condition and its outcome in the trace.
 */
using System;
using System.Collections.Generic;

namespace Zenlavik.Engine
{
    class PatternMatcherBool : IPatternMatcher
    {
        public IEnumerable<MathBindingList> MatchList(MathBindingList parentBindings, MathContext context, DetailBuilder details)
        {
            MathInfo obj = this.condition;
            if (obj != null)
            {
                // The Null-typed condition is passed on instead of being evaluated, so callers see
                // it through Exception.
                if (obj.ExpressionType.IsSameAs(Predefined.TypeNull))
                {
                    MathBindingList bindingList = ((parentBindings == null) ? new MathBindingList(context.DataProvider, context.TypeComparer, details != null) : new MathBindingList(parentBindings, true));
                    bindingList.Valid = false;
                    bindingList.Exception = obj;
                    yield return bindingList;
                    yield break;
                }
                IPatternMatcher pmatch = MathCommon.BuildMatcher(obj);
                if (pmatch is PatternMatcherBool)
                {
                    // The new list is a child of the parent bindings, or a fresh root that records
                    // details only when a DetailBuilder was supplied.
                    MathBindingList bindingList = ((parentBindings == null) ? new MathBindingList(context.DataProvider, context.TypeComparer, details != null) : new MathBindingList(parentBindings, true));
                    if (ProcessBooleanTerm(obj, bindingList, context.TypeComparer))
                    {
                        yield return bindingList;
                    }
                    else if (bindingList.Details != null)
                    {
                        // A false condition yields nothing, except when details are recorded: then
                        // an invalid list is yielded so the trace keeps the failed branch.
                        bindingList.Valid = false;
                        yield return bindingList;
                    }
                }
                else
                {
                    // Each binding list from the delegated matcher passes through unchanged.
                    foreach (MathBindingList lstsBindingList in pmatch.MatchList(parentBindings, context, details))
                    {
                        yield return lstsBindingList;
                    }
                }
            }

        }

        public static bool ProcessBooleanTerm(MathInfo conditionTerm, MathBindingList bindings, ITypeComparer typeComparer)
        {
            bool flag = false;
            try
            {
                if (bindings.Details != null)
                {
                    bindings.Details.AddChild(new ExecutionDetailCondition(conditionTerm), true);
                }
                if (conditionTerm != null)
                {
                    // The True and False constants are decided without the evaluator. Anything
                    // else is true only if it evaluates to the parameterless True, so a null or
                    // other result counts as false.
                    if (conditionTerm.NameID == NamesLogic.True && conditionTerm.ParameterCount == 0)
                    {
                        flag = true;
                    }
                    else if (conditionTerm.NameID == NamesLogic.False && conditionTerm.ParameterCount == 0)
                    {
                        flag = false;
                    }
                    else
                    {
                        MathInfo result = Evaluator.Evaluate(conditionTerm, typeComparer);
                        flag = result != null && result.NameID == NamesLogic.True && result.ParameterCount == 0;
                    }
                }
            }
            finally
            {
                // This runs even when evaluation throws, so the detail node opened above always
                // gets a result and the builder returns to its parent.
                if (bindings.Details != null)
                {
                    if (flag)
                    {
                        bindings.Details.Current.SetResult(Predefined.LogicTrue);
                    }
                    else
                    {
                        bindings.Details.Current.SetResult(Predefined.LogicFalse);
                    }
                    bindings.Details.ToParent();
                }
            }
            return flag;
        }

        private readonly MathInfo condition;

        public PatternMatcherBool(MathInfo condition)
        {
            this.condition = condition;
        }

    }
}
