using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace IRwin.Tools
{
    public static class DictionaryExtension
    {
        private static string ToUrlKeyValuePair(KeyValuePair<string, string> keyValuePair)
            => WebUtility.UrlEncode(keyValuePair.Key) + "=" + WebUtility.UrlEncode(keyValuePair.Value);

        /// <summary>
        /// Keys and values are URL-encoded and joined with '&amp;', so {a: "x y", b: "1"} gives
        /// "a=x+y&amp;b=1". An empty dictionary gives "".
        /// </summary>
        public static string ToQueryString(this Dictionary<string, string> source)
            => string.Join("&", source.Select(ToUrlKeyValuePair).ToArray());
        
        /// <summary>
        /// A missing key fails through ValidationUtil.RequireTrue instead of a KeyNotFoundException
        /// from the indexer.
        /// </summary>
        public static TValue GetValue<TKey, TValue>(this Dictionary<TKey, TValue> source, TKey key)
        {
            ValidationUtil.RequireTrue(source.TryGetValue(key, out TValue value), "No value exists for that key.");
            return value;
        }

        /// <summary>
        /// Gets the value for the given dictionary and the given key. Will 
        /// return the passed default instead if the key is not in the dictionary.
        /// </summary>
        /// <typeparam name="K">The type of the dictionary key.</typeparam>
        /// <typeparam name="V">The type of the dictionary value.</typeparam>
        /// <param name="this">The dictionary from which the value is to be fetched.</param>
        /// <param name="key">The desired key.</param>
        /// <param name="default">The default value.</param>
        /// <returns>The value with type V.</returns>
        public static V GetValueOrDefault<K, V>(this IDictionary<K, V> @this, K key, Func<V> @default)
        {
            // The default is a factory, so it is built only when the key is missing.
            if (!@this.ContainsKey(key))
            {
                return @default();
            }

            return @this[key];
        }
    }

	public static class TupleExtensions {
		/// <summary>
		/// On a tie, both Min and Max return Item2.
		/// </summary>
		public static T Min<T>(this Tuple<T, T> source) where T : IComparable<T> => source.Item1.CompareTo(source.Item2) < 0 ? source.Item1 : source.Item2;
		public static T Max<T>(this Tuple<T, T> source) where T : IComparable<T> => source.Item1.CompareTo(source.Item2) > 0 ? source.Item1 : source.Item2;
	}
}
