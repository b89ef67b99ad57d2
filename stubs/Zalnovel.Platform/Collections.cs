// Stand-in for the maker's Zalnovel.Platform library: the dictionary copy and number parsing 025's descriptors call.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Zalnovel.Collections
{
    public static class CollectionExtensions
    {
        /// <summary>
        /// Copies every pair of source into target; a key already in target gets the source value.
        /// </summary>
        public static void Copy<TKey, TValue>(this IDictionary<TKey, TValue> source, IDictionary<TKey, TValue> target)
        {
            foreach (var pair in source)
                target[pair.Key] = pair.Value;
        }

        public static long ToInt64(this string s)
        {
            return Convert.ToInt64(s.Trim(), CultureInfo.InvariantCulture);
        }
    }
}
