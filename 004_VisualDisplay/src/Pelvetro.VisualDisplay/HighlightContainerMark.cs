/*
 * Extends a highlight mark with the ExpressionContainer it belongs to and a MathLocation path of
 * child indexes leading from that container down to the marked SymExpression. GetContainerMark
 * searches a container tree depth first for the first expression that carries the requested mark,
 * and it builds the path as the recursion unwinds. CompareContainers orders two such marks by
 * their paths and falls back to the base Compare when both paths match.
 */
using Pelvetro.Engine;

namespace Pelvetro.VisualDisplay
{
    public class HighlightContainerMark : HighlightMark
    {
        /// <summary>
        /// When the two marks belong to different containers, the default LocationCompare value is
        /// returned and no paths are compared.
        /// </summary>
        public static LocationCompare CompareContainers(HighlightContainerMark mark1, HighlightContainerMark mark2)
        {
            var retVal = default(LocationCompare);
            if(mark1.Container == mark2.Container)
            {
                retVal = MathLocation.Compare(mark1.ContainerLocation, mark2.ContainerLocation);
                if(retVal == LocationCompare.Equal)
                {
                    return Compare(mark1, mark2);
                }
            }
            return retVal;
        }
        public static HighlightContainerMark GetContainerMark(ExpressionContainer container, MarkType whichMark)
        {
            int index = 0;
            // Children are visited in container order, so the first marked expression in that
            // order wins.
            foreach(PositionedPaintObj child in container)
            {
                if(child is SymExpression expr)
                {
                    // The search for the mark starts at the expression's own root, so the mark may
                    // sit anywhere inside that expression.
                    var mark = GetMark(expr.MathExpr, expr.MathExpr, whichMark);
                    if(mark != null)
                    {
                        var location = new MathLocation().Add(index);
                        return new HighlightContainerMark(mark, container, location);
                    }
                }
                else if(child is ExpressionContainer childContainer)
                {
                    // The nested search returns a path relative to the child container; that path
                    // is then made relative to this container.
                    var retVal = GetContainerMark(childContainer, whichMark);
                    if(retVal != null)
                    {
                        var childLocation = new MathLocation().Add(index);
                        // The child's own index is combined with the path found below it, and
                        // Container is moved up to this level, so the outermost call returns a
                        // path from the top container.
                        retVal.ContainerLocation = MathLocation.Combine(childLocation, retVal.ContainerLocation);
                        retVal.Container = container;
                        return retVal;
                    }
                }
                // The index counts every child, including ones that are neither expressions nor
                // containers, so it stays equal to the child's position in the container.
                index++;
            }
            return null;
        }
        public MathLocation ContainerLocation { get; set; }
        public ExpressionContainer Container { get; set; }
        public HighlightContainerMark(MarkType whichMark) :
            base(whichMark)
        { }
        public HighlightContainerMark(HighlightMark originalMark, ExpressionContainer container, MathLocation containerLocation) : 
            base(originalMark.WhichMark)
        {
            Container = container;
            ContainerLocation = containerLocation;
            // A new MathLocation is built from the original's ExprLocation rather than reusing the
            // same instance.
            ExprLocation = new MathLocation(originalMark.ExprLocation);
            TextPosition = originalMark.TextPosition;
            Expr = originalMark.Expr;
        }
        /// <summary>
        /// Copies the mark under another MarkType; the container and its path are taken over as the
        /// same references.
        /// </summary>
        public HighlightContainerMark(HighlightContainerMark originalMark, MarkType whichMark) :
            base(originalMark, whichMark)
        {
            ContainerLocation = originalMark.ContainerLocation;
            Container = originalMark.Container;
        }
    }
}
