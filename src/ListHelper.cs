/*
 * Finds the zero-based position of a value in any sequence, walking it with the type's default
 * equality comparer; it returns -1 when the value is absent, so 'b' in a, b, c gives 1.
 */
using System.Collections.Generic;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    internal static class ListHelper
    {
        /// <summary>Returns the position of <paramref name="value"/> in <paramref name="items"/>, or -1.</summary>
        public static int IndexOf<T>(IEnumerable<T> items, T value)
        {
            int index = 0;
            foreach (T item in items)
            {
                if (EqualityComparer<T>.Default.Equals(item, value))
                {
                    return index;
                }
                index++;
            }
            return -1;
        }
    }
}
