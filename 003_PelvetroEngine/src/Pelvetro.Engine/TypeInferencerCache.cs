using System.Collections.Concurrent;

namespace Pelvetro.Engine
{
    /// <summary>
    /// Caches solutions on per function call basis.
    /// </summary>
    public static class TypeInferencerCache
    {
        /// <summary>
        /// Count of cached expressions
        /// </summary>
        public static long CacheAddCount => cache.Count;

        /// <summary>
        /// Clear the cache
        /// </summary>
        public static void ClearCache()
        {
            // Clears the expression cache, the LongInference list and all counters together, so
            // later statistics describe only new work.
            cache.Clear();
            LongInference.Clear();

            CacheRequests = 0;
            CacheHits = 0;
            CacheMultipleCount = 0;
        }

        /// <summary>
        /// Returns cached if previously found. May return null. Does not do any computation.
        /// </summary>
        /// <param name="expr"></param>
        /// <param name="typeComparerKey"></param>
        /// <param name="requiredType"></param>
        /// <returns></returns>
        public static List<TypeResult>? Lookup(MathOnlyObj expr, Guid typeComparerKey, MathInfo requiredType)
        {
            // CacheRequests counts every lookup. CacheHits counts expression matches, including
            // those where no solution exists for this comparer and required type.
            CacheRequests++;

            ExprInferencerKey exprKey  = new (expr);
            if( cache.TryGetValue(exprKey, out var exprList) )
            {
                CacheHits++;
                TypeInferencerKey Key = new (typeComparerKey, requiredType);
                return exprList.Lookup(Key);
            }

            return null;
        }

        /// <summary>
        /// Returns first cached if previously found, by just ExpresionKey.
        /// </summary>
        /// <param name="expr"></param>
        /// <returns></returns>
        public static List<TypeResult>? LookupByExpr(MathOnlyObj expr)
        {
            ExprInferencerKey exprKey  = new (expr);
            if( !cache.TryGetValue(exprKey, out var exprList) )
            {
                return null;
            }

            // Every stored list is created holding one solution, so First never meets an empty
            // collection. Which entry comes first is not ordered by the dictionary.
            return exprList.First();
        }

        /// <summary>
        /// Add a new solution to the cache for an function and parameter list.
        /// </summary>
        /// <param name="expr">An expression for which a solution is being cached</param>
        /// <param name="requiredType">The required TYpe for this inference</param>
        /// <param name="typeComparerKey"></param>
        /// <param name="result">The solution found</param>
        public static void Add(MathOnlyObj expr, Guid typeComparerKey, MathInfo requiredType, List<TypeResult> result)
        {
            // The key wraps a new MathOnlyObj built from expr rather than the caller's instance.
            ExprInferencerKey exprKey  = new (new MathOnlyObj(expr));
            TypeInferencerKey key = new (typeComparerKey, requiredType); 
            // A new expression gets its list filled before it is added to the cache. For a known
            // expression, CacheMultipleCount rises even when the inner Add ignores a key already
            // stored.
            if (!cache.ContainsKey(exprKey))
            {
                ExprInferencerList exprList = new ();
                exprList.Add(key, result);
                cache.TryAdd(exprKey, exprList);
            }
            else
            {
                cache[exprKey].Add(key, result);
                CacheMultipleCount++;
            }
        }



        public static List<MathInfo> LongInference = [];



        /// <summary>
        /// Keys compare by the inferencing-specific hash and equality of MathOnlyObj, not by
        /// reference.
        /// </summary>
        private static readonly ConcurrentDictionary<ExprInferencerKey, ExprInferencerList> cache = new ();

        public static long CacheRequests = 0;
        public static long CacheHits = 0;
        public static long CacheMultipleCount = 0;
    }



    /// <summary>
    /// Key for a set of ExprLookups
    /// </summary>
    public class ExprInferencerKey( MathOnlyObj expression )
    {
        private readonly MathOnlyObj expression = expression;

        /// <summary>
        /// Compute a hash code for a MathInfo
        /// </summary>
        /// <returns>The computed hash code.</returns>
        public override int GetHashCode()
        {
            // Must agree with IsSameAsForInferencing below: expressions judged the same must hash
            // the same.
            return expression.GetHashCodeForInferencing();
        }

        /// <summary>
        /// Determine is p is equal to the current MathInfo
        /// </summary>
        /// <param name="obj">What this is being compared to</param>
        /// <returns>True or False</returns>
        public override bool Equals(object? obj)
        {
            if (obj is not ExprInferencerKey exprInference)
                return false;

            return expression.IsSameAsForInferencing(exprInference.expression);
        }

        /// <summary>
        /// Override for ToString
        /// </summary>
        /// <returns>String form of this instance</returns>
        public override string ToString()
        {
            return "ExprInferencerKey - " + expression.ToString();
        }
    }

    internal class TypeInferencerKey(Guid typeComparerKey, MathInfo requiredType)
    {
        public readonly MathInfo RequiredType = requiredType;
        public readonly Guid TypeComparerKey = typeComparerKey;

        /// <summary>
        /// Compute a hash code for a MathInfo
        /// </summary>
        /// <returns>The computed hash code.</returns>
        public override int GetHashCode() => RequiredType.GetHashCode() + TypeComparerKey.GetHashCode();

        /// <summary>
        /// Determine is p is equal to the current MathInfo
        /// </summary>
        /// <param name="obj">What this is being compared to</param>
        /// <returns>True or False</returns>
        public override bool Equals(object? obj)
        {
            if (obj is not TypeInferencerKey other)
                return false;
            return RequiredType.IsSameAs(other.RequiredType) && TypeComparerKey == other.TypeComparerKey;
        }

        /// <summary>
        /// Override for ToString
        /// </summary>
        /// <returns>String form of this instance</returns>
        public override string ToString()
        {
            return "TypeInferencerKey - " + RequiredType.ToString();
        }
    }

    internal class ExprInferencerList
    {
        private readonly ConcurrentDictionary<TypeInferencerKey, List<TypeResult>> exprCache = new ();

        public List<TypeResult>? Lookup(TypeInferencerKey key)
        {
            if (!exprCache.TryGetValue(key, out var value))
            {
                return null;
            }

            return value;
        }

        public List<TypeResult> First()
        {
            return exprCache.Values.First();
        }

        public void Add(TypeInferencerKey key, List<TypeResult> types)
        {
            // The first solution stored for a key wins; later adds with the same key are ignored.
            if (!exprCache.ContainsKey(key))
            {
                exprCache.TryAdd(key, types);
            }
        }
    }
}
