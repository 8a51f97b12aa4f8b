using System;

namespace CircuitTools
{
    public class RenameProgressEventArgs : EventArgs
    {
        /// <summary>
        /// Stored exactly as passed; no range check is applied.
        /// </summary>
        public readonly double PercentComplete;
        /// <summary>
        /// Initializes a new instance of the <see cref="RenameProgressEventArgs"/> class.
        /// </summary>
        public RenameProgressEventArgs(double percentComplete)
        {
            this.PercentComplete = percentComplete;
        }
    }
}
