/*
 * Holds one variable and the value bound to it, for display in execution details. Once a different
 * value is bound to the same variable, the value collapses to a single multiple-matches
 * placeholder. The pair can be turned into an equality expression.
 */
using Pelvetro.Engine;

namespace Pelvetro.WPF
    {
    class ExecutionDetailVariable
        {
        public MathOnlyObj Variable, Value;
        public bool IsMultiple;

        public ExecutionDetailVariable(MathBindingBase binding)
            {
            this.Variable = new MathOnlyObj(binding.Variable);
            this.Value = new MathOnlyObj(binding.Value);
            }

        /// <summary>
        /// Only the first differing value counts. A binding whose value is the same as the stored
        /// one changes nothing, and once IsMultiple is set every later binding is ignored.
        /// </summary>
        public void ConvertToMultiple(MathBindingBase binding)
            {
            if (!this.IsMultiple)
                {
                MathOnlyObj next = new MathOnlyObj(binding.Value);
                if (!next.IsSameAs(this.Value))
                    {
                    this.Value = new MathOnlyObj(NamesExecutionDetails.MultipleMatches);
                    this.IsMultiple = true;
                    }
                }
            }

        public MathOnlyObj BuildEqualityExpression()
            {
            // A null Value is shown as the None symbol, so the Equal expression always has two
            // operands.
            MathOnlyObj value = this.Value ?? new MathOnlyObj(NamesCore.None);
            return new MathOnlyObj(NamesLogic.Equal)
                {
                this.Variable,
                value
                };
            }
        }
    }
