/*
 * Represents a position inside an expression tree as a list of zero-based parameter indexes,
 * ordered from the root outward. A location can be built by searching a tree for a subexpression
 * by reference, by parsing an @ expression of numbers, or by extending and combining other
 * locations. Get walks a tree along the path, and ToSym and ToExpression turn it back into an @
 * expression. Locations order lexicographically, with a prefix sorting before its extensions. The
 * MathInfo and MathOnlyObj overloads mirror each other step for step.
 */
using System.Collections.Generic;
using System.Linq;

namespace Pelvetro.Engine
{
    public class MathLocation
    {
        /// <summary>
        /// Entry k picks a child of the node reached after k steps. Tree parameters are read
        /// 1-based, so every stored index is shifted by one when it is used.
        /// </summary>
        readonly List<int> parameterTree = new();

        /// <summary>
        /// Matching is by reference identity, so a structurally equal copy of subExpr is not found
        /// and null is returned.
        /// </summary>
        public static MathLocation Create(MathOnlyObj expr, MathOnlyObj subExpr)
        {
            MathLocation loc = new();
            if (!loc.Find(expr, subExpr))
            {
                return null;
            }

            // Find appends indexes while its recursion unwinds, so the list starts at the deepest
            // step. For example, the second parameter of the root's first parameter comes out as
            // [1, 0] and is reversed to [0, 1].
            loc.parameterTree.Reverse();
            return loc;
        }

        public static MathLocation Create(MathInfo expr, MathInfo subExpr)
        {
            MathLocation loc = new();
            if (!loc.Find(expr, subExpr))
            {
                return null;
            }

            loc.parameterTree.Reverse();
            return loc;
        }

        /// <summary>
        /// No reversal here, because FromSym reads the @ parameters in root-first order already.
        /// </summary>
        public static MathLocation CreateFromAtExpr(MathInfo atExpr)
        {
            MathLocation loc = new();
            if (!loc.FromSym(atExpr))
            {
                return null;
            }

            return loc;
        }

        /// <summary>
        /// The absolute path is copied and the relative steps are appended, so neither input is
        /// modified.
        /// </summary>
        public static MathLocation Combine(MathLocation absoluteLoc, MathLocation relativeLoc)
        {
            MathLocation loc = new(absoluteLoc);
            foreach (int i in relativeLoc.parameterTree)
            {
                loc.parameterTree.Add(i);
            }

            return loc;
        }

        /// <summary>
        /// Lexicographic comparison where a proper prefix is LessThan. For example, [0, 1] against
        /// [0, 1, 2] is LessThan, and [0, 2] against [0, 1, 5] is GreaterThan at the second entry.
        /// </summary>
        public static LocationCompare Compare(MathLocation location1, MathLocation location2)
        {
            int i = 0;
            while ((i < location1.parameterTree.Count) && (i < location2.parameterTree.Count))
            {
                if (location1.parameterTree[i] < location2.parameterTree[i])
                {
                    return LocationCompare.LessThan;
                }

                if (location1.parameterTree[i] > location2.parameterTree[i])
                {
                    return LocationCompare.GreaterThan;
                }

                i++;
            }

            if (location1.parameterTree.Count == location2.parameterTree.Count)
            {
                return LocationCompare.Equal;
            }

            if (location1.parameterTree.Count < location2.parameterTree.Count)
            {
                return LocationCompare.LessThan;
            }

            return LocationCompare.GreaterThan;
        }

        /// <summary>
        /// Returns the steps of child below parent, or null when parent is not a prefix of child.
        /// For example, [0, 1] and [0, 1, 3, 2] give [3, 2], and two equal paths give an empty
        /// location.
        /// </summary>
        public static MathLocation Difference(MathLocation parent, MathLocation child)
        {
            if (parent.parameterTree.Count <= child.parameterTree.Count)
            {
                for (int i = 0; i < parent.parameterTree.Count; i++)
                {
                    if (parent.parameterTree[i] != child.parameterTree[i])
                    {
                        return null;
                    }
                }

                MathLocation f = new();
                for (int i = parent.parameterTree.Count; i < child.parameterTree.Count; i++)
                {
                    // Add returns a new instance, so f must be reassigned on each step.
                    f = f.Add(child.parameterTree[i]);
                }

                return f;
            }

            return null;
        }

