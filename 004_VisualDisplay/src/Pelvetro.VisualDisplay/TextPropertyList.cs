/*
 * Keeps a list of formatting properties, each covering a half-open range of positions from Start
 * to End. HasChanged reports whether a position is a boundary of any non-empty range.
 * ActiveProperties yields the properties that cover a position. Changed starts true, Add sets it
 * and ClearChanged resets it.
 */
using System.Collections.Generic;
using Pelvetro.Engine;

namespace Pelvetro.VisualDisplay
{
    public class TextPropertyList
    {
        public bool Changed { get; private set; } = true;
        public IEnumerable<TextFormatProperty> Items => propertyList;
        readonly List<TextFormatProperty> propertyList = [];

        public TextPropertyList() { }

        /// <summary>
        /// The copy gets its own list holding the same items, and its Changed flag starts true.
        /// </summary>
        public TextPropertyList(TextPropertyList pList)
        {
            foreach (var prop in pList.propertyList)
                propertyList.Add(prop);
        }

        public void Add(TextFormatProperty tProperty)
        {
            propertyList.Add(tProperty);
            Changed = true;
        }

        public bool HasChanged(int position)
        {
            foreach (var format in propertyList)
            {
                // Ranges with End at or before Start cover nothing, so they mark no boundary.
                if (format.End <= format.Start) continue;
                if (format.Start == position) return true;
                if (format.End == position) return true;
            }
            return false;
        }

        public IEnumerable<TextFormatProperty> ActiveProperties(int startIndex)
        {
            foreach (var format in propertyList)
            {
                // End is excluded, so a range of 3..5 is active at 3 and 4 but not at 5.
                if (format.Start <= startIndex && format.End > startIndex)
                    yield return format;
            }
        }

        /// <summary>
        /// Changed is left as it is here.
        /// </summary>
        internal int RemoveAll(System.Predicate<TextFormatProperty> match)
        {
            return propertyList.RemoveAll(match);
        }

        internal void ClearChanged()
        {
            Changed = false;
        }
    }
}
