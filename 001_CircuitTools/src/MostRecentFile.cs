using Melmevo.Utilities;
using System.IO;
using System.Linq;
namespace CircuitTools
{       
    /// <summary>
    /// Wraps one recent-file path and splits out its file name and extension-less name once, at
    /// construction.
    /// </summary>
    public class MostRecentFile
    {
        public string FullName
        {
            get { return this.fullName; }
        }

        /// <summary>
        /// Get the filename
        /// </summary>
        public string Name
        {
            get { return this.name; }
        }

        /// <summary>
        /// Gets the short (name without extension).
        /// </summary>
        /// <value>The short.</value>
        public string ShortName
        {
            get { return this.shortName; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MostRecentFile"/> class.
        /// </summary>
        /// <param name="FullName">The full name.</param>
        public MostRecentFile(string FullName)
        {
            // Example: "C:\clips\run.mp4" gives Name "run.mp4" and ShortName "run".
            this.fullName = FullName;
            name = Path.GetFileName(fullName);
            shortName = Path.GetFileNameWithoutExtension(fullName);
        }       

        private readonly string fullName;
        private readonly string name;
        private readonly string shortName;

        public bool IsAccessible
        {
            get
            {
                // False when the path's root exactly matches a removable drive that is not ready;
                // otherwise depends only on File.Exists.
                return (!DiskUtils.GetDrives(DriveType.Removable, false)
                    .Where(d => !d.IsReady)
                    .Select(dd => dd.RootDirectory.FullName)
                    .ToArray()
                    .Contains(Path.GetPathRoot(fullName))
                    && File.Exists(fullName));
            }
        }
    }
}
