/*
 * Reports the version of the assembly that holds this class.
 */
using System.Reflection;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    internal static class VersionUtility
    {
        /// <summary>Returns the program's version as major.minor.build.</summary>
        public static string GetAssemblyVersionPretty()
        {
            return typeof(VersionUtility).Assembly.GetName().Version.ToString(3);
        }
    }
}
