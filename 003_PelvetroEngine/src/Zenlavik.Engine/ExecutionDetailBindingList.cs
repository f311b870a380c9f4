/*
 * Detail node for one matching attempt, numbered by Index. Its children are kept through
 * ExecutionDetailBuild, and its Expression reports MatchDetail(index, outcome).
 */
using System.Collections.Generic;

namespace Zenlavik.Engine
{
    public class ExecutionDetailBindingList : ExecutionDetailBuild
    {
        readonly MathBindingList bindings;

        /// <summary>
        /// Position shown in the MatchDetail expression. It is set from outside after construction
        /// and starts at 0.
        /// </summary>
        public int Index;

        public ExecutionDetailBindingList(MathBindingList bindings)
        {
            this.bindings = bindings;
        }

        /// <summary>
        /// This node has no bindings of its own, so it forwards the request to its parent when the
        /// parent is an ExecutionDetailBase. The lookup climbs until a node such as
        /// ExecutionDetailFunction supplies bindings; with any other parent, or none, the sequence
        /// is empty.
        /// </summary>
        public override IEnumerable<MathBindingBase> GetParentBindings()
        {
            var detailParent = this.Parent as ExecutionDetailBase;
            if (detailParent != null)
            {
                foreach (var binding in detailParent.GetParentBindings())
                {
                    yield return binding;
                }
            }
        }

        public override void Update()
        {
            base.Update();

            var indexExpr = MathCommon.NewNumber(Index);

            MathOnlyObj tempResult;
            // Invalid bindings take precedence over any Result. For example, Index 2 with invalid
            // bindings gives MatchDetail(2, MatchFailed), and valid bindings with no Result give
            // MatchDetail(2, Null).
            if (!bindings.Valid)
            {
                tempResult = new MathOnlyObj(NamesExecutionDetails.MatchFailed);
            }
            else
            {
                if (Result == null)
                {
                    tempResult = new MathOnlyObj(NamesCode.Null);
                }
                else
                {
                    tempResult = new MathOnlyObj(Result);
                }
            }

            Expression = new MathOnlyObj(NamesExecutionDetails.MatchDetail)
            {
                indexExpr, tempResult
            };
        }
    }
}
