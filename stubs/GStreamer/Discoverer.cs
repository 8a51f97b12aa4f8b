// Stand-in for gstreamer-sharp (Gst.PbUtils; not served by any package registry): the media discoverer, which
// decodes nothing: it reads the container headers of AVI (RIFF) and MP4/MOV (ISO base media) files for the
// duration, the video size and frame rate and the audio rate and channels, and reports no stream otherwise.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Gst.PbUtils
{
    /// <summary>
    /// The outcome of a discovery.
    /// </summary>
    public enum DiscovererResult
    {
        /// <summary>The file was read.</summary>
        Ok = 0,

        /// <summary>The URI is not a file URI.</summary>
        UriInvalid = 1,

        /// <summary>The file could not be read.</summary>
        Error = 2
    }

    /// <summary>
    /// Finds out the duration and streams of media files.
    /// </summary>
    public class Discoverer : IDisposable
    {
        /// <summary>
        /// Creates a discoverer.
        /// </summary>
        /// <param name="timeout">The time allowed per file, in nanoseconds (headers are read at once).</param>
        public Discoverer(ulong timeout)
        {
        }

        /// <summary>
        /// Reads what the container of a file tells.
        /// </summary>
        /// <param name="uri">The file URI ("file:///...").</param>
        /// <returns>The duration and the streams found.</returns>
        public DiscovererInfo DiscoverUri(string uri)
        {
            var info = new DiscovererInfo();
            if (!Uri.TryCreate(uri, UriKind.Absolute, out Uri parsed) || !parsed.IsFile)
            {
                info.Result = DiscovererResult.UriInvalid;
                return info;
            }

            try
            {
                using (FileStream stream = File.OpenRead(parsed.LocalPath))
                {
                    if (!ContainerReader.ReadRiff(stream, info))
                    {
                        ContainerReader.ReadIsoMedia(stream, info);
                    }
                }

                info.Result = DiscovererResult.Ok;
            }
            catch (IOException)
            {
                info.Result = DiscovererResult.Error;
            }
            catch (UnauthorizedAccessException)
            {
                info.Result = DiscovererResult.Error;
            }

            return info;
        }

        /// <summary>
        /// Releases the discoverer.
        /// </summary>
        public void Dispose()
        {
        }
    }

    /// <summary>
    /// What was found out about a file.
    /// </summary>
    public class DiscovererInfo : IDisposable
    {
        /// <summary>
        /// Gets the outcome.
        /// </summary>
        public DiscovererResult Result { get; internal set; }

        /// <summary>
        /// Gets the duration, in nanoseconds (0 when unknown).
        /// </summary>
        public ulong Duration { get; internal set; }

        /// <summary>
        /// Gets the audio streams.
        /// </summary>
        public DiscovererAudioInfo[] AudioStreams { get; internal set; } = new DiscovererAudioInfo[0];

        /// <summary>
        /// Gets the video streams.
        /// </summary>
        public DiscovererVideoInfo[] VideoStreams { get; internal set; } = new DiscovererVideoInfo[0];

        /// <summary>
        /// Releases the information.
        /// </summary>
        public void Dispose()
        {
        }
    }

    /// <summary>
    /// A stream of a file.
    /// </summary>
    public class DiscovererStreamInfo : IDisposable
    {
        /// <summary>
        /// Creates the stream information.
        /// </summary>
        /// <param name="caps">The stream's capabilities.</param>
        internal DiscovererStreamInfo(Caps caps)
        {
            this.Caps = caps;
        }

        /// <summary>
        /// Gets the stream's capabilities.
        /// </summary>
        public Caps Caps { get; }

        /// <summary>
        /// Releases the information.
        /// </summary>
        public void Dispose()
        {
        }
    }

    /// <summary>
    /// An audio stream; its capabilities hold "rate" and "channels".
    /// </summary>
    public class DiscovererAudioInfo : DiscovererStreamInfo
    {
        /// <summary>
        /// Creates the stream information.
        /// </summary>
        /// <param name="rate">The sample rate, in Hz.</param>
        /// <param name="channels">The number of channels.</param>
        internal DiscovererAudioInfo(int rate, int channels)
            : base(new Caps("audio/x-raw"))
        {
            this.Caps.SetField("rate", rate);
            this.Caps.SetField("channels", channels);
        }
    }

    /// <summary>
    /// A video stream; its capabilities hold "width", "height", "pixel-aspect-ratio" and "framerate".
    /// Pixels are taken as square.
    /// </summary>
    public class DiscovererVideoInfo : DiscovererStreamInfo
    {
        /// <summary>
        /// Creates the stream information.
        /// </summary>
        /// <param name="width">The width, in pixels.</param>
        /// <param name="height">The height, in pixels.</param>
        /// <param name="framerateNum">The frame rate's numerator.</param>
        /// <param name="framerateDenom">The frame rate's denominator.</param>
        internal DiscovererVideoInfo(uint width, uint height, uint framerateNum, uint framerateDenom)
            : base(new Caps("video/x-raw"))
        {
            long divisor = Fraction.GreatestCommonDivisor(framerateNum, framerateDenom);
            this.Width = width;
            this.Height = height;
            this.FramerateNum = (uint)(framerateNum / divisor);
            this.FramerateDenom = (uint)(framerateDenom / divisor);
            this.Caps.SetField("width", (int)width);
            this.Caps.SetField("height", (int)height);
            this.Caps.SetField("pixel-aspect-ratio", new Fraction(this.ParNum, this.ParDenom));
            this.Caps.SetField("framerate", new Fraction(this.FramerateNum, this.FramerateDenom));
        }

        /// <summary>Gets the width, in pixels.</summary>
        public uint Width { get; }

        /// <summary>Gets the height, in pixels.</summary>
        public uint Height { get; }

        /// <summary>Gets the pixel aspect ratio's numerator.</summary>
        public uint ParNum => 1;

        /// <summary>Gets the pixel aspect ratio's denominator.</summary>
        public uint ParDenom => 1;

        /// <summary>Gets the frame rate's numerator.</summary>
        public uint FramerateNum { get; }

        /// <summary>Gets the frame rate's denominator.</summary>
        public uint FramerateDenom { get; }
    }

    /// <summary>
    /// Reads the headers of AVI and MP4/MOV containers.
    /// </summary>
    internal static class ContainerReader
    {
        /// <summary>
        /// Lists the chunks of a region: (id, start of data, end of data).
        /// </summary>
        private delegate IEnumerable<Tuple<string, long, long>> ChunkLister(Stream stream, long start, long end);

        /// <summary>
        /// Reads an AVI file: the stream headers in "hdrl" and the OpenDML frame count.
        /// </summary>
        /// <param name="stream">The file.</param>
        /// <param name="info">Receives the duration and streams.</param>
        /// <returns>False when the file is not an AVI file.</returns>
        internal static bool ReadRiff(Stream stream, DiscovererInfo info)
        {
            byte[] head = Read(stream, 0, 12);
            if (FourCC(head, 0) != "RIFF" || FourCC(head, 8) != "AVI ")
            {
                return false;
            }

            Tuple<long, long> hdrl = Find(RiffChunks, stream, 12, stream.Length, "hdrl");
            if (hdrl == null)
            {
                return true;
            }

            var audio = new List<DiscovererAudioInfo>();
            var video = new List<DiscovererVideoInfo>();
            Tuple<long, long> dmlh = Find(RiffChunks, stream, hdrl.Item1, hdrl.Item2, "odml", "dmlh");
            foreach (Tuple<string, long, long> strl in RiffChunks(stream, hdrl.Item1, hdrl.Item2).Where(c => c.Item1 == "strl"))
            {
                Tuple<long, long> strh = Find(RiffChunks, stream, strl.Item2, strl.Item3, "strh");
                Tuple<long, long> strf = Find(RiffChunks, stream, strl.Item2, strl.Item3, "strf");
                if (strh == null || strf == null)
                {
                    continue;
                }

                byte[] header = Read(stream, strh.Item1, 36);
                byte[] format = Read(stream, strf.Item1, 12);
                uint scale = BinaryPrimitives.ReadUInt32LittleEndian(header.AsSpan(20));
                uint rate = BinaryPrimitives.ReadUInt32LittleEndian(header.AsSpan(24));
                uint length = BinaryPrimitives.ReadUInt32LittleEndian(header.AsSpan(32));
                if (FourCC(header, 0) == "vids")
                {
                    if (dmlh != null && video.Count == 0)
                    {
                        length = Math.Max(length, BinaryPrimitives.ReadUInt32LittleEndian(Read(stream, dmlh.Item1, 4)));
                    }

                    uint width = (uint)BinaryPrimitives.ReadInt32LittleEndian(format.AsSpan(4));
                    uint height = (uint)Math.Abs(BinaryPrimitives.ReadInt32LittleEndian(format.AsSpan(8)));
                    video.Add(new DiscovererVideoInfo(width, height, rate, scale));
                }
                else if (FourCC(header, 0) == "auds")
                {
                    audio.Add(new DiscovererAudioInfo(BinaryPrimitives.ReadInt32LittleEndian(format.AsSpan(4)), BinaryPrimitives.ReadUInt16LittleEndian(format.AsSpan(2))));
                }
                else
                {
                    continue;
                }

                if (rate > 0)
                {
                    info.Duration = Math.Max(info.Duration, (ulong)(length * (double)scale / rate * 1e9));
                }
            }

            info.AudioStreams = audio.ToArray();
            info.VideoStreams = video.ToArray();
            return true;
        }

        /// <summary>
        /// Reads an MP4/MOV file: the movie header and each track's handler, time scale, sample entry and first
        /// sample duration.
        /// </summary>
        /// <param name="stream">The file.</param>
        /// <param name="info">Receives the duration and streams.</param>
        internal static void ReadIsoMedia(Stream stream, DiscovererInfo info)
        {
            Tuple<long, long> moov = Find(IsoBoxes, stream, 0, stream.Length, "moov");
            Tuple<long, long> mvhd = moov == null ? null : Find(IsoBoxes, stream, moov.Item1, moov.Item2, "mvhd");
            if (mvhd == null)
            {
                return;
            }

            byte[] movie = Read(stream, mvhd.Item1, 32);
            bool isLong = movie[0] == 1;
            uint movieScale = BinaryPrimitives.ReadUInt32BigEndian(movie.AsSpan(isLong ? 20 : 12));
            ulong movieDuration = isLong ? BinaryPrimitives.ReadUInt64BigEndian(movie.AsSpan(24)) : BinaryPrimitives.ReadUInt32BigEndian(movie.AsSpan(16));
            if (movieScale > 0)
            {
                info.Duration = (ulong)(movieDuration * 1e9 / movieScale);
            }

            var audio = new List<DiscovererAudioInfo>();
            var video = new List<DiscovererVideoInfo>();
            foreach (Tuple<string, long, long> trak in IsoBoxes(stream, moov.Item1, moov.Item2).Where(b => b.Item1 == "trak"))
            {
                Tuple<long, long> hdlr = Find(IsoBoxes, stream, trak.Item2, trak.Item3, "mdia", "hdlr");
                Tuple<long, long> mdhd = Find(IsoBoxes, stream, trak.Item2, trak.Item3, "mdia", "mdhd");
                Tuple<long, long> stsd = Find(IsoBoxes, stream, trak.Item2, trak.Item3, "mdia", "minf", "stbl", "stsd");
                Tuple<long, long> stts = Find(IsoBoxes, stream, trak.Item2, trak.Item3, "mdia", "minf", "stbl", "stts");
                if (hdlr == null || mdhd == null || stsd == null)
                {
                    continue;
                }

                string handler = FourCC(Read(stream, hdlr.Item1, 12), 8);
                byte[] entry = Read(stream, stsd.Item1 + 8, 36);
                if (handler == "vide" && stts != null)
                {
                    byte[] media = Read(stream, mdhd.Item1, 24);
                    uint mediaScale = BinaryPrimitives.ReadUInt32BigEndian(media.AsSpan(media[0] == 1 ? 20 : 12));
                    uint sampleDuration = BinaryPrimitives.ReadUInt32BigEndian(Read(stream, stts.Item1 + 12, 4));
                    video.Add(new DiscovererVideoInfo(BinaryPrimitives.ReadUInt16BigEndian(entry.AsSpan(32)), BinaryPrimitives.ReadUInt16BigEndian(entry.AsSpan(34)), mediaScale, sampleDuration));
                }
                else if (handler == "soun")
                {
                    audio.Add(new DiscovererAudioInfo((int)(BinaryPrimitives.ReadUInt32BigEndian(entry.AsSpan(32)) >> 16), BinaryPrimitives.ReadUInt16BigEndian(entry.AsSpan(24))));
                }
            }

            info.AudioStreams = audio.ToArray();
            info.VideoStreams = video.ToArray();
        }

        /// <summary>
        /// Lists the chunks of a RIFF region; a "LIST" chunk is listed under its list type, with its contents as data.
        /// </summary>
        private static IEnumerable<Tuple<string, long, long>> RiffChunks(Stream stream, long start, long end)
        {
            for (long position = start; position + 8 <= end;)
            {
                byte[] header = Read(stream, position, 12);
                long size = BinaryPrimitives.ReadUInt32LittleEndian(header.AsSpan(4));
                long dataEnd = Math.Min(position + 8 + size, end);
                bool isList = FourCC(header, 0) == "LIST";
                yield return Tuple.Create(isList ? FourCC(header, 8) : FourCC(header, 0), position + (isList ? 12 : 8), dataEnd);
                position += 8 + size + (size & 1);
            }
        }

        /// <summary>
        /// Lists the boxes of an ISO base media region (32-bit, 64-bit and to-the-end sizes).
        /// </summary>
        private static IEnumerable<Tuple<string, long, long>> IsoBoxes(Stream stream, long start, long end)
        {
            for (long position = start; position + 8 <= end;)
            {
                byte[] header = Read(stream, position, 16);
                long size = BinaryPrimitives.ReadUInt32BigEndian(header);
                int headerSize = 8;
                if (size == 1)
                {
                    size = (long)BinaryPrimitives.ReadUInt64BigEndian(header.AsSpan(8));
                    headerSize = 16;
                }
                else if (size == 0)
                {
                    size = end - position;
                }

                if (size < headerSize)
                {
                    yield break;
                }

                yield return Tuple.Create(FourCC(header, 4), position + headerSize, Math.Min(position + size, end));
                position += size;
            }
        }

        /// <summary>
        /// Finds a nested chunk by the ids on its path.
        /// </summary>
        /// <returns>The start and end of its data, or null.</returns>
        private static Tuple<long, long> Find(ChunkLister list, Stream stream, long start, long end, params string[] path)
        {
            foreach (string id in path)
            {
                Tuple<string, long, long> chunk = list(stream, start, end).FirstOrDefault(c => c.Item1 == id);
                if (chunk == null)
                {
                    return null;
                }

                start = chunk.Item2;
                end = chunk.Item3;
            }

            return Tuple.Create(start, end);
        }

        /// <summary>
        /// Reads bytes at a position; past the end of the file they read as zero.
        /// </summary>
        private static byte[] Read(Stream stream, long position, int count)
        {
            var buffer = new byte[count];
            stream.Position = position;
            int total = 0;
            int read;
            while (total < count && (read = stream.Read(buffer, total, count - total)) > 0)
            {
                total += read;
            }

            return buffer;
        }

        /// <summary>
        /// Reads a four-character code.
        /// </summary>
        private static string FourCC(byte[] bytes, int offset)
        {
            return Encoding.ASCII.GetString(bytes, offset, 4);
        }
    }
}
