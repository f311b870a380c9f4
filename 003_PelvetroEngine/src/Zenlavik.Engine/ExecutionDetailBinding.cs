/*
 * Leaf detail that shows one variable binding as Binding(Equal(variable, value)). It has no
 * children and refuses Add.
 */
using System.Collections.Generic;

namespace Zenlavik.Engine
{
    public class ExecutionDetailBinding : ExecutionDetailBase
    {
        public MathBindingBase Binding { get; private set; }

        public ExecutionDetailBinding(MathBindingBase binding)
        {
            Binding = binding;
        }

        public override void Update()
        {
            // With no value bound, Expression is left unchanged, so it stays null on a node that
            // has never been updated with a value. When a value exists, the variable and value are
            // wrapped in an Equal node, and that node goes inside a Binding node.
            if (Binding.Value != null)
            {
                var tempBinding = new MathOnlyObj(NamesLogic.Equal)
                {
                    new MathOnlyObj(Binding.Variable),
                    new MathOnlyObj(Binding.Value)
                };
                var tempResult = new MathOnlyObj(NamesExecutionDetails.Binding)
                {
                    tempBinding
                };

                Expression = tempResult;
            }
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

        public override string ToString()
        {
            return string.Format("ExecutionDetailBinding : {0}", Binding);
        }
    }
}
