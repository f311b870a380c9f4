/*
 * Matches a pattern against each member of a collection in order, yielding the bindings of every
 * member that matches. The condition holds the pattern first and the collection second. The
 * collection is either a Range of three numbers or any expression whose parameters are the
 * members. Subclasses build the match expression for each member: PatternMatcherIn matches the
 * member itself, and PatternMatcherInIndexed matches a Set of the member and its zero-based
 * position.
 */
using System;
using System.Collections.Generic;

namespace Zenlavik.Engine
{
    internal abstract class PatternMatcherInBase : IPatternMatcher
    {
        public PatternMatcherInBase(MathInfo condition)
        {
            this.condition = condition;
        }
        /// <summary>
        /// Builds the Match expression for one member; index counts from zero in both the range
        /// case and the list case.
        /// </summary>
        protected abstract MathInfo MatchParamIn(MathInfo pattern, MathInfo nxtParam, int index, MathContext context);

        public IEnumerable<MathBindingList> MatchList(MathBindingList parentBindings, MathContext context, DetailBuilder details)
        {
            if (this.condition != null)
            {
                MathInfo expr = this.condition.Parameter(2);
                MathInfo pattern = this.condition.Parameter(1);
                if (expr.NameID == NamesCode.Range && expr.ParameterCount == 3)
                {
                    MathInfo firstExpr = expr.Parameter(1);
                    MathInfo secondExpr = expr.Parameter(2);
                    MathInfo lastExpr = expr.Parameter(3);
                    if (firstExpr != null && secondExpr != null && lastExpr != null)
                    {
                        double first = firstExpr.Value.Value;
                        double second = secondExpr.Value.Value;
                        double last = lastExpr.Value.Value;
                        // Range(first, second, last) is an arithmetic sequence with step second
                        // minus first. Example: Range(1, 3, 9) has step 2 and produces 1, 3, 5, 7,
                        // 9 at indices 0 to 4.
                        double increment = second - first;
                        // Nothing is produced for a zero step, or when last is not beyond first in
                        // the step's direction. Range(5, 3, 9) gives (9 - 5) / -2 = -2 and yields
                        // nothing, and so does any range whose last equals its first.
                        if (increment != 0 && ((last - first)/increment) > 0)
                        {
                            int index = 0;
                            // The test follows the sign of the step, so descending ranges also
                            // stop at last.
                            while (increment > 0 ? first <= last : first >= last)
                            {
                                MathInfo matchExpr = this.MatchParamIn(pattern, MathCommon.NewNumber(first, context.TypeComparer), index++, context);
                                PatternMatcher pmatch = new PatternMatcher(matchExpr);
                                // Every member is matched against the same parent bindings, so
                                // results from different members are alternatives, not accumulated
                                // bindings.
                                foreach (MathBindingList pmBindingList in pmatch.MatchList(parentBindings, context, details))
                                {
                                    yield return pmBindingList;
                                }
                                first += increment;
                            }
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < expr.ParameterCount; i++)
                    {
                        MathInfo nxtParam = expr.Parameter(i + 1);
                        MathInfo matchExpr = this.MatchParamIn(pattern, nxtParam, i, context);
                        PatternMatcher pmatch = new PatternMatcher(matchExpr);
                        foreach (MathBindingList pmBindingList in pmatch.MatchList(parentBindings, context, details))
                        {
                            yield return pmBindingList;
                        }
                    }
                }
            }

        }

        protected MathInfo condition;

    }

    internal class PatternMatcherIn : PatternMatcherInBase
    {
        public PatternMatcherIn(MathInfo condition): base(condition)
        {
        }

        /// <summary>
        /// Produces Match(member, pattern), with the value first and the pattern second.
        /// </summary>
        protected override MathInfo MatchParamIn(MathInfo pattern, MathInfo nxtParam, int index, MathContext context)
        {
            List<MathInfo> param = new List<MathInfo>();
            param.Add(nxtParam);
            param.Add(pattern);
            return new MathInfo(NamesCode.Match, param, null, Predefined.TypePatternMatch, context.TypeComparer);
        }
    }

    internal class PatternMatcherInIndexed : PatternMatcherInBase
    {
        public PatternMatcherInIndexed(MathInfo condition)
            : base(condition)
        {
        }

        protected override MathInfo MatchParamIn(MathInfo pattern, MathInfo nxtParam, int index, MathContext context)
        {
            MathInfo indexExpr = MathCommon.NewNumber(index, context.TypeComparer);

            List<MathInfo> lstParam = new List<MathInfo>();
            lstParam.Add(nxtParam);
            lstParam.Add(indexExpr);
            // Pairing the member with its index in a Set lets the pattern bind the position as
            // well as the value.
            MathInfo setExpr = new MathInfo(NamesCore.Set, lstParam, null, Predefined.TypeObject, context.TypeComparer);

            List<MathInfo> matchParam = new List<MathInfo>();
            matchParam.Add(setExpr);
            matchParam.Add(pattern);
            return new MathInfo(NamesCode.Match, matchParam, null, Predefined.TypePatternMatch, context.TypeComparer);
        }
    }

}
