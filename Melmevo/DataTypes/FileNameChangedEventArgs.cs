using System;
using System.Collections.Generic;

namespace Melmevo.DataTypes
{
    /// <summary>
    /// A data file and its video files were renamed.
    /// </summary>
    public class FileNameChangedEventArgs : EventArgs
    {
        public FileNameChangedEventArgs(string oldFileName, string newFileName, string oldAviBaseName, string newAviBaseName, List<string> oldAviFiles, List<string> newAviFiles)
        {
            this.OldFileName = oldFileName;
            this.NewFileName = newFileName;
            this.OldAviBaseName = oldAviBaseName;
            this.NewAviBaseName = newAviBaseName;
            this.OldAviFiles = oldAviFiles ?? new List<string>();
            this.NewAviFiles = newAviFiles ?? new List<string>();
        }

        public string OldFileName { get; }

        public string NewFileName { get; }

        public string OldAviBaseName { get; }

        public string NewAviBaseName { get; }

        /// <summary>
        /// The old video file names, relative to the data file's folder.
        /// </summary>
        public IEnumerable<string> OldAviFiles { get; }

        /// <summary>
        /// The new video file names, relative to the data file's folder.
        /// </summary>
        public IEnumerable<string> NewAviFiles { get; }
    }
}
