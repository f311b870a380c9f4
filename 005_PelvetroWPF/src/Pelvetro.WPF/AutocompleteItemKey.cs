/*
 * Key that identifies an autocomplete entry by its name plus its expression. Two keys are equal
 * when the names match and the expressions pass IsSameAs.
 */
using Pelvetro.Engine;

namespace Pelvetro.WPF
{
    public class AutocompleteItemKey
    {
        public string Name;
        public MathOnlyObj Expression;

        public AutocompleteItemKey(string name, MathOnlyObj expr)
        {
            Name = name;
            Expression = expr;
        }

        public override bool Equals(object obj)
        {
            AutocompleteItemKey other = obj as AutocompleteItemKey;
            return (other != null && Name == other.Name && Expression.IsSameAs(other.Expression));
        }

        /// <summary>
        /// Equal keys need equal hashes, so expressions that pass IsSameAs must also hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return Name.GetHashCode() + Expression.GetHashCode();
        }
    }
}
