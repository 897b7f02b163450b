// Stand-in for the Windows API Code Pack dialogs (namespace Microsoft.WindowsAPICodePack.Dialogs):
// CommonOpenFileDialog and CommonFileDialogResult over WPF's OpenFolderDialog, with the members the
// callers use.
using Microsoft.Win32;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum CommonFileDialogResult
    {
        Ok,
        Cancel
    }

    /// <summary>
    /// Picks a folder (every caller sets IsFolderPicker); FileName is the chosen path.
    /// </summary>
    public class CommonOpenFileDialog
    {
        public string Title { get; set; } = "";

        public string InitialDirectory { get; set; } = "";

        public bool IsFolderPicker { get; set; }

        public bool Multiselect { get; set; }

        /// <summary>
        /// Kept for the callers; WPF's dialog lists shell items and returns file-system paths only.
        /// </summary>
        public bool AllowNonFileSystemItems { get; set; }

        public string FileName { get; private set; } = "";

        public CommonFileDialogResult ShowDialog()
        {
            var folder = new OpenFolderDialog { Title = Title, InitialDirectory = InitialDirectory, Multiselect = Multiselect };
            var ok = folder.ShowDialog() == true;
            FileName = ok ? folder.FolderName : "";
            return ok ? CommonFileDialogResult.Ok : CommonFileDialogResult.Cancel;
        }
    }
}
