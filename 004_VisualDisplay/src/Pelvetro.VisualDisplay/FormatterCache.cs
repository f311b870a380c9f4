/*
 * Caches built text formatters, keyed by the ordered sequence of paragraph segments a text source
 * yields. A key collects the segments into its own list and precomputes a hash at construction.
 * Get builds a key and returns the stored formatter on an equal key; otherwise it constructs and
 * builds one and stores it. The cache is static, lasts until ClearCache and keeps request and hit
 * counters.
 */
using System.Collections.Generic;

namespace Pelvetro.VisualDisplay
{
    public class FormatterKey
    {
        private readonly List<PelvetroParagraphSegment> segments = [];
        /// <summary>
        /// The sum of segment hashes ignores order, so segments A,B and B,A share a hash; IsSameAs
        /// still tells them apart by position.
        /// </summary>
        private int hashCode;

        public FormatterKey(ITextSource source)
        {
            foreach (var segment in source.GetTextSegments())
                segments.Add(segment);
            CalculateHashCode();
        }

        public override int GetHashCode() => hashCode;

        private void CalculateHashCode()
        {
            int newCode = 0;
            foreach (var segment in segments)
                newCode += segment.GetHashCode();
            hashCode = newCode;
        }

        public override bool Equals(object obj)
        {
            return obj is FormatterKey formatterKey && IsSameAs(formatterKey);
        }

        private bool IsSameAs(FormatterKey key)
        {
            // Checking counts first also keeps the indexed loop within the other list's bounds.
            if (segments.Count != key.segments.Count) return false;
            for (int i = 0; i < segments.Count; i++)
            {
                PelvetroParagraphSegment mine = segments[i];
                PelvetroParagraphSegment other = key.segments[i];
                if (!mine.Equals(other)) return false;
            }
            return true;
        }
    }

    public static class FormatterCache
    {
        /// <summary>
        /// This is the current entry count, so ClearCache resets it to zero while CacheRequests and
        /// CacheHits keep counting.
        /// </summary>
        internal static long CacheAddCount => cache.Count;
        internal static long CacheRequests = 0;
        internal static long CacheHits = 0;

        private static readonly Dictionary<FormatterKey, PelvetroTextFormatter> cache = [];

        public static void ClearCache()
        {
            cache.Clear();
        }

        public static PelvetroTextFormatter Get(ITextSource segments)
        {
            CacheRequests++;
            FormatterKey key = new FormatterKey(segments);
            if (cache.TryGetValue(key, out PelvetroTextFormatter formatter))
            {
                CacheHits++;
                return formatter;
            }
            // Build runs before the Add, so every stored formatter is already built, and a Build
            // that throws leaves nothing cached.
            formatter = new PelvetroTextFormatter(segments);
            formatter.Build();
            cache.Add(key, formatter);
            return formatter;
        }
    }
}
