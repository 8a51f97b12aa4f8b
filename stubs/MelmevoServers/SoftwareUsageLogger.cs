// Stand-in for the maker's software usage server client (Melmevo.Licensing.SoftwareUsageLogger), which reports to the
// maker's server that the program was used. That server is not available: this stand-in sends nothing.

namespace Melmevo.Licensing
{
    /// <summary>
    /// Reports the program's use to the maker (here: nothing is sent).
    /// </summary>
    public class SoftwareUsageLogger
    {
        private static readonly SoftwareUsageLogger instance = new SoftwareUsageLogger();

        private SoftwareUsageLogger()
        {
        }

        public static SoftwareUsageLogger Instance => instance;

        /// <summary>
        /// Sends the usage record, with optional details; the stand-in sends nothing.
        /// </summary>
        public void Push(object category = null, object details = null)
        {
        }
    }
}
