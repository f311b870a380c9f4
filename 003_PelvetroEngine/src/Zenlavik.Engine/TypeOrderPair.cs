/*
 * Pairs a TermPair with its symbolic form, either produced by ToSym or supplied, and records once,
 * at construction, whether the map orders of the pair's left and right unique types are equal.
 */
namespace Zenlavik.Engine
{
    internal class TypeOrderPair
    {
        internal TermPair OriginalPair;
        internal MathInfo NewPair;
        internal bool IsSameOrder;

        public TypeOrderPair(TermPair originalPair,
                             ITypeComparer typeComparer)
        {
            this.OriginalPair = originalPair;
            this.NewPair = originalPair.ToSym(typeComparer);
            this.IsSameOrder = GetSameOrder();
        }

        /// <summary>
        /// Takes the symbolic form as given instead of calling ToSym; IsSameOrder is still computed
        /// from originalPair.
        /// </summary>
        public TypeOrderPair(TermPair originalPair, MathInfo newPair)
        {
            this.OriginalPair = originalPair;
            this.NewPair = newPair;
            this.IsSameOrder = GetSameOrder();
        }

        /// <summary>
        /// The order comparison is computed only here, so later changes to OriginalPair are not
        /// reflected in IsSameOrder.
        /// </summary>
        private bool GetSameOrder()
        {
            var lhsMapType = OriginalPair.LHSType.UniqueType;
            var rhsMapType = OriginalPair.RHSType.UniqueType;
            var lhsOrder = TypeFunctions.CalculateMapOrder(lhsMapType);
            var rhsOrder = TypeFunctions.CalculateMapOrder(rhsMapType);

            return lhsOrder == rhsOrder;
        }

        public override string ToString()
        {
            return "TypeOrderPair - " + NewPair.ToString();
        }
    }
}
