/*
 * Value types for type inference: a substitution pairing a type variable with a type value, and an
 * intersection expression that collects a deduplicated set of such substitutions.
 */
using System;
using System.Collections.Generic;

namespace Zenlavik.Engine
{
    internal class TypeSubstitution
    {
        public MathInfo Variable;
        public MathInfo TypeValue;

        public TypeSubstitution(MathInfo variable, MathInfo typeValue)
        {
            Variable = variable;
            TypeValue = typeValue;
        }

        /// <summary>
        /// Summing the two hashes means a substitution and its swapped form hash alike; equality
        /// still requires each side to match with IsSameAs.
        /// </summary>
        public override int GetHashCode()
        {
            return Variable.GetHashCode() + TypeValue.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (obj is TypeSubstitution other)
            {
                if (!Variable.IsSameAs(other.Variable)) return false;
                if (!TypeValue.IsSameAs(other.TypeValue)) return false;

                return true;
            }

            return false;
        }

        public override string ToString()
        {
            return $"TypeSubstitution: {Variable} = {TypeValue}";
        }
    }

    internal class TypeIntersection
    {
        public MathInfo IntersectionExpr;
        /// <summary>
        /// Deduplication relies on TypeSubstitution's Equals and GetHashCode overrides.
        /// </summary>
        public HashSet<TypeSubstitution> Substitutions = new HashSet<TypeSubstitution>();

        public TypeIntersection(MathInfo expr)
        {
            IntersectionExpr = expr;
        }

        public override string ToString()
        {
            return string
                .Format("TypeIntersection: {0} ({1})", IntersectionExpr, Substitutions.Count);
        }
    }
}
