// Stand-in for NI's NationalInstruments.Common helpers (the program imports the namespace).
namespace NationalInstruments.Common
{
    /// <summary>Array helpers.</summary>
    internal static class ArrayUtility
    {
        /// <summary>Returns a copy of <paramref name="values"/>, so a buffer never shares its caller's array.</summary>
        internal static T[] Copy<T>(T[] values)
        {
            return (T[])values.Clone();
        }
    }
}
