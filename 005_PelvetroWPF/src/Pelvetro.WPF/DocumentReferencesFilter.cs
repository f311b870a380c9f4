/*
 * Defines filters that narrow a sequence of reference expressions. DocumentReferencesFilter chains
 * its child filters in list order, each consuming the previous one's output, so a reference
 * survives only if every child keeps it. FullTextFilter, DateFilter and TagFilter each test one
 * reference at a time by walking its expression tree. They return their results lazily, so no test
 * runs until the caller enumerates. The composite also tracks HasChanged, which the display reads
 * to decide when to filter again.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Pelvetro.Engine;

namespace Pelvetro.WPF
{
    public class DocumentReferencesFilter : IDocumentReferenceFilter
    {
        /// <summary>
        /// Returns a composite holding one year filter for 1990 through 2000 inclusive.
        /// </summary>
        public static DocumentReferencesFilter BuildTestFilter()
        {
            DocumentReferencesFilter docRefFilter = new();

            DateFilter dateFilter = new(1990, 2000);
            docRefFilter.Filters.Add(dateFilter);

            return docRefFilter;
        }

        public bool Enabled => true;

        /// <summary>
        /// Starts true so the first display pass always filters; ApplyFilter resets it.
        /// </summary>
        public bool HasChanged { get; set; } = true;

        public List<IDocumentReferenceFilter> Filters { get; set; } = new List<IDocumentReferenceFilter>();

        public IEnumerable<MathOnlyObj> ApplyFilter(IEnumerable<MathOnlyObj> referenceList)
        {
            // With no child filters the input sequence comes back unchanged.
            IEnumerable<MathOnlyObj> list = referenceList;

            foreach (IDocumentReferenceFilter filter in Filters)
            {
                list = filter.ApplyFilter(list);
            }

            // Cleared as soon as the chain is set up, before any child has run, because the
            // children only run when the result is enumerated.
            HasChanged = false;

            return list;
        }
    }

    public class FullTextFilter : IDocumentReferenceFilter
    {
        public bool Enabled { get; set; } = true;
        public string SearchString { get; set; } = string.Empty;
        public SearchStringLocation Location { get; set; }

        public FullTextFilter()
        {
        }

        public IEnumerable<MathOnlyObj> ApplyFilter(IEnumerable<MathOnlyObj> referenceList)
        {
            foreach (MathOnlyObj reference in referenceList)
            {
                if (ContainsSearchString(reference))
                    yield return reference;
            }
        }

        bool ContainsSearchString(MathOnlyObj reference)
        {
            foreach (string text in GetTextStrings(reference))
            {
                // Case-insensitive substring match; an empty SearchString matches any reference
                // that holds at least one text node.
                if (text.Contains(SearchString, StringComparison.OrdinalIgnoreCase))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Yields the text of every text node in the tree, depth first; a text node's own children
        /// are not searched.
        /// </summary>
        static IEnumerable<string> GetTextStrings(MathOnlyObj expr)
        {
            if (expr.NameID == NamesText.Text)
            {
                yield return expr.Properties.GetText();
            }
            else
            {
                foreach (MathOnlyObj item in expr)
                {
                    foreach (string text in GetTextStrings(item))
                    {
                        yield return text;
                    }
                }
            }
        }
    }

    public class DateFilter : IDocumentReferenceFilter
    {
        public bool Enabled { get; set; } = true;

        public int StartYear;
        public int EndYear;

        public DateFilter(int startYear, int endYear)
        {
            StartYear = startYear;
            EndYear = endYear;
        }

        public IEnumerable<MathOnlyObj> ApplyFilter(IEnumerable<MathOnlyObj> referenceList)
        {
            foreach (MathOnlyObj reference in referenceList)
            {
                if (InDateRange(reference))
                    yield return reference;
            }
        }

        bool InDateRange(MathOnlyObj reference)
        {
            int year = GetYear(reference);

            // Both ends are inclusive: with 1990 to 2000, the years 1990 and 2000 pass and 2001
            // fails.
            return (year >= StartYear) && (year <= EndYear);
        }

        /// <summary>
        /// Reads the year from the shape BuildExpression produces. The reference object's second
        /// parameter is the body list, and the journal-date node's fourth parameter is the year. A
        /// list yields the first positive year among its items. Otherwise the result is -1, so a
        /// reference whose year is the text "?" falls outside any range whose start is 0 or more.
        /// </summary>
        static int GetYear(MathOnlyObj expr)
        {
            if (expr.NameID == NamesReference.ReferenceObject && expr.ParameterCount == 2)
            {
                return GetYear(expr.Parameter(2));
            }
            else if (expr.NameID == NamesCore.PlainList)
            {
                foreach (MathOnlyObj item in expr)
                {
                    int year = GetYear(item);

                    if (year > 0)
                        return year;
                }
            }
            else if (expr.NameID == NamesReference.JournalDate && expr.ParameterCount == 4)
            {
                MathOnlyObj p4 = expr.Parameter(4);

                if (p4.NameID == NamesMath.Num && p4.Value != null)
                {
                    return (int)p4.Value.Value;
                }
            }

            return -1;
        }
    }

    public class TagFilter : IDocumentReferenceFilter
    {
        public bool Enabled { get; set; } = true;

        public HashSet<MathOnlyObj> TagFilters = new();

        /// <summary>
        /// A list expression contributes each of its elements as a separate tag; any other
        /// expression becomes a single tag.
        /// </summary>
        public TagFilter(MathOnlyObj tagFilter)
        {
            if (IsTagList(tagFilter))
            {
                foreach (MathOnlyObj tag in tagFilter)
                {
                    TagFilters.Add(tag);
                }
            }
            else
            {
                TagFilters.Add(tagFilter);
            }
        }

        static bool IsTagList(MathOnlyObj tagFilter)
        {
            if (tagFilter.NameID == NamesCode.List)
                return true;

            return false;
        }

        public IEnumerable<MathOnlyObj> ApplyFilter(IEnumerable<MathOnlyObj> referenceList)
        {
            // One set is reused for every reference; clearing it first keeps one reference's nodes
            // from leaking into the next test.
            HashSet<MathOnlyObj> tagList = new();

            foreach (MathOnlyObj reference in referenceList)
            {
                tagList.Clear();
                CollectItems(reference, tagList);

                // Keeps the reference if any filter tag equals any collected node, by the equality
                // HashSet uses for MathOnlyObj.
                if (TagFilters.Intersect(tagList).Any())
                    yield return reference;
            }
        }

        /// <summary>
        /// Collects every descendant at any depth, but not the node it starts from.
        /// </summary>
        static void CollectItems(MathOnlyObj expr, HashSet<MathOnlyObj> items)
        {
            foreach (MathOnlyObj item in expr)
            {
                items.Add(item);
                CollectItems(item, items);
            }
        }
    }
}
