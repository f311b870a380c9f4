/*
 * Represents a constraint between two DefinedType sides: a subtype relation by default, or
 * equality when Equality is set, and converts to and from symbolic Subtype or Equal expressions.
 * Constructors that build sides from expressions call InitializeUniqueTypes on each side. Split
 * recursively turns pairs involving map types into the two-parameter Subtype and Equal conditions
 * reported by the ITypeComparer, reusing child DefinedType objects that match by name ID.
 * GetVariablePairType reports where a given variable occurs, telling a side that is exactly the
 * variable apart from one that merely contains it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zenlavik.Engine
{
    /// <summary>
    /// The TermPair class is the expression of inequality or equality between the left type and right type.
    /// </summary>
    class TermPair
    {
        internal bool Equality { get; private set; }
        /// <summary>
        /// Only the copy constructor assigns Level; every other constructor leaves it at 0.
        /// </summary>
        internal int Level { get; private set; }
        internal DefinedType LHSType { get; private set; }
        internal DefinedType RHSType { get; private set; }

        /// <summary>
        /// Uses the given DefinedType objects as they are; unlike the expression constructors it
        /// does not call InitializeUniqueTypes.
        /// </summary>
        internal TermPair(DefinedType resultType, DefinedType parentParamType, bool equality = false)
        {
            LHSType = resultType;
            RHSType = parentParamType;
            Equality = equality;
        }

        internal TermPair(MathInfo leftExpr, MathInfo rightExpr, ITypeComparer typeComparer)
        {
            LHSType = new DefinedType(leftExpr, typeComparer);
            LHSType.InitializeUniqueTypes();
            RHSType = new DefinedType(rightExpr, typeComparer);
            RHSType.InitializeUniqueTypes();
            Equality = false;
        }

        internal TermPair(MathInfo leftExpr, MathInfo rightExpr, bool equality, ITypeComparer typeComparer)
        {
            LHSType = new DefinedType(leftExpr, typeComparer);
            LHSType.InitializeUniqueTypes();
            RHSType = new DefinedType(rightExpr, typeComparer);
            RHSType.InitializeUniqueTypes();
            Equality = equality;
        }

        /// <summary>
        /// Each side is a new DefinedType built from the source's, and the replace methods only
        /// reassign this pair's own properties, so changing a side of the copy never changes the
        /// source pair.
        /// </summary>
        internal TermPair(TermPair pair)
        {
            Level = pair.Level;
            Equality = pair.Equality;
            LHSType = new DefinedType(pair.LHSType);
            RHSType = new DefinedType(pair.RHSType);
        }

        internal bool Contains(MathInfo expr)
        {
            // The left side is checked first; a match on either side is enough.
            if (LHSType.UniqueType.Contains(expr))
                return true;
            if (RHSType.UniqueType.Contains(expr))
                return true;
            return false;
        }

        /// <summary>
        /// Splits a pair involving map types into the pairs given by the subtype conditions of its types.
        /// </summary>
        internal IEnumerable<TermPair> Split(ITypeComparer typeComparer)
        {
            // A pair is returned unsplit when either side is a type location variable, or when
            // neither side is a map type.
            if (LHSType.Category == TypeCategory.TypeLocationVariable || RHSType.Category == TypeCategory.TypeLocationVariable)
            {
                yield return this;
                yield break;
            }
            if (LHSType.Category != TypeCategory.MapType && RHSType.Category != TypeCategory.MapType)
            {
                yield return this;
                yield break;
            }
            // A map-type side is compared through its unique type, any other side through its
            // original type.
            MathInfo leftUnique = LHSType.OriginalType;
            if (LHSType.Category == TypeCategory.MapType)
                leftUnique = LHSType.UniqueType;
            MathInfo rightUnique = RHSType.OriginalType;
            if (RHSType.Category == TypeCategory.MapType)
                rightUnique = RHSType.UniqueType;
            bool subtypePairs = false;
            // Only two-parameter Subtype or Equal conditions become new pairs; every other
            // condition is ignored.
            foreach (var subTypeCmp in typeComparer.GetSubtypeConditions(leftUnique, rightUnique))
            {
                if (subTypeCmp.NameID == NamesCore.Subtype && subTypeCmp.ParameterCount == 2)
                {
                    MathInfo newLeft = subTypeCmp.Parameter(1);
                    MathInfo newRight = subTypeCmp.Parameter(2);
                    // A condition that merely restates this pair's own unique types is skipped
                    // rather than split again.
                    if(!newLeft.IsSameAs(LHSType.UniqueType) || !newRight.IsSameAs(RHSType.UniqueType))
                    {
                        // Each new side is looked up first among the left type's children, then
                        // the right's, so existing DefinedType objects are reused before a new one
                        // is built.
                        DefinedType leftType = GetDefinedType(newLeft, LHSType.ChildDefinedTypes, RHSType.ChildDefinedTypes, typeComparer);
                        DefinedType rightType = GetDefinedType(newRight, LHSType.ChildDefinedTypes, RHSType.ChildDefinedTypes, typeComparer);
                        // A Subtype condition yields a non-equality pair, which is split again so
                        // nested map types are broken down too.
                        TermPair splitTypePair = new TermPair(leftType, rightType, false);
                        subtypePairs = true;
                        foreach (var splitPair in splitTypePair.Split(typeComparer))
                            yield return splitPair;
                    }
                }
                else if (subTypeCmp.NameID == NamesLogic.Equal && subTypeCmp.ParameterCount == 2)
                {
                    MathInfo newLeft = subTypeCmp.Parameter(1);
                    MathInfo newRight = subTypeCmp.Parameter(2);
                    if(!newLeft.IsSameAs(LHSType.UniqueType) || !newRight.IsSameAs(RHSType.UniqueType))
                    {
                        DefinedType leftType = GetDefinedType(newLeft, LHSType.ChildDefinedTypes, RHSType.ChildDefinedTypes, typeComparer);
                        DefinedType rightType = GetDefinedType(newRight, LHSType.ChildDefinedTypes, RHSType.ChildDefinedTypes, typeComparer);
                        // An Equal condition yields an equality pair, split the same way.
                        TermPair splitTypePair = new TermPair(leftType, rightType, true);
                        subtypePairs = true;
                        foreach (var splitPair in splitTypePair.Split(typeComparer))
                            yield return splitPair;
                    }
                }
            }
            // When no condition produced a new pair the pair itself is yielded, so Split never
            // returns an empty sequence.
            if(!subtypePairs)
                yield return this;
        }

        /// <summary>
        /// Matches on the top-level NameID only, so parameters are not compared; null lists and
        /// entries without a UniqueType are skipped. With no match, a new initialized DefinedType
        /// is built from typeExpr.
        /// </summary>
        private static DefinedType GetDefinedType(MathInfo typeExpr, DefinedTypeList definedTypeList1, DefinedTypeList definedTypeList2, ITypeComparer typeComparer)
        {
            if (definedTypeList1 != null)
            {
                foreach (DefinedType dt in definedTypeList1.Types)
                {
                    if (dt.UniqueType != null && dt.UniqueType.NameID == typeExpr.NameID)
                        return dt;
                }
            }
            if (definedTypeList2 != null)
            {
                foreach (DefinedType dt in definedTypeList2.Types)
                {
                    if (dt.UniqueType != null && dt.UniqueType.NameID == typeExpr.NameID)
                        return dt;
                }
            }
            DefinedType defType = new DefinedType(typeExpr, typeComparer);
            defType.InitializeUniqueTypes();
            return defType;
        }

        internal void ReplaceLHSType(DefinedType definedType)
        {
            LHSType = definedType;
        }

        internal void ReplaceRHSParameter(DefinedType definedType)
        {
            RHSType = definedType;
        }

        internal TermPairVariableType GetVariablePairType(MathInfo variable)
        {
            // A side counts as simple only when it is exactly the variable and the other side does
            // not mention the variable's name; otherwise the checks fall through to the complex
            // cases, where the left side is tested before the right.
            if (LHSType.UniqueType.IsSameAs(variable) && ! RHSType.UniqueType.Contains(variable.NameID))
                return TermPairVariableType.LeftSimple;
            if (RHSType.UniqueType.IsSameAs(variable) && !LHSType.UniqueType.Contains(variable.NameID))
                return TermPairVariableType.RightSimple;
            if (LHSType.UniqueType.Contains(variable))
            {
                // A left side headed by ResultType is reported separately from other compound left
                // sides.
                if (LHSType.UniqueType.NameID != NamesCore.ResultType)
                    return TermPairVariableType.LeftComplex;
                else
                    return TermPairVariableType.LeftIsResultType;
            }
            if (RHSType.UniqueType.Contains(variable))
                return TermPairVariableType.RightComplex;

            return TermPairVariableType.None;
        }

        #region ToString and ToSym

        public override string ToString()
        {
            return String.Format("TermPair - ({0}, {1})", LHSType.UniqueType, RHSType.UniqueType);
        }

        /// <summary>
        /// Accepts only a Subtype expression and leaves Equality false, so the Equal form that
        /// ToSym produces for equality pairs makes this constructor throw.
        /// </summary>
        public TermPair(MathInfo symExpr, ITypeComparer typeComparer)
        {
            if (symExpr.NameID != NamesCore.Subtype)
                throw new Exception("Invalid expression");
            MathInfo leftExpr = symExpr.Parameter(1);
            MathInfo rightExpr = symExpr.Parameter(2);
            LHSType = new DefinedType(leftExpr, typeComparer);
            LHSType.InitializeUniqueTypes();
            RHSType = new DefinedType(rightExpr, typeComparer);
            RHSType.InitializeUniqueTypes();
        }

        internal MathInfo ToSym(ITypeComparer typeComparer)
        {
            // Wraps the two unique types in Equal or Subtype with a boolean result type; for
            // non-equality pairs this is the form the expression constructor reads back.
            return new MathInfo(
                (Equality ? NamesLogic.Equal : NamesCore.Subtype), 
                MathCommon.GetParameters(LHSType.UniqueType, RHSType.UniqueType, null, null, null), null, 
                Predefined.TypeBool, typeComparer);
        }

        #endregion
    }
}
