using System;
using System.Collections.Generic;
using System.Linq;
#if WINDOWS
using System.Runtime.InteropServices;
using System.Windows.Input;
#endif

namespace Melmevo.Utilities
{
    /// <summary>
    /// Extension methods used throughout the programs.
    /// </summary>
    public static class Extensions
    {
        private static readonly string[] sizeUnits = { "bytes", "KB", "MB", "GB", "TB" };

        /// <summary>
        /// The median of the values (the mean of the two middle values for an even count); NaN when there are none.
        /// </summary>
        public static double Median(this IEnumerable<double> values)
        {
            if (values == null)
                return double.NaN;

            double[] sorted = values.OrderBy(v => v).ToArray();
            if (sorted.Length == 0)
                return double.NaN;

            int middle = sorted.Length / 2;
            return sorted.Length % 2 == 1 ? sorted[middle] : (sorted[middle - 1] + sorted[middle]) / 2;
        }

        /// <summary>
        /// A size in bytes as text for people, e.g. "1.5 GB".
        /// </summary>
        public static string ToFileSizeString(this long bytes)
        {
            double size = bytes;
            int unit = 0;
            while (Math.Abs(size) >= 1024 && unit < sizeUnits.Length - 1)
            {
                size /= 1024;
                unit++;
            }

            return unit == 0 ? string.Format("{0} {1}", bytes, sizeUnits[0]) : string.Format("{0:0.#} {1}", size, sizeUnits[unit]);
        }
#if WINDOWS

        [DllImport("user32.dll")]
        private static extern short GetAsyncKeyState(int virtualKey);

        /// <summary>
        /// True while the physical key is held down, whatever window has the focus and from any thread.
        /// </summary>
        public static bool IsDownAsync(Key key)
        {
            try
            {
                return (GetAsyncKeyState(KeyInterop.VirtualKeyFromKey(key)) & 0x8000) != 0;
            }
            catch (Exception)
            {
                return false;
            }
        }
#endif
    }
}
