/*
 * Indexes TermPairs by the type variables, including map type variables, found in one side's
 * UniqueType. A Subtype index uses the left-hand side and a ParentType index uses the right-hand
 * side. AddPair and RemovePair keep the index up to date as pairs change. Validate rebuilds a
 * fresh index from a list and compares it with this one key by key, counting duplicates.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Pelvetro;

namespace Zenlavik.Engine
{
    internal class TermPairIndex
    {
        private readonly TermPairIndexType indexType;

        /// <summary>
        /// Maps a variable to every pair whose indexed side contains it. A pair added twice is
        /// listed twice.
        /// </summary>
        private readonly Dictionary<MathInfo, List<TermPair>> pairIndex = new Dictionary<MathInfo, List<TermPair>>();

        internal TermPairIndex(List<TermPair> pairs, TermPairIndexType indexType)
        {
            this.indexType = indexType;
            foreach (TermPair pair in pairs)
            {
                AddPair(pair);
            }
        }
        internal void Clear()
        {
            pairIndex.Clear();
        }
        internal void AddPair(TermPair pair)
        {
            foreach (MathInfo key in GetVariables(pair))
            {
                AddToKey(pair, key);
            }
        }
        /// <summary>
        /// Creates the list the first time a key is seen; after that it appends to the existing
        /// list.
        /// </summary>
        private void AddToKey(TermPair pair, MathInfo key)
        {
            List<TermPair> pairs;
            pairIndex.TryGetValue(key, out pairs);
            if (pairs == null)
            {
                pairs = new List<TermPair>();
                pairIndex.Add(key, pairs);
            }
            pairs.Add(pair);
        }
        /// <summary>
        /// Removes one occurrence per key. Emptied lists stay in the dictionary, so Get can return
        /// an empty list as well as null.
        /// </summary>
        internal void RemovePair(TermPair pair)
        {
            foreach (MathInfo key in GetVariables(pair))
            {
                if (pairIndex.ContainsKey(key))
                {
                    pairIndex[key].Remove(pair);
                }
            }
        }
        private IEnumerable<MathInfo> GetVariables(TermPair pair)
        {
            switch (indexType)
            {
                case TermPairIndexType.Subtype:
                    // The HashSet merges a variable that appears in both the plain and the map
                    // variable lists, so each pair is filed at most once per key.
                    HashSet<MathInfo> set = new HashSet<MathInfo>(TypeFunctions.GetTypeVariables(pair.LHSType.UniqueType));
                    foreach (MathInfo variable in TypeFunctions.GetMapTypeVariables(pair.LHSType.UniqueType))
                    {
                        set.Add(variable);
                    }
                    return set;
                case TermPairIndexType.ParentType:
                    HashSet<MathInfo> set2 = new HashSet<MathInfo>(TypeFunctions.GetTypeVariables(pair.RHSType.UniqueType));
                    foreach (MathInfo variable in TypeFunctions.GetMapTypeVariables(pair.RHSType.UniqueType))
                    {
                        set2.Add(variable);
                    }
                    return set2;
            }
            // Index types other than Subtype and ParentType throw.
            throw new NotImplementedException();
        }
        /// <summary>
        /// Returns null when the variable has never been a key.
        /// </summary>
        internal List<TermPair> Get(MathInfo uniqueType)
        {
            List<TermPair> pairs;
            pairIndex.TryGetValue(uniqueType, out pairs);
            return pairs;
        }
        /// <summary>
        /// Walks only this index's keys; a key that exists only in the rebuilt index is not
        /// checked. Example: this index holds [p1, p1] under key A and the rebuilt index holds [p1,
        /// p2]. The counts match at 2 and removing p1 succeeds, but removing p2 fails, so the
        /// result is false.
        /// </summary>
        internal bool Validate(List<TermPair> pairs)
        {
            TermPairIndex validationIndex = new TermPairIndex(pairs, indexType);
            foreach (MathInfo key in pairIndex.Keys)
            {
                List<TermPair> validationList = validationIndex.Get(key);
                List<TermPair> termList = Get(key);
                if (termList == null)
                {
                    if ((validationList != null) && (validationList.Count > 0))
                    {
                        return false;
                    }
                    continue;
                }
                if (validationList == null)
                {
                    if (termList.Count > 0)
                    {
                        return false;
                    }
                    continue;
                }
                // Works on a copy, because the removals below must not alter the stored list.
                termList = termList.ToList();
                if (validationList.Count != termList.Count)
                {
                    return false;
                }
                // Removes each rebuilt pair from the copy, so the lists match only if each pair
                // occurs the same number of times in both.
                foreach (TermPair pair in validationList)
                {
                    if (!termList.Remove(pair))
                    {
                        return false;
                    }
                }
                if (termList.Count > 0)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
