namespace Melmevo.Utilities.Win
{
    /// <summary>
    /// How work is handed to the user interface thread.
    /// </summary>
    public enum InvokeMode
    {
        /// <summary>
        /// Post it to the user interface thread and return at once.
        /// </summary>
        BeginInvoke,

        /// <summary>
        /// Run it on the user interface thread and wait until it is done.
        /// </summary>
        WaitForResult,

        /// <summary>
        /// Run it at once when already on the user interface thread, otherwise post it there.
        /// </summary>
        DependOnAvailability,
    }
}