        public int Count
        {
            get { return parameterTree.Count; }
        }

        public MathLocation()
        {
        }

        public MathLocation(MathLocation location)
        {
            parameterTree.AddRange(location.parameterTree);
        }

        public MathLocation(IEnumerable<int> locationList)
        {
            parameterTree.AddRange(locationList);
        }

        /// <summary>
        /// An out-of-range index yields -1 instead of throwing, and -1 is never a valid step.
        /// </summary>
        public int this[int index]
        {
            get
            {
                if (index < 0)
                {
                    return -1;
                }

                if (index >= parameterTree.Count)
                {
                    return -1;
                }

                return parameterTree[index];
            }
        }

        /// <summary>
        /// Summing 123 * i ignores order, so [0, 1] and [1, 0] collide. Equal paths still always
        /// hash the same, which is what Equals requires.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 0;
            foreach (int i in parameterTree)
            {
                hash += 123 * i;
            }

            return hash;
        }
        /// <summary>
        /// Equal means the same length and the same index at every position.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is MathLocation ml)
            {
                if (Compare(this, ml) == LocationCompare.Equal)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Each step becomes a numeric parameter of an @ node, in root-first order, and the node is
        /// typed as a location.
        /// </summary>
        public MathInfo ToSym(ITypeComparer typeComparer)
        {
            IEnumerable<MathInfo> list = parameterTree.Select(i => MathCommon.NewNumber(i, typeComparer));
            return new MathInfo(NamesCore.At, list, null, Predefined.TypeLocation, typeComparer);
        }

        public MathOnlyObj ToExpression()
        {
            MathOnlyObj atExpr = new(NamesCore.At);
            foreach (MathOnlyObj numExpr in parameterTree.Select(i => MathCommon.NewNumber(i)))
            {
                atExpr.Add(numExpr);
            }

            return atExpr;
        }

        /// <summary>
        /// Accepts either @(a, b, ...) with numeric parameters or a bare number m, which becomes
        /// the one-step path [m]. After a false return, the list can still hold the indexes read
        /// before the non-numeric parameter.
        /// </summary>
        public bool FromSym(MathInfo atExpr)
        {
            parameterTree.Clear();

            if (atExpr.NameID == NamesCore.At)
            {
                foreach (MathInfo expr in atExpr.Parameters)
                {
                    if ((expr.NameID == NamesMath.Num) && (expr.Value != null))
                    {
                        parameterTree.Add((int)expr.Value.Value);
                    }
                    else
                    {
                        return false;   // @(a, b, ...) where a, b, etc. are nor numeric constant
                    }
                }
            }
            else if ((atExpr.NameID == NamesMath.Num) && (atExpr.Value != null))   // @m where m in numeric constant
            {
                parameterTree.Add((int)atExpr.Value.Value);
            }
            else
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Same rules as FromSym, but the parameters are enumerated directly from the MathOnlyObj.
        /// </summary>
        public bool FromExpression(MathOnlyObj atExpr)
        {
            parameterTree.Clear();

            if (atExpr.NameID == NamesCore.At)
            {
                foreach (MathOnlyObj expr in atExpr)
                {
                    if ((expr.NameID == NamesMath.Num) && (expr.Value != null))
                    {
                        parameterTree.Add((int)expr.Value.Value);
                    }
                    else
                    {
                        return false;   // @(a, b, ...) where a, b, etc. are nor numeric constant
                    }
                }
            }
            else if ((atExpr.NameID == NamesMath.Num) && (atExpr.Value != null))   // @m where m in numeric constant
            {
                parameterTree.Add((int)atExpr.Value.Value);
            }
            else
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Non-mutating: it returns a copy that is one step deeper.
        /// </summary>
        public MathLocation Add(int parameterNumber)
        {
            MathLocation loc = new();
            loc.parameterTree.AddRange(parameterTree);
            loc.parameterTree.Add(parameterNumber);
            return loc;
        }

        /// <summary>
        /// Depth-first search in which the first match in parameter order wins. On success, each
        /// frame on the path back up appends its own index, which builds the path from the leaf
        /// upward.
        /// </summary>
        private bool Find(MathInfo expr, MathInfo subExpr)
        {
            if (ReferenceEquals(subExpr, expr))
            {
                return true;
            }

            for (int i = 0; i < expr.ParameterCount; i++)
            {
                MathInfo parExpr = expr.Parameter(i + 1);
                if (Find(parExpr, subExpr))
                {
                    parameterTree.Add(i);
                    return true;
                }
            }

            return false;
        }

        private bool Find(MathOnlyObj expr, MathOnlyObj subExpr)
        {
            if (ReferenceEquals(subExpr, expr))
            {
                return true;
            }

            for (int i = 0; i < expr.ParameterCount; i++)
            {
                MathOnlyObj parExpr = expr.Parameter(i + 1);
                if (Find(parExpr, subExpr))
                {
                    parameterTree.Add(i);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// An empty path returns expr itself. Any step that is negative or beyond the current
        /// node's parameter count makes the result null, not a partial match.
        /// </summary>
        public MathOnlyObj Get(MathOnlyObj expr)
        {
            MathOnlyObj subExpr = expr;
            foreach (int paramNo in parameterTree)
            {
                if ((paramNo >= 0) && (paramNo < subExpr.ParameterCount))
                {
                    subExpr = subExpr.Parameter(paramNo + 1);
                }
                else
                {
                    return null;
                }
            }

            return subExpr;
        }

        /// <summary>
        /// Same walk as the MathOnlyObj overload, applied to MathInfo trees.
        /// </summary>
        public MathInfo Get(MathInfo expr)
        {
            MathInfo subExpr = expr;
            foreach (int paramNo in parameterTree)
            {
                if ((paramNo >= 0) && (paramNo < subExpr.ParameterCount))
                {
                    subExpr = subExpr.Parameter(paramNo + 1);
                }
                else
                {
                    return null;
                }
            }

            return subExpr;
        }

        /// <summary>
        /// Mutates in place by dropping the deepest step. It returns false only when the location
        /// is already the root.
        /// </summary>
        public bool Parent()
        {
            if (parameterTree.Count > 0)
            {
                parameterTree.RemoveAt(parameterTree.Count - 1);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Removes and returns the root-most step, which leaves a path relative to that child. It
        /// returns -1 when the path is empty, matching the indexer's out-of-range value.
        /// </summary>
        public int Child()
        {
            int childID = -1;
            if (parameterTree.Count > 0)
            {
                childID = parameterTree[0];
                parameterTree.RemoveAt(0);
            }

            return childID;
        }

        /// <summary>
        /// Produces text such as "MathLocation - @[0, 2]", and "MathLocation - @[]" for the root.
        /// </summary>
        public override string ToString()
        {
            string str = "MathLocation - @[";
            bool first = true;
            foreach (int paramNo in parameterTree)
            {
                if (first)
                {
                    str += paramNo.ToString();
                    first = false;
                }
                else
                {
                    str = str + ", " + paramNo.ToString();
                }
            }

            return str + "]";
        }

        public bool IsSameAs(MathLocation expandLocation)
        {
            return Compare(this, expandLocation) == LocationCompare.Equal;
        }

        /// <summary>
        /// True when this path is a prefix of loc. That includes equal paths and an empty this,
        /// which is a parent of every location.
        /// </summary>
        public bool IsParent(MathLocation loc)
        {
            if (loc.parameterTree.Count < parameterTree.Count)
            {
                return false;
            }

            for (int i = 0; i < parameterTree.Count; i++)
            {
                if (loc.parameterTree[i] != parameterTree[i])
                {
                    return false;
                }
            }

            return true;
        }
    }
}
