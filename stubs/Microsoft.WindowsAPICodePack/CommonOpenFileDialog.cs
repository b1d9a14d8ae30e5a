// Stand-in for the Windows API Code Pack's CommonOpenFileDialog (no NuGet package found); it shows WPF's own
// file or folder dialog.
using System.Windows;
using Microsoft.Win32;
using Microsoft.WindowsAPICodePack.Shell;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    /// <summary>How a common file dialog was closed.</summary>
    public enum CommonFileDialogResult
    {
        /// <summary>Confirmed.</summary>
        Ok,

        /// <summary>Cancelled.</summary>
        Cancel
    }

    /// <summary>Dialog to choose a file or a folder.</summary>
    public class CommonOpenFileDialog
    {
        /// <summary>Window title.</summary>
        public string Title { get; set; }

        /// <summary>True to choose a folder instead of a file.</summary>
        public bool IsFolderPicker { get; set; }

        /// <summary>Folder shown first.</summary>
        public string InitialDirectory { get; set; }

        /// <summary>Folder shown if <see cref="InitialDirectory"/> is not set.</summary>
        public string DefaultDirectory { get; set; }

        /// <summary>Whether the choice goes to the recently used list.</summary>
        public bool AddToMostRecentlyUsedList { get; set; }

        /// <summary>Whether items outside the file system may be chosen.</summary>
        public bool AllowNonFileSystemItems { get; set; }

        /// <summary>Whether the chosen file must exist.</summary>
        public bool EnsureFileExists { get; set; }

        /// <summary>Whether the chosen path must exist.</summary>
        public bool EnsurePathExists { get; set; }

        /// <summary>Whether the read-only box is checked.</summary>
        public bool EnsureReadOnly { get; set; }

        /// <summary>Whether names must be valid.</summary>
        public bool EnsureValidNames { get; set; }

        /// <summary>Whether several items may be chosen.</summary>
        public bool Multiselect { get; set; }

        /// <summary>Whether the places list shows.</summary>
        public bool ShowPlacesList { get; set; }

        /// <summary>The chosen path.</summary>
        public string FileName { get; private set; }

        /// <summary>Shows the dialog owned by <paramref name="owner"/>.</summary>
        public CommonFileDialogResult ShowDialog(Window owner)
        {
            CommonItemDialog dialog = IsFolderPicker
                ? ShellDialogs.CreateFolderDialog(Multiselect)
                : new OpenFileDialog { Multiselect = Multiselect, CheckFileExists = EnsureFileExists, CheckPathExists = EnsurePathExists, ReadOnlyChecked = EnsureReadOnly };
            dialog.Title = Title;
            dialog.InitialDirectory = InitialDirectory;
            dialog.DefaultDirectory = DefaultDirectory;
            dialog.AddToRecent = AddToMostRecentlyUsedList;
            dialog.ValidateNames = EnsureValidNames;
            if (dialog.ShowDialog(owner) != true)
            {
                return CommonFileDialogResult.Cancel;
            }

            FileName = IsFolderPicker ? ((OpenFolderDialog)dialog).FolderName : ((OpenFileDialog)dialog).FileName;
            return CommonFileDialogResult.Ok;
        }
    }
}

namespace Microsoft.WindowsAPICodePack.Shell
{
    /// <summary>Shell folder dialogs.</summary>
    internal static class ShellDialogs
    {
        internal static OpenFolderDialog CreateFolderDialog(bool multiselect)
        {
            return new OpenFolderDialog { Multiselect = multiselect };
        }
    }
}
