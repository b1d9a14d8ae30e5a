using System;
using System.Collections.Generic;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    /// <summary>
    /// The List methods ForEach and AddRange for any sequence and collection.
    /// </summary>
    internal static class EnumerableExtensions
    {
        /// <summary>
        /// Runs the action in sequence order while enumerating once. An exception from the action
        /// stops the loop.
        /// </summary>
        public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (T item in items)
            {
                action(item);
            }
        }

        /// <summary>
        /// Adds the items one at a time. If an add throws, the items added before it stay in the
        /// collection.
        /// </summary>
        public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            foreach (T item in items)
            {
                collection.Add(item);
            }
        }
    }
}
