/*
 * Detail node for a unit test, shown as UnitTest(test, result). It can carry an error, which is
 * yielded ahead of its children.
 */
using System.Collections.Generic;

namespace Zenlavik.Engine
{
    public class ExecutionDetailUnitTest : ExecutionDetailBuild
    {
        private readonly MathInfo unitTestExpr;

        public ExecutionDetailUnitTest(MathInfo unitTestExpr)
        {
            this.unitTestExpr = unitTestExpr;
        }

        public void AddError(IErrorMessage errorMsg)
        {
            Error = new ExecutionDetailError(errorMsg);
        }

        public override void Update()
        {
            base.Update();
            MathOnlyObj resultExpr = Result == null ? new MathOnlyObj(NamesCode.Null) : new MathOnlyObj(Result);
            Expression = new MathOnlyObj(NamesExecutionDetails.UnitTest)
            {
                new MathOnlyObj(unitTestExpr), resultExpr
            };

            // Clean up the UnitTest
            if (items.Count == 1)
            {
                // When the only child is the function detail for the UnitTest call itself, that
                // layer is removed. Its Items, including any Error it holds, become this node's
                // children.
                var child = items[0] as ExecutionDetailFunction;
                if (child != null)
                {
                    if (child.FunctionExpr.NameID == NamesCode.UnitTest)
                    {
                        items.Clear();
                        items.AddRange(child.Items);
                    }
                }
            }
        }
    }
}
