// Stand-in for NServiceKit (not served here): the members this client calls, handed on to ServiceStack.Text.
using System;
using System.Collections.Generic;

namespace NServiceKit.Text
{
    /// <summary>JSV text serialization, done by ServiceStack.Text.</summary>
    public static class TypeSerializer
    {
        public static string SerializeToString<T>(T value) => ServiceStack.Text.TypeSerializer.SerializeToString(value);
        public static T DeserializeFromString<T>(string value) => ServiceStack.Text.TypeSerializer.DeserializeFromString<T>(value);
    }
}

namespace NServiceKit.Common
{
    public static class StringExtensions
    {
        /// <summary>True for null or "".</summary>
        public static bool IsNullOrEmpty(this string value) => string.IsNullOrEmpty(value);

        /// <summary>True for null or "".</summary>
        public static bool IsEmpty(this string value) => string.IsNullOrEmpty(value);
    }

    public static class EnumerableExtensions
    {
        /// <summary>Builds a dictionary from the pair each item maps to; a repeated key throws ArgumentException.</summary>
        public static Dictionary<TKey, TValue> ToDictionary<T, TKey, TValue>(this IEnumerable<T> list, Func<T, KeyValuePair<TKey, TValue>> map)
        {
            var result = new Dictionary<TKey, TValue>();
            foreach (var item in list)
            {
                var pair = map(item);
                result.Add(pair.Key, pair.Value);
            }
            return result;
        }
    }
}
