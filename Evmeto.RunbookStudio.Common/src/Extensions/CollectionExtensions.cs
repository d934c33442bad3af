using System;
using System.Collections.Generic;
using System.Linq;
using EnsureThat;

namespace Evmeto.RunbookStudio.Common.Extensions
{
    /// <summary>
    /// Bulk and unique adds for collections and dictionaries, and a few sequence helpers.
    /// </summary>
    public static class CollectionExtensions
    {
        public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            Ensure.Any.IsNotNull(collection, nameof(collection));
            Ensure.Any.IsNotNull(items, nameof(items));

            foreach (T item in items)
            {
                collection.Add(item);
            }
        }

        /// <summary>
        /// Sets each pair through the indexer, so a key that is already present takes the later
        /// value instead of throwing. The order of calls decides which value wins.
        /// </summary>
        public static void AddRange<TKey, TValue>(this IDictionary<TKey, TValue> dictionary,
            IEnumerable<KeyValuePair<TKey, TValue>> items)
        {
            Ensure.Any.IsNotNull(dictionary, nameof(dictionary));
            Ensure.Any.IsNotNull(items, nameof(items));

            foreach (var item in items)
            {
                dictionary[item.Key] = item.Value;
            }
        }

        /// <summary>
        /// Removes every entry that matches and returns how many were removed.
        /// </summary>
        public static int RemoveAll<TKey, TValue>(this IDictionary<TKey, TValue> dictionary,
            Func<KeyValuePair<TKey, TValue>, bool> predicate)
        {
            Ensure.Any.IsNotNull(dictionary, nameof(dictionary));
            Ensure.Any.IsNotNull(predicate, nameof(predicate));

            var keys = dictionary.Where(predicate).Select(x => x.Key).ToList();
            foreach (TKey key in keys)
            {
                dictionary.Remove(key);
            }

            return keys.Count;
        }

        /// <summary>
        /// Adds the item only when the collection does not contain it yet; true when it was added.
        /// </summary>
        public static bool AddUnique<T>(this ICollection<T> collection, T item)
        {
            Ensure.Any.IsNotNull(collection, nameof(collection));

            if (collection.Contains(item))
            {
                return false;
            }

            collection.Add(item);
            return true;
        }

        /// <summary>
        /// The items that do not match, the opposite of Where.
        /// </summary>
        public static IEnumerable<T> ExceptWhere<T>(this IEnumerable<T> source, Func<T, bool> predicate)
        {
            return source.Where(x => !predicate(x));
        }

        /// <summary>
        /// The given values followed by the source.
        /// </summary>
        public static IEnumerable<T> StartWith<T>(this IEnumerable<T> source, params T[] values)
        {
            return values.Concat(source);
        }

        /// <summary>
        /// The item with the smallest key; the first such item on ties. Throws
        /// InvalidOperationException for an empty sequence.
        /// </summary>
        public static T MinItem<T, TKey>(this IEnumerable<T> source, Func<T, TKey> selector)
        {
            var comparer = Comparer<TKey>.Default;
            return source.Aggregate((best, next) => comparer.Compare(selector(next), selector(best)) < 0 ? next : best);
        }

        /// <summary>
        /// The item with the largest key; the first such item on ties. Throws
        /// InvalidOperationException for an empty sequence.
        /// </summary>
        public static T MaxItem<T, TKey>(this IEnumerable<T> source, Func<T, TKey> selector)
        {
            var comparer = Comparer<TKey>.Default;
            return source.Aggregate((best, next) => comparer.Compare(selector(next), selector(best)) > 0 ? next : best);
        }

        /// <summary>
        /// Lets foreach (var (key, value) in dictionary) compile on .NET Framework, which has no
        /// KeyValuePair.Deconstruct.
        /// </summary>
        public static void Deconstruct<TKey, TValue>(this KeyValuePair<TKey, TValue> pair, out TKey key, out TValue value)
        {
            key = pair.Key;
            value = pair.Value;
        }
    }
}
