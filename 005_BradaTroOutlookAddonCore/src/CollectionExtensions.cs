using System;
using System.Collections.Generic;
using System.Linq;

namespace BradaTro.Outlook.Addon.Core
{
    /// <summary>
    /// Extension methods for ICollection&lt;T&gt; that pick a faster path when the runtime type
    /// allows it.
    /// </summary>
    public static class CollectionExtensions
    {

        /// <summary>
        /// Removes all items of the specified collection that satisfy the specified predicate.
        /// </summary>
        /// <typeparam name="T">The type of elements of the sequence.</typeparam>
        /// <param name="source">The collection to remove items of.</param>
        /// <param name="predicate">The function to test each item of the sequence for a condition.</param>
        public static void RemoveAll<T>(this ICollection<T> source, Func<T, bool> predicate)
        {
            // Lists are handled by index, removing from the end, so no snapshot copy is needed.
            if (source is IList<T>)
            {
                ((IList<T>)source).RemoveAll(predicate);
            }
            else
            {
                // Iterates over a snapshot because removing from the collection while enumerating
                // it would invalidate the enumerator. Remove deletes one matching item per call,
                // so equal duplicates that match are each removed in turn.
                foreach (T item in source.ToList())
                {
                    if (predicate(item))
                    {
                        source.Remove(item);
                    }
                }
            }
        }

        /// <summary>
        /// Appends a sequence of items to a specified collection.
        /// </summary>
        /// <typeparam name="T">The type of elements of the sequence.</typeparam>
        /// <param name="source">The collection to append the sequence of items to.</param>
        /// <param name="addition">The sequence of items to append to the collection.</param>
        public static void AddRange<T>(this ICollection<T> source, IEnumerable<T> addition)
        {
            // List<T>.AddRange can grow the list once instead of once per item.
            if (source is List<T>)
            {
                ((List<T>)source).AddRange(addition);
            }
            else
            {
                // An empty addition leaves the collection unchanged; a null addition throws when
                // enumerated.
                foreach (T item in addition)
                {
                    source.Add(item);
                }
            }
        }
    

        /// <summary>
        /// The sequence as an array: an array is returned as it is, anything else is copied.
        /// </summary>
        public static T[] AsArray<T>(this IEnumerable<T> source)
        {
            return source as T[] ?? source.ToArray();
        }

        /// <summary>
        /// The sequence as a collection: a collection is returned as it is, anything else is copied.
        /// </summary>
        public static ICollection<T> AsCollection<T>(this IEnumerable<T> source)
        {
            return source as ICollection<T> ?? source.ToList();
        }

        /// <summary>
        /// Splits the sequence, in order, into collections of at most partitionSize items.
        /// </summary>
        public static IEnumerable<ICollection<T>> Partition<T>(this IEnumerable<T> source, int partitionSize)
        {
            if (partitionSize < 1)
                throw new ArgumentOutOfRangeException("partitionSize");
            var partition = new List<T>(partitionSize);
            foreach (T item in source)
            {
                partition.Add(item);
                if (partition.Count == partitionSize)
                {
                    yield return partition;
                    partition = new List<T>(partitionSize);
                }
            }
            if (partition.Count > 0)
                yield return partition;
        }
    }
}
