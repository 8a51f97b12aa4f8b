using System.Collections.Generic;
using Melmevo.DataSource;
using Melmevo.FileRoutines.Events;
using Microsoft.Win32;

namespace Melmevo.FileRoutines.Win
{
    /// <summary>
    /// Loads and saves split files (the timing gates of a [laptiming] section) through the open and save file dialogs.
    /// Each call ends by raising Melmevo.FileRoutines.SplitFile.LoadComplete or SaveComplete, also when the user cancels.
    /// </summary>
    public static class SplitFile
    {
        private const string Filter = "Split files (*.spl)|*.spl|Data files (*.vbo)|*.vbo|All files (*.*)|*.*";

        /// <summary>
        /// Reads the gates of a file the user picks and raises LoadComplete; its SplitPoints are null when the user
        /// cancels or the file holds no gates.
        /// </summary>
        /// <param name="path">Not used (the caller passes null): the user picks the file</param>
        public static void Load(string path)
        {
            OpenFileDialog dialog = new OpenFileDialog { Filter = Filter };
            if (dialog.ShowDialog() != true)
            {
                FileRoutines.SplitFile.OnLoadComplete(new FileRoutines.SplitFile.LoadCompleteEventArgs(null));
                return;
            }

            FileRoutines.SplitFile.Load(dialog.FileName, FileRoutines.SplitFile.OnLoadComplete);
        }

        /// <summary>
        /// Writes the gates to a split file the user picks and raises SaveComplete.
        /// </summary>
        /// <param name="splits">The gates to save</param>
        public static void Save(List<SplitPoint> splits)
        {
            SaveFileDialog dialog = new SaveFileDialog { Filter = Filter, DefaultExt = ".spl" };
            if (dialog.ShowDialog() == true)
            {
                FileRoutines.SplitFile.Save(dialog.FileName, splits);
            }

            FileRoutines.SplitFile.OnSaveComplete(new SaveCompleteEventArgs());
        }
    }
}
