using System;

namespace Melmevo.Utilities.Win
{
    /// <summary>
    /// The status display of the program that uses the library: statuses popped here are popped from the program's own
    /// status stack, which the program hands in at start.
    /// </summary>
    public static class Progress
    {
        /// <summary>
        /// Pops a status from the program's status stack; set by the program.
        /// </summary>
        public static Action<string> StatusPopper { get; set; }

        /// <summary>
        /// Removes the status pushed with the given text.
        /// </summary>
        /// <param name="statusText">The text the status was pushed with.</param>
        public static void PopStatus(string statusText)
        {
            StatusPopper?.Invoke(statusText);
        }
    }
}
