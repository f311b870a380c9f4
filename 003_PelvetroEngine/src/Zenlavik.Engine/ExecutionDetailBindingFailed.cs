/*
 * Leaf detail recording a failed pattern match. Update shows it as PatternMatchFailed(expression,
 * pattern), placing the expression first even though the constructor takes the pattern first.
 */
using System.Collections.Generic;

namespace Zenlavik.Engine
{
    public class ExecutionDetailBindingFailed : ExecutionDetailBase
    {
        private readonly MathInfo patternInfo;
        private readonly MathInfo exprInfo;

        public ExecutionDetailBindingFailed(MathInfo patternInfo, MathInfo exprInfo)
        {
            this.patternInfo = patternInfo;
            this.exprInfo = exprInfo;
        }

        public override void Update()
        {
            Expression = new MathOnlyObj(NamesExecutionDetails.PatternMatchFailed)
            {
                new MathOnlyObj(exprInfo),
                new MathOnlyObj(patternInfo)
            };
        }

        public override IEnumerable<IDetailDisplay> Items
        {
            get { yield break; }
        }

        public override void Add(IDetailDisplay detail)
        {
            // Should never be called
            throw new System.NotSupportedException();
        }

        public override void Flatten()
        {
            // Nothing to do
        }
    }
}
