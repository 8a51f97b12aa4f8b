using Microsoft.Win32;

namespace Melmevo.WPF.Controls
{
    /// <summary>
    /// A dialog in which the user chooses a folder, used like the WPF file dialogs.
    /// </summary>
    public class FolderBrowserDialog
    {
        /// <summary>
        /// The folder the dialog opens in; when empty, FileName is used.
        /// </summary>
        public string InitialDirectory { get; set; }

        /// <summary>
        /// The chosen folder.
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// Shows the dialog modally.
        /// </summary>
        /// <returns>True when the user chose a folder, which is then in FileName</returns>
        public bool? ShowDialog()
        {
            OpenFolderDialog dialog = new OpenFolderDialog
            {
                InitialDirectory = string.IsNullOrEmpty(this.InitialDirectory) ? this.FileName : this.InitialDirectory,
            };
            bool? result = dialog.ShowDialog();
            if (result == true)
            {
                this.FileName = dialog.FolderName;
            }

            return result;
        }
    }
}
