/*
 * Detail node for a condition test, shown as ConditionDetail(term, result). Unlike the base class,
 * it reports a match from its own Result rather than from its children.
 */
using System.Collections.Generic;

namespace Zenlavik.Engine
{
    public class ExecutionDetailCondition : ExecutionDetailBuild
    {
        public MathInfo ConditionTerm;

        // For the UI
        public override bool HasMatches
        {
            // True only when Result is the predefined logic true. A null result or any other value
            // counts as no match.
            get { return Result != null && Result.IsSameAs(Predefined.LogicTrue); }
        }

        public ExecutionDetailCondition()
        {
        }

        public ExecutionDetailCondition(MathInfo conditionTerm)
        {
            ConditionTerm = conditionTerm;
        }

        public override void Update()
        {
            base.Update();
            MathOnlyObj resultExpr = Result == null ? new MathOnlyObj(NamesCode.Null) : new MathOnlyObj(Result);
            Expression = new MathOnlyObj(NamesExecutionDetails.ConditionDetail)
            {
                new MathOnlyObj(ConditionTerm), resultExpr
            };
        }

        public override IDetailDisplay CloneMe()
        {
            // The copy shares the same child objects, whose Parent still points at this node. It
            // does not copy Result or Expression.
            var result = new ExecutionDetailCondition() {ConditionTerm = this.ConditionTerm};
            result.items.AddRange(items);
            return result;
        }
    }
}
