/*
 * Records a highlighted span as start and end positions plus the kind of mark at each end, and
 * turns it into a TextHighlight term for symbolic use. Two comparisons coexist: IsSameAs treats
 * any two highlight properties as matching, while IsExactSameAs and Equals require all four fields
 * to agree. GetHashCode mixes those same four fields.
 */
using System;

namespace Pelvetro.Engine
{
    public class HighlightProperty : IProperty
    {
        public PropertyType Type { get { return PropertyType.Highlight; } }
        public int HighlightStart;
        public int HighlightEnd;

        /// <summary>
        /// A new highlight starts with a Start mark and ends with a Caret mark unless the
        /// constructor or an initializer says otherwise.
        /// </summary>
        public MarkType MarkStart = MarkType.Start;
        public MarkType MarkEnd = MarkType.Caret;

        public HighlightProperty()
        {
        }

        public HighlightProperty(int highlightStart, int highlightEnd, MarkType startMark, MarkType endMark)
        {
            HighlightStart = highlightStart;
            HighlightEnd = highlightEnd;
            MarkStart = startMark;
            MarkEnd = endMark;
        }

        /// <summary>
        /// Clears at most one end, and MarkStart is checked first, so when both ends hold whichMark
        /// only MarkStart becomes None.
        /// </summary>
        public void RemoveMark(MarkType whichMark)
        {
            if (MarkStart == whichMark)
            {
                MarkStart = MarkType.None;
            }
            else if (MarkEnd == whichMark)
            {
                MarkEnd = MarkType.None;
            }
        }

        public override int GetHashCode()
        {
            // Example: start 2 and end 5 with the default marks give 2*317 + 5*16311 + 1515 +
            // 11713 = 634 + 81555 + 13228 = 95417.
            return (HighlightStart * 317) + (HighlightEnd * 16311) + MarkTypeToInt(MarkStart) + MarkTypeToInt(MarkEnd);
        }

        static int MarkTypeToInt(MarkType mark)
        {
            // Any mark other than Start or Caret, None included, maps to 13.
            return mark switch
            {
                MarkType.Start => 1515,
                MarkType.Caret => 11713,
                _ => 13
            };
        }

        public override bool Equals(object obj)
        {
            if (obj is HighlightProperty other)
            {
                if (other.MarkStart != MarkStart)
                {
                    return false;
                }

                if (other.MarkEnd != MarkEnd)
                {
                    return false;
                }

                if (other.HighlightStart != HighlightStart)
                {
                    return false;
                }

                if (other.HighlightEnd != HighlightEnd)
                {
                    return false;
                }

                return true;
            }

            return false;
        }

        public IProperty CloneMe()
        {
            return new HighlightProperty() { HighlightStart = HighlightStart, HighlightEnd = HighlightEnd, MarkStart = MarkStart, MarkEnd = MarkEnd };
        }

        public bool IsSameAs(IProperty property)
        {
            // Matches on type alone, so any two highlights count as the same here, whatever their
            // span or marks.
            return property.Type == PropertyType.Highlight;
        }

        public bool IsExactSameAs(IProperty property)
        {
            if (property is HighlightProperty other)
            {
                if (HighlightStart != other.HighlightStart)
                {
                    return false;
                }

                if (HighlightEnd != other.HighlightEnd)
                {
                    return false;
                }

                if (MarkStart != other.MarkStart)
                {
                    return false;
                }

                if (MarkEnd != other.MarkEnd)
                {
                    return false;
                }

                return true;
            }

            return false;
        }

        public MathInfo ToSym(ITypeComparer typeComparer)
        {
            // Builds TextHighlight(start, end) in the UITest namespace, typed as an object, with
            // the two positions appended as number arguments in that order. The marks are not
            // included.
            var highLightExpr = new MathInfo(MathCommon.NameList.RegisterName("TextHighlight", "UITest"), null, null, Predefined.TypeObject, typeComparer);
            return highLightExpr.Add(MathCommon.NewNumber(HighlightStart, typeComparer))
                                .Add(MathCommon.NewNumber(HighlightEnd, typeComparer));
        }
    }
}
