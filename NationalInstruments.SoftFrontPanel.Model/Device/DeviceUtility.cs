using System;
using System.IO;

namespace NationalInstruments.SoftFrontPanel.Model
{
    public static partial class DeviceUtility
    {
        /// <summary>
        /// Refreshes the model's texts after the user interface language changed. The model's texts (enum names,
        /// messages) are English in every language, so there is nothing to refresh.
        /// </summary>
        public static void UpdateStringsForNewLanguage()
        {
        }

        /// <summary>Returns the file URI of a path on this computer.</summary>
        public static Uri UriFromPathOnHost(string path) => new Uri(Path.GetFullPath(path));

        /// <summary>Returns the path of a file URI; a URI whose host is "localhost" (as the command line builds it) names a local file, not a share.</summary>
        internal static string PathOnHost(Uri uri) =>
            uri.IsUnc && string.Equals(uri.Host, "localhost", StringComparison.OrdinalIgnoreCase)
                ? new UriBuilder(uri) { Host = string.Empty }.Uri.LocalPath
                : uri.LocalPath;
    }
}
