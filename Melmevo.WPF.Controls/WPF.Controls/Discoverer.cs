using System;
using Gst.PbUtils;

namespace Melmevo.WPF.Controls
{
    /// <summary>
    /// Probes a media file through the video engine: its duration and its video streams.
    /// </summary>
    public class Discoverer
    {
        /// <summary>
        /// How long the engine may take to probe a file, in nanoseconds.
        /// </summary>
        private const ulong TimeoutNanoseconds = 5000000000;

        /// <summary>
        /// Probes the file at once.
        /// </summary>
        /// <param name="filePath">The media file.</param>
        public Discoverer(string filePath)
        {
            this.FileName = filePath;
            using (Gst.PbUtils.Discoverer discoverer = new Gst.PbUtils.Discoverer(TimeoutNanoseconds))
            {
                DiscovererInfo info = discoverer.DiscoverUri(new Uri(filePath).AbsoluteUri);
                if (info.Result == DiscovererResult.Ok)
                {
                    this.Duration = info.Duration / 1e9;
                    this.VideoStreams = info.VideoStreams;
                }
            }
        }

        /// <summary>
        /// The media file.
        /// </summary>
        public string FileName { get; }

        /// <summary>
        /// The duration in seconds; 0 when the file could not be probed.
        /// </summary>
        public double Duration { get; }

        /// <summary>
        /// The video streams of the file; empty when it has none or could not be probed.
        /// </summary>
        public DiscovererVideoInfo[] VideoStreams { get; } = new DiscovererVideoInfo[0];
    }
}
