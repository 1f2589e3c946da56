/*
 * Small lazy sequence helpers: turning one item into a sequence, appending an item or other
 * sequences, and keeping the first element per key. Each one is an iterator, so nothing runs until
 * the result is enumerated.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;

namespace GalreBex
{
    public static class IEnumerableExtensions
    {
        public static IEnumerable<T> AsIEnumerable<T>(this T item)
        {
            yield return item;
        }
        
        /// <summary>
        /// Appends one item after the source, so 0.AsIEnumerable().Concat(8) yields 0 then 8.
        /// </summary>
        public static IEnumerable<T> Concat<T>(this IEnumerable<T> enumerable, T newItem)
        {
            foreach (var item in enumerable)
                yield return item;

            yield return newItem;
        }

        public static IEnumerable<T> Concat<T>(this IEnumerable<T> origEnumerable,
            params IEnumerable<T>[] newEnumerables)
        {
            foreach (var item in origEnumerable)
                yield return item;

            foreach (var enumerable in newEnumerables)
            {
                // Null entries in the params array are skipped rather than throwing.
                if (enumerable == null)
                    continue;

                foreach (var item in enumerable)
                    yield return item;
            }
        }

        /// <summary>
        /// Keeps the first element for each key and drops later ones with the same key, preserving
        /// order; keys are compared with HashSet's default equality.
        /// </summary>
        public static IEnumerable<T> DistinctBy<T, TKey>(this IEnumerable<T> source, Func<T, TKey> keySelector)
        {
            var seenKeys = new HashSet<TKey>();

            foreach (var element in source)
            {
                if (seenKeys.Add(keySelector(element)))
                {
                    yield return element;
                }
            }
        }
    }
}
