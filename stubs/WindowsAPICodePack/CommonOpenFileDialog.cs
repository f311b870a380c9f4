// Stand-in for Microsoft.WindowsAPICodePack's CommonOpenFileDialog (NuGet "WindowsAPICodePack"), which is
// not served here: the members the program sets and calls, handing the dialog on to WPF's own
// Microsoft.Win32.OpenFolderDialog (folder picker) or Microsoft.Win32.OpenFileDialog.
using System.Windows;
using Microsoft.Win32;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    /// <summary>
    /// Opens WPF's folder dialog or file dialog, as IsFolderPicker selects, and sets FileName only
    /// when the user confirms.
    /// </summary>
    public enum CommonFileDialogResult
    {
        Ok,
        Cancel
    }

    public class CommonOpenFileDialog
    {
        public string Title { get; set; }
        public bool IsFolderPicker { get; set; }
        public string InitialDirectory { get; set; }
        public string DefaultDirectory { get; set; }
        public bool AddToMostRecentlyUsedList { get; set; } = true;
        /// <summary>
        /// AllowNonFileSystemItems and ShowPlacesList are stored here but never reach the WPF
        /// dialog, so setting them has no effect.
        /// </summary>
        public bool AllowNonFileSystemItems { get; set; }
        public bool EnsureFileExists { get; set; }
        public bool EnsurePathExists { get; set; }
        public bool EnsureReadOnly { get; set; }
        public bool EnsureValidNames { get; set; }
        public bool Multiselect { get; set; }
        public bool ShowPlacesList { get; set; } = true;
        public string FileName { get; private set; }

        public CommonFileDialogResult ShowDialog(Window ownerWindow)
        {
            CommonItemDialog dialog = IsFolderPicker
                ? new OpenFolderDialog { Multiselect = Multiselect }
                : new OpenFileDialog
                {
                    Multiselect = Multiselect,
                    CheckFileExists = EnsureFileExists,
                    CheckPathExists = EnsurePathExists,
                    ReadOnlyChecked = EnsureReadOnly
                };
            dialog.Title = Title;
            dialog.InitialDirectory = InitialDirectory;
            dialog.DefaultDirectory = DefaultDirectory;
            dialog.AddToRecent = AddToMostRecentlyUsedList;
            dialog.ValidateNames = EnsureValidNames;
            if (dialog.ShowDialog(ownerWindow) != true)
                return CommonFileDialogResult.Cancel;
            FileName = dialog is OpenFolderDialog folderDialog ? folderDialog.FolderName : ((OpenFileDialog)dialog).FileName;
            return CommonFileDialogResult.Ok;
        }
    }
}
