/*
 * Gives each distinct type expression a random Guid the first time it is looked up, and returns
 * that same Guid afterwards until ClearCache empties the shared map.
 */
using System;
using System.Collections.Concurrent;

namespace Zenlavik.Engine
{
    public static class DefinedTypeCache
    {
        readonly static MathInfo noneExpr = Predefined.CoreNone;

        readonly internal static ConcurrentDictionary<MathInfo, Guid> definedTypeCache
			= new ConcurrentDictionary<MathInfo, Guid>();

        public static void ClearCache()
        {
            definedTypeCache.Clear();
        }

        public static Guid Lookup(MathInfo key)
        {
            if (key == null)
            {
                key = noneExpr;
            }

            if (definedTypeCache.TryGetValue(key, out var value))
            {
                return value;
            }

            var createdGuid = Guid.NewGuid();
            // GetOrAdd keeps whichever Guid reached the map first, so concurrent first lookups for
            // one key still return the same value.
            return definedTypeCache.GetOrAdd(key, createdGuid);
        }
    }
}
