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

        /// <summary>
        /// Returns the path on this computer of a file URI; "file://localhost/C:/..." (as the --vbconfig option builds)
        /// names a file of this computer, not a share.
        /// </summary>
        public static string PathOnHost(Uri uri)
        {
            if (!uri.IsUnc || !string.Equals(uri.Host, "localhost", StringComparison.OrdinalIgnoreCase))
            {
                return uri.LocalPath;
            }
            string path = Uri.UnescapeDataString(uri.AbsolutePath);
            return Path.GetFullPath(Path.DirectorySeparatorChar == '\\' ? path.TrimStart('/') : path);
        }
    }
}
