using System;

namespace Pelvetro.Engine
{

    /// <summary>
    /// This class marks a spot in an MathOnlyObj tree for use in track changes (among other things).   
    /// </summary>
    public class HighlightMark
    {
        public static LocationCompare Compare(HighlightMark mark1, HighlightMark mark2)
        {
            // Marks on different root expressions give Undefined. Otherwise they are ordered by
            // location, and ties are broken by text position. Neither mark may be null.
            LocationCompare compareResult = LocationCompare.Undefined;
            if (mark1.Expr == mark2.Expr)
            {
                compareResult = MathLocation.Compare(mark1.ExprLocation, mark2.ExprLocation);
                if (compareResult == LocationCompare.Equal)
                {
                    //OK, at this point we're on the same object, but the marks might be at different points on that object.
                    if (mark1.TextPosition < mark2.TextPosition)
                        compareResult = LocationCompare.LessThan;
                    else if (mark1.TextPosition > mark2.TextPosition)
                        compareResult = LocationCompare.GreaterThan;
                }
            }
            return compareResult;
        }

        /// <summary>
        /// Find a mark in sub object of the expression with out a life time mark.
        /// </summary>
        public static HighlightMark GetMark(MathOnlyObj expr, MathOnlyObj rootExpr, MarkType whichMark)
        {
            // The search is pre-order. The first object that has a highlight property ends it, so
            // a mismatch there returns null and its children are never searched.
            HighlightProperty property = expr.GetHighlightProperty();
            if (property != null)
            {
                if (property.MarkStart == whichMark)
                    return new HighlightMark(rootExpr, MathLocation.Create(rootExpr, expr), property.HighlightStart, property.MarkStart);
                else
                {
                    if (property.MarkEnd == whichMark)
                        return new HighlightMark(rootExpr, MathLocation.Create(rootExpr, expr), property.HighlightEnd, property.MarkEnd);
                    else
                        return null;
                }
            }
            
            foreach (MathOnlyObj subExpr in expr)
            {
                HighlightMark retVal = GetMark(subExpr, rootExpr, whichMark);
                if (retVal != null)
                    return retVal;
            }
            return null;
        }

        public int TextPosition { get; set; }
        public MathLocation ExprLocation { get; set; }
        public MathOnlyObj Expr { get; set; }
        public MarkType WhichMark {get; set;}

        /// <summary>
        /// Create a mark that indicates the next beginning/end mark.
        /// </summary>
        public HighlightMark(MarkType whichMark)
        {
            // Expr and ExprLocation stay null.
            WhichMark = whichMark;
        }

        public HighlightMark(MathOnlyObj expr, MarkType whichMark, bool deepSearch = true)
        {
            Expr = expr;
            WhichMark = whichMark;
            //Find the beginning and empty marks and their location and position.
            if (deepSearch)
            {
                if (!FindMark(expr, expr, whichMark))
                {
                    ExprLocation = new MathLocation();
                    TextPosition = 0;
                }
            }
            else
                FindExprMark(expr, expr, whichMark);
        }

        public HighlightMark(MathOnlyObj expr, MathLocation location, int textPos, MarkType whichMark)
        {
            Expr = expr; 
            ExprLocation = location;
            TextPosition = textPos;
            WhichMark = whichMark;
        }

        public HighlightMark(HighlightMark originalMark, MarkType whichMark)
        {
            // The location is copied so that shifting one mark cannot alter the other. Expr is
            // shared, and WhichMark is replaced.
            ExprLocation = originalMark.ExprLocation != null ? new MathLocation(originalMark.ExprLocation) : null;
            TextPosition = originalMark.TextPosition;
            Expr = originalMark.Expr;
            WhichMark = whichMark;
        }

        /// <summary>
        /// Find the beginning and end marks in a tree of math objects and set the object's current position.
        /// </summary>
        /// <param name="expr">The root expression in which the sub epression is relative to.</param>
        /// <param name="subExpr">The search expression.</param>
        protected bool FindExprMark(MathOnlyObj expr, MathOnlyObj subExpr, MarkType whichMark)
        {
            HighlightProperty property = subExpr.GetHighlightProperty();
            if (property != null)
            {
                // The start mark is checked before the end mark. If both match, the start position
                // wins.
                if (property.MarkStart == whichMark)
                {
                    TextPosition = property.HighlightStart;
                    ExprLocation = MathLocation.Create(expr, subExpr);
                    return true;

                }
                if (property.MarkEnd == whichMark)
                {
                    TextPosition = property.HighlightEnd;
                    ExprLocation = MathLocation.Create(expr, subExpr);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Find the beginning and end marks in a tree of math objects and set the object's current position.
        /// </summary>
        /// <param name="expr">The root expression in which the sub epression is relative to.</param>
        /// <param name="subExpr">The search expression.</param>
        protected bool FindMark(MathOnlyObj expr, MathOnlyObj subExpr, MarkType whichMark)
        {
            if (FindExprMark(expr, subExpr, whichMark))
                return true;
            foreach (MathOnlyObj subSubExpr in subExpr)
            {
                if (FindMark(expr, subSubExpr, whichMark))
                    return true;
            }
            return false;
        }

        public override int  GetHashCode()
        {
 	        // ExprLocation must not be null here or in Equals. For example, TextPosition 2
 	        // contributes 3462 before the location hash is added. Marks that are equal always
 	        // share position and location, so they also share this hash.
 	        return TextPosition * 1731 + ExprLocation.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            HighlightMark mark = obj as HighlightMark;
            if (mark != null)
            {
                if (!(Expr == mark.Expr))
                    return false;
                if (!ExprLocation.Equals(mark.ExprLocation))
                    return false;
                if (TextPosition != mark.TextPosition)
                    return false;
                return true;
            }
            return false;
        }

        public HighlightMark ShiftLocation(MathOnlyObj expr)
        {
            // This re-roots the mark at expr. The new location is the path from expr to the old
            // root, followed by the old location. When no relative location exists, this same
            // instance is returned.
            MathLocation relativeLocation = MathLocation.Create(expr, Expr);
            if (relativeLocation != null)
            {
                MathLocation location = MathLocation.Combine(relativeLocation, ExprLocation);
                return new HighlightMark(this, WhichMark) { Expr = expr, ExprLocation = location };
            }
            else
                return this;
        }
    }
}
