/*
 * Detail node for one clause, shown as Clause(clause, result). Its Flatten pulls nested binding
 * lists up to this level so the matching attempts appear side by side.
 */
using System.Collections.Generic;
using System.Linq;

namespace Zenlavik.Engine
{
    public class ExecutionDetailClause : ExecutionDetailBuild
    {
        protected MathInfo expr;
        protected int nameId;
        public int ClauseID;
        public bool ShowOriginal;

        public ExecutionDetailClause(MathInfo clause, int clauseId)
        {
            expr = clause;
            ClauseID = clauseId;
            nameId = NamesExecutionDetails.Clause;
        }

        public override void Update()
        {
            base.Update();

            MathOnlyObj resultExpr = Result == null ? new MathOnlyObj(NamesCode.Null) : new MathOnlyObj(Result);
            Expression = new MathOnlyObj(nameId)
            {
                new MathOnlyObj(expr), resultExpr
            };
        }

        public override void Flatten()
        {
            // Used to track the processed items
            var doneItems = new List<ExecutionDetailBindingList>();
            // Each pass takes the first binding list not yet handled, appends its binding-list
            // children to this node's items and strips them from it. Passes repeat until no new
            // binding list remains. Example: items [A] with A holding [B, x] ends as [A, B], with
            // A holding [x].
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

            // When one binding list is left and it is the only visible item (Items also counts an
            // Error), it is replaced by its own children. For example, [A] with A holding [x, y]
            // becomes [x, y], and their Parent still points at A.
            if (MatchList.Count() == 1 && Items.Count() == 1)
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
