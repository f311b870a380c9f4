/*
 * Keeps one process-wide cache of rendered math objects keyed by RenderingKey. It also holds key
 * types that compare expressions by content rather than by reference. Lookup counts every call and
 * every hit, so Hits divided by Lookups gives the hit rate. Add keeps the first object stored for
 * a key, and Clear empties the cache without resetting the counters.
 */
using Pelvetro.Engine;
using Pelvetro.VisualDisplay;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Pelvetro.DataController;

// Caches rendered math objects, which are based on a main expression and a list of parameters.
// This requires both a rapid and accurate way to look up items in the dictionary.
internal class ParameterKey
{
    public readonly MathOnlyObj Expr;
    public readonly int ParamIndex;
    public ParameterKey(MathOnlyObj expr, int paramIndex)
    {
        Expr = expr;
        ParamIndex = paramIndex;
    }

    /// <summary>
    /// Keys are equal only when the parameter index, the expression and its properties all agree.
    /// </summary>
    public override bool Equals(object obj)
    {
        if (obj is ParameterKey renderKey)
        {
            if (renderKey.ParamIndex != ParamIndex)
                return false;
            if (!renderKey.Expr.IsSameAs(Expr))
                return false;
            if (!renderKey.Expr.IsPropertiesSameAs(Expr, true))
                return false;

            return true;
        }
        else
            return false;
    }

    /// <summary>
    /// Equal keys need equal hashes, so this relies on Expr.GetHashCode giving the same value for
    /// expressions that IsSameAs treats as equal; the multiplier spreads keys that differ only by
    /// index.
    /// </summary>
    public override int GetHashCode()
    {
        return Expr.GetHashCode() + 17420731 * ParamIndex;
    }
}

public class VisualKey
{
    public MathLocation Location;
    public int Index;

    public VisualKey(MathLocation location, int index)
    {
        Location = location;
        Index = index;
    }
    /// <summary>
    /// Mixes location and index so that keys at one location but different indexes usually hash
    /// apart, consistent with Equals comparing both.
    /// </summary>
    public override int GetHashCode()
    {
        return Location.GetHashCode() + 1853 * Index;
    }

    public override bool Equals(object obj)
    {
        if (obj is VisualKey visualKey)
        {
            if (!Location.Equals(visualKey.Location))
                return false;
            if (Index != visualKey.Index)
                return false;

            return true;
        }
        else
            return false;
    }
}

public static class RenderingCache
{
    private static readonly ConcurrentDictionary<RenderingKey, MathOnlyObj> renderingExprCache = new();
    public static int Lookups = 0;
    public static int Hits = 0;

    /// <summary>
    /// Total node count over all cached objects; each read walks the whole cache.
    /// </summary>
    public static int Size { get => renderingExprCache.Values.Sum(expr => expr.Nodes); }

    public static void Clear()
    {
        renderingExprCache.Clear();
    }

    public static MathOnlyObj Lookup(RenderingKey key)
    {
        Lookups++;

        if (renderingExprCache.TryGetValue(key, out var result))
        {
            Hits++;
            return result;
        }
        else
            return null;
    }

    public static void Add(RenderingKey key, MathOnlyObj renderingExpr)
    {
        // TryAdd leaves an existing entry untouched, so when two renders store the same key, the
        // first one stored is kept.
        renderingExprCache.TryAdd(key, renderingExpr);
    }
}
