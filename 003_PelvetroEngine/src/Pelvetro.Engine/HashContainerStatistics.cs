/*
 * Builds a readable report on how a Dictionary, ConcurrentDictionary or HashSet spreads its keys
 * over its internal bucket array, so clustering hash codes can be spotted. Each Statistics
 * overload hands the keys and the container to ExamineData. ExamineData gets the real bucket count
 * from GetBuckets, which reads the container's private bucket array by reflection. It then works
 * out each key's bucket from its hash code and tallies bucket loads and repeated hashes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Pelvetro.Engine;

/// <summary>
/// Extension class for Dictionary and HashSet containers to display some statistics on the container.
/// Bucket and hash statistics are useful to detect if the hash function is the cause 
/// of an under performing container.
/// </summary>
public static class ExtHashContainers
{
    public static string Statistics<TKey, TValue>(this Dictionary<TKey, TValue> source)
    {
        return ExamineData(source.Keys, source);
    }

    public static string Statistics<TKey, TValue>(this System.Collections.Concurrent.ConcurrentDictionary<TKey, TValue> source)
    {
        return ExamineData(source.Keys, source);
    }
    public static string Statistics<TKey>(this HashSet<TKey> source)
    {
        return ExamineData(source, source);
    }

    /// <summary>
    /// Returns the report, or a short message when the collection is empty or GetBuckets returns a
    /// negative count. The empty check comes first, so the Max calls below always have a value to
    /// work on.
    /// </summary>
    private static string ExamineData<TKey>(ICollection<TKey> source, object hashContainer)
    {
        if (source.Count == 0)
            return "No Data found.";

        var numberOfBuckets = GetBuckets(hashContainer);

        if (numberOfBuckets < 0)
            return "Unable to get Buckets Field for HashContainer";

        var buckets = new int[numberOfBuckets];
        var sameHash = new Dictionary<int, int>(source.Count);

        foreach (TKey info in source)
        {
            // Clearing the sign bit keeps the modulo non-negative; e.g. a hash of -5 becomes
            // 2147483643, which with 7 buckets lands in bucket 4.
            var posHash = info.GetHashCode() & 0x7FFFFFFF;
            var bucket = posHash % numberOfBuckets;
            buckets[bucket]++;

            // sameHash counts how many keys produced each masked hash; the remove-then-add below
            // stores the incremented count.
            if (sameHash.TryGetValue(posHash, out var currentCount))
                sameHash.Remove(posHash);
            else
                currentCount = 0;
            
            currentCount ++;
            sameHash.Add(posHash, currentCount);
        }
        var largestBucket = buckets.Max(q => q);
        var maxSameHash   = sameHash.Values.Max(q => q);
        var emptyBuckets = buckets.Count(q => (q == 0));
        // e.g. 3 empty buckets out of 7 gives "42.9".
        var perEmptyStr = numberOfBuckets == 0 ? "0" : ((emptyBuckets / (float)numberOfBuckets) * 100.0F).ToString("0.0");

        var maxHashString = sameHash.Where(i => (i.Value == maxSameHash)).Select(i => i.Key).FirstOrDefault();
        // The average uses non-empty buckets only; since source isn't empty, at least one bucket
        // is non-zero and the divisor is positive.
        var str = Environment.NewLine + 
            hashContainer.GetType().Name + " has " + numberOfBuckets.ToString() + "buckets with " + source.Count.ToString() + " items. " + Environment.NewLine +
            "The Largest bucket contains " + largestBucket.ToString() + " items. " + Environment.NewLine +
            "It has " + emptyBuckets.ToString() + " empty buckets (" + perEmptyStr + "%)" + Environment.NewLine +
            "Each non-empty bucket has on average " + ( (source.Count / (float) (numberOfBuckets - emptyBuckets)).ToString("0.0")) + " items." +
            "The " + source.Count.ToString() + " items share " + sameHash.Count.ToString() + " unique hashes. ";
        if (maxSameHash > 1)
            str += Environment.NewLine + 
                   "The largest collision has " + maxSameHash.ToString() + " items sharing the same hash, which == " +
                   maxHashString.ToString();
        return str;
    }

    private static int GetBuckets(object dictionary)
    {
        var type = dictionary.GetType();

        // Walks up base classes to the first generic type, so subclasses of the three containers
        // still match the definitions below.
        while ((type != null) && !type.IsGenericType)
            type = type.BaseType;
        if (type == null)
            return -1;

        // Determine the name of the bucket field
        string bucketName = null;
        // The private field name depends on the container type; any other generic type yields -1.
        if (type.GetGenericTypeDefinition() == typeof(Dictionary<,>)) bucketName = "buckets";
        if (type.GetGenericTypeDefinition() == typeof(System.Collections.Concurrent.ConcurrentDictionary<,>)) bucketName = "m_buckets";
        if (type.GetGenericTypeDefinition() == typeof(HashSet<>)) bucketName = "m_buckets";
        if (bucketName == null) return -1;

        // Get the buckets field
        FieldInfo bucketsField = type.GetField(bucketName, BindingFlags.NonPublic | BindingFlags.Instance);
        if (bucketsField == null) return -1;

        // Get the length of the bucket array
        object buckets = bucketsField.GetValue(dictionary);
        if (buckets == null) return -1;
        return (int) buckets.GetType().GetProperty("Length" ).GetGetMethod().Invoke(buckets, null);
    }
}
