/*
 * A minimal type comparer that decides subtyping only by type names. Everything is a subtype of
 * Object, parameterless types with the same name match, and Bool fits PatternMatch. Unions and
 * intersections collapse to the type itself when both sides are the same; otherwise a union widens
 * to Object and an intersection narrows to Null. It gives no type instances, subtype conditions or
 * simplifications, and its tri-state answers are only Yes or No.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zenlavik.Engine
{
    public class TypesTypeComparer : BaseTypeComparer
    {
        #region Constructor

        public TypesTypeComparer(IObjectDataProvider dataProvider, IBuildData objectIndex)
            : base(dataProvider, objectIndex)
        {
        }

        #endregion

        #region Methods

        public override WhichTypeComparer WhichComparer
        {
            get { return WhichTypeComparer.TypesTypeComparer; }
        }

        public override TriState IsSubTypeTri(MathInfo subType, MathInfo parentType)
        {
            if (parentType.NameID == NamesTypes.Object)
                return TriState.Yes;
            // Types with parameters never match here unless the parent is Object; List(Int)
            // against List(Int) gives No.
            if (subType.NameID == parentType.NameID && subType.ParameterCount == 0 && parentType.ParameterCount == 0)
                return TriState.Yes;
            if (subType.NameID == NamesTypes.Bool && parentType.NameID == NamesTypes.PatternMatch)
                return TriState.Yes;
            return TriState.No;
        }

        public override TriState IsMapTri(MathInfo typeExpr)
        {
            // A map is recognized only as To with exactly two parameters, for example To(Int,
            // Bool).
            if (typeExpr.NameID != NamesTypes.To || typeExpr.ParameterCount != 2)
                return TriState.No;
            return TriState.Yes;
        }

        public override MathInfo TypeUnion(MathInfo type1, MathInfo type2)
        {
            // Example: Int with Real gives Object, while Int with Int gives Int.
            if (!type1.IsSameAs(type2))
                return Predefined.TypeObject;
            return type1;
        }

        public override MathInfo TypeIntersection(MathInfo type1, MathInfo type2)
        {
            if (!type1.IsSameAs(type2))
                return Predefined.TypeNull;
            return type1;
        }

        public override IEnumerable<MathInfo> GetTypeInstances(MathInfo typeExpr)
        {
            yield break;
        }
        
        /// <summary>
        /// A union or intersection with exactly one member evaluates to that member. Any other
        /// count, including zero, gives Null for an intersection and Object for a union.
        /// Expressions of any other kind return null.
        /// </summary>
        public override MathInfo EvaluateType(MathInfo typeExpr)
        {
            if (typeExpr.NameID == NamesCore.TypeIntersection)
            {
                List<MathInfo> types = typeExpr.Parameters.ToList();
                if(types.Count() != 1)
                    return Predefined.TypeNull;
                else
                    return types.First();
            }
            if (typeExpr.NameID == NamesCore.TypeUnion)
            {
                List<MathInfo> types = typeExpr.Parameters.ToList();
                if (types.Count() != 1)
                    return Predefined.TypeObject;
                else
                    return types.First();
            }
            return null;
        }

        /// <summary>
        /// Always returns null; no simplification is done by this comparer.
        /// </summary>
        public override MathInfo SimplifyType(MathInfo typeExpr)
        {
            return null;
        }

        public override IEnumerable<MathInfo> GetSubtypeConditions(MathInfo subtype, MathInfo parentType)
        {
            yield break;
        }

        #endregion
    }
}
