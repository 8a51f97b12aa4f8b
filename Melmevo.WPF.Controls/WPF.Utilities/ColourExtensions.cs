namespace Melmevo.WPF.Utilities
{
    /// <summary>
    /// Conversions between the Windows Forms and the WPF colours.
    /// </summary>
    public static class ColourExtensions
    {
        /// <summary>
        /// The same colour as a WPF colour.
        /// </summary>
        public static System.Windows.Media.Color ToWpfColour(this System.Drawing.Color colour)
        {
            return System.Windows.Media.Color.FromArgb(colour.A, colour.R, colour.G, colour.B);
        }
    }
}
