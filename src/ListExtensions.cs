using System;
using System.Collections.Generic;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    /// <summary>List searches for any list, and argument checks called on the argument.</summary>
    internal static class ListExtensions
    {
        /// <summary>Returns the index of the first item that <paramref name="match"/> accepts, or -1.</summary>
        public static int FindIndex<T>(this IList<T> items, Predicate<T> match)
        {
            // Works on any IList<T>, not only List<T>, and returns the first match when items
            // repeat.
            for (int i = 0; i < items.Count; i++)
            {
                if (match(items[i]))
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Being an extension, this can be called on a null argument. The check is passed to
        /// Verifier under the given name.
        /// </summary>
        public static void VerifyArgumentIsNotNull(this object argument, string name)
        {
            Verifier.VerifyArgumentIsNotNull(argument, name);
        }
    }
}
