using System.Collections.Generic;

namespace Melmevo.FileRoutines
{
    /// <summary>
    /// One sample of a data file with all its channels: the values of its [data] line as written, then the
    /// calculated channels.
    /// </summary>
    public class Sample
    {
        public Sample(IReadOnlyList<string> names, IReadOnlyList<double> values)
        {
            this.Names = names;
            this.Values = values;
        }

        /// <summary>
        /// The channel names, with their units in brackets where known; shared by the samples of a file.
        /// </summary>
        public IReadOnlyList<string> Names { get; }

        /// <summary>
        /// The value of each channel, in the order of Names.
        /// </summary>
        public IReadOnlyList<double> Values { get; }
    }
}
