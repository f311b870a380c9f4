/*
 * Gives a type definition expression a hashable key, for use where type expressions must be
 * compared by structure. The type part, and an optional conditions part, are looked up in a static
 * concurrent table so that equal expressions found there reuse one MathOnlyObj. The hash comes
 * from the name IDs of the type expression, and equality compares type and conditions with
 * IsSameAs.
 */
using System;
using System.Collections.Concurrent;


namespace Pelvetro.Engine
{
    public class MathTypeKey : IEquatable<MathTypeKey>
    {
        /// <summary>
        /// Static and concurrent, so all keys on all threads share it. Lookups go through
        /// MathOnlyObj's own Equals and GetHashCode.
        /// </summary>
        static readonly ConcurrentDictionary<MathOnlyObj, MathOnlyObj> typesList = [];

        readonly MathOnlyObj typeDef;
        readonly MathOnlyObj typeDefConditions;
        private int hash;

        static MathOnlyObj GetTypeExpression(MathOnlyObj typeExpr)
        {
            if (typesList.TryGetValue(typeExpr, out MathOnlyObj typeDef))
            {
                return typeDef;
            }

            var newTypeDef = new MathOnlyObj(typeExpr);
            _ = typesList.TryAdd(newTypeDef, newTypeDef);
            return newTypeDef;
        }

        public bool Valid = true;

        public MathTypeKey(MathOnlyObj typeDefinition)
        {
            // In a type definition with one parameter, that parameter gives the type; a second
            // parameter gives the conditions.
            if (NamesCode.IsTypeDefinition(typeDefinition.NameID, typeDefinition.ParameterCount))
            {
                if (typeDefinition.ParameterCount == 1 || typeDefinition.ParameterCount == 2)
                {
                    typeDef = GetTypeExpression(typeDefinition.Parameter(1));
                    CalculateHash();
                    if (typeDefinition.ParameterCount == 2)
                    {
                        typeDefConditions = GetTypeExpression(typeDefinition.Parameter(2));
                    }
                }
            }

            // Anything else, including a type definition with another parameter count, keeps a
            // copy of the whole expression as the type and marks the key not Valid.
            if (typeDef == null)
            {
                typeDef = new MathOnlyObj(typeDefinition);
                CalculateHash();
                Valid = false;
            }            
        }

        public MathTypeKey(MathInfo typeDefinition)
        {
            typeDef = GetTypeExpression(new MathOnlyObj(typeDefinition));
            CalculateHash();
        }

        private void CalculateHash()
        {
            hash = 1;
            foreach (var i in typeDef.ToNameIDList())
            {
                // Example: name IDs 5 and 7 give 1*31+5 = 36, then 36*31+7 = 1123.
                hash = (hash * 31) + i;
            }
            if(typeDefConditions != null)
            {
                foreach (var i in typeDefConditions.ToNameIDList())
                {
                    hash = (hash * 31) + i;
                }
            }
        }

        public override int GetHashCode()
        {
            return hash;
        }

        public override bool Equals(object other)
        {
            return other is MathTypeKey otherKey && Equals(otherKey);
        }

        public bool Equals(MathTypeKey other)
        {
            var result = typeDef.IsSameAs(other.typeDef);
            if (result)
            {
                var typeValuesNull = typeDefConditions == null;
                var otherValuesNull = other.typeDefConditions == null;
                // Conditions are compared only when both keys have them. If exactly one key has
                // conditions the keys differ, and if neither has them the type comparison decides.
                if (!typeValuesNull && !otherValuesNull)
                {
                    result = typeDefConditions.IsSameAs(other.typeDefConditions);
                }
                else if (typeValuesNull != otherValuesNull)
                {
                    result = false;
                }
            }

            return result;
        }

        public override string ToString()
        {
            return "MathTypeKey : " + typeDef.ToString();
        }
    }
}
