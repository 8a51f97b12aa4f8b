/*
 * Holds the state of one video channel: the AVI files and start offsets loaded into it, its
 * directory and base name, its time and frame range, and its lap. Most setters also push their
 * values into the channel, and the overlay is enabled only when the HD overlay setting is on and
 * the video height equals the HD value. VideoControl creates one instance per channel, and the
 * channel stays fixed after construction. Setting AviFilePaths can block the calling thread for up
 * to ten seconds while it waits for video properties. Clear resets the channel and every stored
 * value.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using Melmevo.LapTiming;
using Melmevo.Utilities;
using Melmevo.WPF.Video;


namespace CircuitTools
{
    public class VideoData
    {
        #region Private Member Variables
        private VideoChannel videoChannel;
        private string directory;
        private string aviBaseName;
        private IEnumerable<string> aviFilePaths;
        private IEnumerable<double> aviStartPositions;
        private double startTime;
        private double endTime;
        private double elapsedTimeSeconds;
        private Lap lap;
        /// <summary>
        /// Static, so it is read from the application resources once, when the type is first used.
        /// </summary>
        private static readonly ApplicationSettings appSettings = (ApplicationSettings)Application.Current.Resources["ApplicationSettings"];
        #endregion // Private Member Variables
        #region Properties
        public VideoChannel VideoChannel
        {
            get { return videoChannel; }

            private set
            {
                if (videoChannel != null)
                {
                    videoChannel = value;

                    // When there are files, the duration handler is removed and then added so that
                    // repeated assignment never subscribes it twice.
                    if (aviFilePaths != null && aviFilePaths.Any())
                    {
                        videoChannel.GotDuration -= OnVideoChannelGotDuration;
                        videoChannel.GotDuration += OnVideoChannelGotDuration;
                        videoChannel.FileNames = aviFilePaths;                        
                    }
                    else
                    {
                        videoChannel.IsTextOverlayEnabled = false;
                    }
                }
            }
        }

        private void OnVideoChannelGotDuration(object sender, EventArgs e)
        {
            // Runs once the duration is known and expects VideoProperties to be set by then.
            videoChannel.IsTextOverlayEnabled = appSettings.IsHDSpeedOverlayDisplayed && videoChannel.VideoProperties.Height == (uint)VerticalVideoResolution.HD;
        }
        


        public Lap Lap
        {
            get { return lap; }
            set 
            {
                lap = value;
            }
        }

        public double ElapsedTimeSeconds
        {
            get { return elapsedTimeSeconds; }
            set { elapsedTimeSeconds = value; }
        }

        /// <summary>
        /// Returns 0 when there is no channel. Setting it applies StartFrame and EndFrame as the
        /// channel's limits before moving, so those must be set first.
        /// </summary>
        public double Position
        {
            get { return videoChannel?.Position ?? 0; }
            private set
            {
                if (videoChannel != null)
                {
                    videoChannel.SetMinMaxPosition(StartFrame, EndFrame);
                    videoChannel.Position = value;
                }
            }
        }
        #endregion // Properties

        #region Public Properties
        public double EndTime
        {
            get { return endTime; }
            set { endTime = value; }
        }

        public double StartTime
        {
            get { return startTime; }
            set { startTime = value; }
        }

        public double StartFrame { get; set; }

        public double EndFrame { get; set; }

        public IEnumerable<string> AviFilePaths
        {
            get { return aviFilePaths; }
            set 
            {
                aviFilePaths = value;
                // Files are handed to the channel before their properties are checked; a null
                // value reaches the channel unchanged.
                videoChannel.FileNames = value;
                if (aviFilePaths != null && aviFilePaths.Any() && appSettings.IsHDSpeedOverlayDisplayed)
                {
                    if(videoChannel.VideoProperties == null)
                    {
                        // Polling runs only if at least one file exists on disk. It checks every
                        // 100 ms and stops when properties appear or after 10000 ms, blocking
                        // whichever thread called the setter.
                        if (aviFilePaths.Any(f => System.IO.File.Exists(f)))
                        {
                            var sw = new Stopwatch();
                            sw.Start();
                            while (videoChannel.VideoProperties == null && sw.ElapsedMilliseconds < 10000)
                            {
                                Thread.Sleep(100);
                            }
                            sw.Stop();
                        }
                    }

                    // If properties never arrived, the overlay stays off.
                    if (videoChannel.VideoProperties != null)
                    {
                        videoChannel.IsTextOverlayEnabled = videoChannel.VideoProperties.Height == (uint)VerticalVideoResolution.HD;
                    }
                    else
                    {
                        videoChannel.IsTextOverlayEnabled = false;
                    }
                }
                else
                {
                    videoChannel.IsTextOverlayEnabled = false;
                }
            }
        }

        public void SetPosition(double newPosition)
        {
            Position = newPosition;
        }

        public IEnumerable<double> AviStartPositions
        {
            get { return aviStartPositions; }
            set
            {
                aviStartPositions = value;
                // Start offsets are passed through unchanged as the channel's per-file positions.
                videoChannel.FilePositions = value;
            }
        }

        public string AviBaseName
        {
            get { return aviBaseName; }
            set { aviBaseName = value; }
        }

        public string Directory
        {
            get { return directory; }
            set { directory = value; }
        }


        #endregion

        #region Constructors
        public VideoData(VideoChannel channel)
        {
            videoChannel = channel;
        }

        #endregion

        #region Public Methods
        public string GetCurrentSource()
        {
            return this.VideoChannel == null ? string.Empty : this.VideoChannel.FileName;
        }

        public void Clear()
        {
            aviBaseName = null;
            directory = null;
            elapsedTimeSeconds = 0;
            endTime = 0;
            if (videoChannel != null)
            {
                // Seeks to the maximum duration before the file lists are cleared.
                videoChannel.Seek(VideoChannel.MaxDuration, SeekMode.Keyframe);
                videoChannel.FileNames = null;
                videoChannel.FilePositions = null;
                videoChannel.IsTextOverlayEnabled = false;
            }
            // Runs while StartFrame and EndFrame still hold their previous values, so those are
            // the limits passed to the channel here.
            Position = 0;
            startTime = 0;
            StartFrame = 0;
            EndFrame = 0;

            lap = null;

        }
        #endregion
    }
}
