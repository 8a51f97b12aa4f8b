using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Melmevo.Utilities
{
    /// <summary>
    /// Drives and file access.
    /// </summary>
    public static class DiskUtils
    {
        /// <summary>
        /// The drives of the given type.
        /// </summary>
        /// <param name="type">The type of drive, e.g. removable</param>
        /// <param name="readyOnly">True for only the drives that are ready to be read</param>
        public static IEnumerable<DriveInfo> GetDrives(DriveType type, bool readyOnly)
        {
            DriveInfo[] drives;
            try
            {
                drives = DriveInfo.GetDrives();
            }
            catch (Exception)
            {
                return Enumerable.Empty<DriveInfo>();
            }

            return drives.Where(d => d.DriveType == type && (!readyOnly || d.IsReady)).ToList();
        }

        /// <summary>
        /// True if the file can be opened for reading and writing.
        /// </summary>
        public static bool CanWriteToFile(string path)
        {
            return CanWriteToFile(path, out _);
        }

        /// <summary>
        /// True if the file can be opened for reading and writing; otherwise the reason is given.
        /// </summary>
        public static bool CanWriteToFile(string path, out string errorMessage)
        {
            errorMessage = null;
            try
            {
                using (new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                {
                }

                return true;
            }
            catch (Exception exception)
            {
                errorMessage = exception.Message;
                return false;
            }
        }
    }
}
