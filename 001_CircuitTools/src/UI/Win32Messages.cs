namespace CircuitTools
{
    /// <summary>
    /// The Windows messages the main window handles.
    /// </summary>
    public static class Win32Messages
    {
        /// <summary>
        /// The window enters its moving or sizing loop.
        /// </summary>
        public const int WM_ENTERSIZEMOVE = 0x0231;

        /// <summary>
        /// The window leaves its moving or sizing loop.
        /// </summary>
        public const int WM_EXITSIZEMOVE = 0x0232;

        /// <summary>
        /// A command from the window menu.
        /// </summary>
        public const int WM_SYSCOMMAND = 0x0112;
    }
}
