/*
 * Sorts the term pairs that mention one type variable by where that variable appears, then builds
 * a setting for the variable from them. The constructor walks every pair once and checks each side
 * on its own. A side that is exactly the variable files the pair as a left or right pair, unless
 * the other side also mentions the variable. A side with the variable under a To type files it as
 * a map pair. A side with the variable inside a parameter files it as a parameter pair.
 * BuildSetting gives no setting when any map pair exists, and otherwise prefers the right-hand
 * result over the left one.
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace Pelvetro.Engine
{
    internal class TypePairs
    {
        /// <summary>
        /// Set to true by BuildLeftSetting when at least one left pair exists; nothing in this
        /// class resets it.
        /// </summary>
        internal bool LeftSetting = false;

        /// <summary>
        /// Pairs whose left side is exactly the type variable; BuildLeftSetting intersects their
        /// right sides.
        /// </summary>
        internal readonly List<TermPair> LeftPairs = new List<TermPair>();
        /// <summary>
        /// Pairs whose right side is exactly the type variable; BuildRightSetting unions their left
        /// sides.
        /// </summary>
        internal readonly List<TermPair> RightPairs = new List<TermPair>();
        /// <summary>
        /// Pairs where the variable sits inside a To type on either side. Any entry makes
        /// BuildSetting return null. A pair can be added once per side.
        /// </summary>
        internal readonly List<TermPair> MapPairs = new List<TermPair>();
        /// <summary>
        /// Pairs where the variable sits inside a parameter of a side that has no To type
        /// containing it.
        /// </summary>
        internal readonly List<TermPair> ParameterPairs = new List<TermPair>();

        public TypePairs(MathInfo typeVariable, TermPairs pairsList)
        {
            foreach (TermPair nextPair in pairsList.Pairs)
            {
                MathInfo lhsType = nextPair.LHSType.UniqueType;
                MathInfo rhsType = nextPair.RHSType.UniqueType;
                // Each side is tested independently, so one pair can land in a left or right list
                // and also in MapPairs or ParameterPairs. For example, T1 paired with Integer goes
                // to LeftPairs. T1 paired with List<T1> is not filed as left, because the other
                // side contains T1 again.
                if (lhsType.IsSameAs(typeVariable))
                {
                    if (!rhsType.Contains(typeVariable))
                        LeftPairs.Add(nextPair);
                }
                else if (HasMapContaining(typeVariable, lhsType))
                {
                    MapPairs.Add(nextPair);
                }
                else if (HasParameterContaining(typeVariable, lhsType))
                {
                    ParameterPairs.Add(nextPair);
                }

                if (rhsType.IsSameAs(typeVariable))
                {
                    if (!lhsType.Contains(typeVariable))
                        RightPairs.Add(nextPair);
                }
                else if (HasMapContaining(typeVariable, rhsType))
                {
                    MapPairs.Add(nextPair);
                }
                else if (HasParameterContaining(typeVariable, rhsType))
                {
                    ParameterPairs.Add(nextPair);
                }
            }
        }

        /// <summary>
        /// Looks one level down: the result is true when some direct parameter of typeExpr contains
        /// the variable at any depth. It is tried only after HasMapContaining has found no To type
        /// holding the variable.
        /// </summary>
        private bool HasParameterContaining(MathInfo typeVariable, MathInfo typeExpr)
        {
            foreach (MathInfo nextParam in typeExpr)
            {
                if (nextParam.Contains(typeVariable))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Searches the whole tree for a node named To that contains the variable. Each node is
        /// checked before its parameters are visited.
        /// </summary>
        private bool HasMapContaining(MathInfo typeVariable, MathInfo typeExpr)
        {
            if (typeExpr.NameID == NamesTypes.To && typeExpr.Contains(typeVariable))
                return true;
            foreach (MathInfo nextParam in typeExpr)
            {
                if (HasMapContaining(typeVariable, nextParam))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// With one left pair, the setting is that pair's right type. With several, for example
        /// right types Integer and Real, it is TypeIntersection(Integer, Real) after Flatten. With
        /// no left pairs it returns null and leaves LeftSetting unchanged.
        /// </summary>
        internal MathInfo BuildLeftSetting(ITypeComparer typeComparer)
        {
            MathInfo leftSetting = null;
            if (LeftPairs.Count > 0)
            {
                if (LeftPairs.Count == 1)
                    leftSetting = LeftPairs.First().RHSType.UniqueType;
                else
                {
                    leftSetting = new MathInfo(NamesCore.TypeIntersection, LeftPairs
                        .Select(pair => pair.RHSType.UniqueType), null, Predefined.TypeType, typeComparer);

                    leftSetting = leftSetting.Flatten();
                }
                LeftSetting = true;
            }
            return leftSetting;
        }

        /// <summary>
        /// Mirror of BuildLeftSetting that uses left types and TypeUnion: left types String and
        /// Integer give a flattened TypeUnion(String, Integer). Unlike the left builder, it does
        /// not touch LeftSetting.
        /// </summary>
        internal MathInfo BuildRightSetting(ITypeComparer typeComparer)
        {
            MathInfo rightSetting = null;
            if (RightPairs.Count > 0)
            {
                if (RightPairs.Count == 1)
                    rightSetting = RightPairs.First().LHSType.UniqueType;
                else
                {
                    rightSetting = new MathInfo(NamesCore.TypeUnion, RightPairs
                        .Select(pair =>pair.LHSType.UniqueType), null, Predefined.TypeType, typeComparer);

                    rightSetting = rightSetting.Flatten();
                }
            }
            return rightSetting;
        }

        /// <summary>
        /// Returns null when a map pair exists or when both side lists are empty.
        /// </summary>
        internal MathInfo BuildSetting(ITypeComparer typeComparer)
        {
            if (MapPairs.Count > 0)
                return null;

            MathInfo rightSetting = BuildRightSetting(typeComparer);
            // BuildLeftSetting is called even when the right setting wins, because it sets
            // LeftSetting as a side effect.
            MathInfo leftSetting = BuildLeftSetting(typeComparer);

            // always use the right setting because the left setting
            // should be an intersection of right setting with staticly 
            // determined type - the right setting does not need the
            // requirement of the static setting.
            if (rightSetting == null)
                return leftSetting;
            else
                return rightSetting;
        }
    }
}
