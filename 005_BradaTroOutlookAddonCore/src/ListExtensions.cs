using System;
using System.Collections.Generic;

namespace BradaTro.Outlook.Addon.Core
{
    /// <summary>
    /// Index-based extension methods for IList&lt;T&gt;.
    /// </summary>
    public static class ListExtensions
    {

        /// <summary>
        /// Removes all items of the specified collection that satisfy the specified predicate.
        /// </summary>
        /// <typeparam name="T">The type of elements of the sequence.</typeparam>
        /// <param name="source">The collection to remove items of.</param>
        /// <param name="predicate">The function to test each item of the sequence for a condition.</param>
        public static void RemoveAll<T>(this IList<T> source, Func<T, bool> predicate)
        {
            // Runs from the end so removing an item does not shift the indices still to be
            // visited.
            for (int i = source.Count - 1; i >= 0; i--)
            {
                if (predicate(source[i]))
                {
                    source.RemoveAt(i);
                }
            }
        }
    }
}
