/*
 * Key combining two type expressions with the comparer function applied to them; expressions are
 * compared with IsSameAs, so any two that IsSameAs treats as equal match.
 */
namespace Zenlavik.Engine
{
    internal class TypeComparerKey
    {
        public MathInfo Parameter1;
        public MathInfo Parameter2;
        public TypeComparerFunction WhichFunction;

        public TypeComparerKey(MathInfo parameter1, MathInfo parameter2,
            TypeComparerFunction whichFunction)
        {
            Parameter1 = parameter1;
            Parameter2 = parameter2;
            WhichFunction = whichFunction;
        }

        public override bool Equals(object obj)
        {
            if (obj is TypeComparerKey other)
            {
                if (WhichFunction != other.WhichFunction) return false;
                if (!Parameter1.IsSameAs(other.Parameter1)) return false;
                if (!Parameter2.IsSameAs(other.Parameter2)) return false;

                return true;
            }

            return false;
        }

        /// <summary>
        /// Swapping the two parameters keeps the hash but not equality, since Equals compares them
        /// in order. The hash also requires that IsSameAs-equal expressions hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return Parameter1.GetHashCode() + Parameter2.GetHashCode()
                + ((int) WhichFunction * 134529115);
        }
    }
}
