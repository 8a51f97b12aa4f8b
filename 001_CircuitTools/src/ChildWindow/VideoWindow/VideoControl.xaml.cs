/*
 * Hosts a video player with a fixed number of channels, pairing each channel with one VideoData
 * entry, one SyncedLock and the VideoScreen inside the Border at the same index of MainGrid.
 * Channel creation is deferred in stages: it waits for the player type to be initialized, then for
 * this control to be loaded and visible, and then for two later dispatcher idle passes that attach
 * screens and clear file names before AreChannelsInitialized is set. Clicks on a screen are split
 * by a timer into single clicks (play/pause) and double clicks (full screen).
 * SetControllingVideoAndData picks the channel that drives synchronisation and leaves only that
 * one unmuted. FileNameChanged rewrites the stored paths of a VideoData whose files were renamed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Melmevo.DataTypes;
using Melmevo.LapTiming;
using Melmevo.WPF.Utilities;
using Melmevo.WPF.Video;
using Forms = System.Windows.Forms;

namespace CircuitTools
{
    /// <summary>
    /// Interaction logic for VideoControl.xaml
    /// </summary>
    public partial class VideoControl : UserControl, IDisposable
    {
        #region Private Member Variables

        private readonly VideoPlayer videoPlayer;
        /// <summary>
        /// This initial timer is replaced in the constructor before any handler is attached, so
        /// only the constructor's instance is ever used.
        /// </summary>
        private DispatcherTimer clickTimer = new DispatcherTimer();
        /// <summary>
        /// Read once, in the static constructor, from the application resources.
        /// </summary>
        private static readonly ApplicationSettings appSettings;
        /// <summary>
        /// One lock per channel, keyed by the channel object and filled in CreateVideoChannelsNow;
        /// SetControllingVideoAndData holds it while reading the position and seeking.
        /// </summary>
        internal readonly Dictionary<VideoChannel, SyncedLock> ChannelLocks = new Dictionary<VideoChannel, SyncedLock>();
        private VideoData[] data;
        /// <summary>
        /// Set by SetControllingVideoAndData together with ControllingVideoChannel, and reset to
        /// null there when no channel qualifies.
        /// </summary>
        public VideoData ControllingData;
        public VideoChannel ControllingVideoChannel;
        private readonly VideoWindow videoWindow;
        /// <summary>
        /// Static, so the cycle is shared by all instances; each seek pass advances it first,
        /// giving 2, 3, …, 12, 1, 2, … on successive calls.
        /// </summary>
        private static int frameOffsetFudgeFactor = 1;
        #endregion Private Member Variables

        #region Constructors

        /// <summary>
        /// Runs once before the first instance is created and requires an "ApplicationSettings"
        /// resource; the gap settings it writes are static and apply player-wide.
        /// </summary>
        static VideoControl()
        {
            appSettings = (ApplicationSettings)Application.Current.Resources["ApplicationSettings"];

            VideoPlayer.GapVideoPattern = VideoTestPattern.Checkerboard;
            VideoPlayer.GapAudioWave = AudioTestWave.Silence;
            VideoPlayer.GapAudioVolume = 0.1;
        }

        /// <summary>
        /// Initializes a new instance of the VideoControl class
        /// </summary>
        public VideoControl(VideoWindow parent)
        {
            videoWindow = parent;
            InitializeComponent();

            // Each MainGrid child must be a Border or the cast throws; CreateVideoChannelsNow
            // later maps child i to channel i.
            foreach (Border element in MainGrid.Children)
            {
                element.MouseEnter += OnBorderMouseEnter;
                element.MouseMove += OnBorderMouseMove;
                element.MouseDown += OnChannelScreenClick;
            }

            // Click-to-play is turned off because single clicks are handled here through
            // clickTimer.
            videoPlayer = new VideoPlayer(false)
            {
                MuteBackgroundChannels = true,
                IsClickToPlayEnabled = false,
                IsDoubleClickFullScreenEnabled = true,
            };

            // Channels are created after pending layout work, at Loaded priority, rather than
            // directly inside the constructor.
            if (VideoPlayer.IsInitialized)
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    CreateVideoChannels();
                }), DispatcherPriority.Loaded);
            }
            else
            {
                // Subscribing and then checking again handles initialization that completes
                // between the first check and the subscription; in that case the handler is
                // removed and creation is scheduled directly.
                VideoPlayer.Initialized += OnVideoPlayerInitialized;
                if (VideoPlayer.IsInitialized)
                {
                    if (!videoPlayer.Channels.Any())
                    {
                        VideoPlayer.Initialized -= OnVideoPlayerInitialized;
                        Dispatcher.BeginInvoke(new Action(() =>
                        {
                            CreateVideoChannels();
                        }), DispatcherPriority.Loaded);
                    }
                }
            }

            // The interval is two thirds of the system double-click time, so a 500 ms setting
            // gives about 333 ms, after which a click with no second click counts as a single
            // click.
            clickTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromMilliseconds(Forms.SystemInformation.DoubleClickTime / 1.5),
            };

            // Fires only when no second click stopped the timer. Tag holds the sender of the first
            // click; when that is a Border, the first VideoScreen beneath it is searched for.
            // Play/pause toggles only if a channel is attached to that screen.
            clickTimer.Tick += (s, e) =>
            {
                clickTimer.Stop();
                var screen = clickTimer.Tag as VideoScreen;
                if (screen == null)
                {
                    var border = clickTimer.Tag as Border;
                    if (border != null)
                    {
                        screen = border.FindVisualChildren<VideoScreen>(int.MaxValue).FirstOrDefault();
                    }
                }

                if (screen?.VideoChannel != null)
                {
                    videoWindow.PlayPause(true);
                }
            };
        }

        /// <summary>
        /// One-shot handler: it unsubscribes itself and does nothing if channels already exist.
        /// </summary>
        private void OnVideoPlayerInitialized(object sender, EventArgs e)
        {
            VideoPlayer.Initialized -= OnVideoPlayerInitialized;
            if (videoPlayer.Channels.Any())
            {
                return;
            }

            Dispatcher.BeginInvoke(new Action(() =>
            {
                CreateVideoChannels();
            }), DispatcherPriority.Loaded);
        }

        /// <summary>
        /// Removing each handler before adding it keeps repeated calls from subscribing twice.
        /// </summary>
        private void CreateVideoChannels()
        {
            if (this.IsLoaded)
            {
                if (this.IsVisible)
                {
                    CreateVideoChannelsNow();
                }
                else
                {
                    IsVisibleChanged -= OnIsVisibleChanged;
                    IsVisibleChanged += OnIsVisibleChanged;
                }
            }
            else
            {
                Loaded -= OnLoaded;
                Loaded += OnLoaded;
            }
        }

        /// <summary>
        /// Needs a "Constants" resource, and MainGrid needs at least MaxVideos children; otherwise
        /// the indexer at the screen-binding step throws.
        /// </summary>
        private void CreateVideoChannelsNow()
        {
            var maxVideos = ((Constants)Application.Current.Resources["Constants"]).MaxVideos;

            Data = new VideoData[maxVideos];
            for (var i = 0; i < maxVideos; i++)
            {
                var videoPlayerChannel = new VideoChannel
                {
                    TextOverlayFont = "Sans 15",
                    TextOverlayHorizontalAlignment = HorizontalAlignment.Right,
                    TextOverlayVerticalAlignment = VerticalAlignment.Bottom,
                };
                
                ChannelLocks.Add(videoPlayerChannel, new SyncedLock("VideoChannelLock" + i, 10000));
                videoPlayer.AddChannel(videoPlayerChannel);
                // Data[i] and channel i are built in the same order, which later lets
                // SetControllingVideoAndData use a data index as a channel index.
                Data[i] = new VideoData(videoPlayerChannel);

                // The dummy name is replaced by an empty string only at ApplicationIdle, after the
                // screens have been attached.
                videoPlayerChannel.FileName = VideoChannel.DummyFileName;
                videoPlayerChannel.ScreenClick += OnChannelScreenClick;
            }

            // The nested calls order the work: screens are attached at ContextIdle, and only after
            // that are names cleared and the static ready flag set, at ApplicationIdle.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                for (var i = 0; i < maxVideos; i++)
                {
                    // ElementAt(i) relies on Channels keeping the order in which AddChannel was
                    // called.
                    videoPlayer.Channels.ElementAt(i).VideoScreen = ((Border)MainGrid.Children[i]).Child as VideoScreen;
                }

                Dispatcher.BeginInvoke(new Action(() =>
                {
                    foreach (var channel in videoPlayer.Channels)
                    {
                        channel.FileName = string.Empty;
                    }

                    VideoPlayer.AreChannelsInitialized = true;
                }), DispatcherPriority.ApplicationIdle);
            }), DispatcherPriority.ContextIdle);
        }

        /// <summary>
        /// One-shot: it either builds the channels now or waits for visibility, then unsubscribes.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (this.IsVisible)
            {
                CreateVideoChannelsNow();
            }
            else
            {
                IsVisibleChanged -= OnIsVisibleChanged;
                IsVisibleChanged += OnIsVisibleChanged;
            }

            Loaded -= OnLoaded;
        }

        /// <summary>
        /// Builds the channels only on the first change to visible; a change to hidden is ignored
        /// and the subscription stays.
        /// </summary>
        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                CreateVideoChannelsNow();
                IsVisibleChanged -= OnIsVisibleChanged;
            }
        }
        #endregion Constructors

        #region Public Properties

        public VideoPlayer VideoPlayer => videoPlayer;
        public VideoData[] Data
        {
            get { return data; }
            set
            {
                data = value;
            }
        }
        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Each relative AVI name is combined with its file's directory; for example, OldFileName
        /// "s\run.dat" and OldAviFiles ["run_1.avi"] give "s\run_1.avi". An entry matches when its
        /// directory and base name match case-insensitively and its path list equals the old full
        /// paths element by element. All matching entries are updated.
        /// </summary>
        public void FileNameChanged(FileNameChangedEventArgs e)
        {
            var oldDirectoryName = Path.GetDirectoryName(e.OldFileName);
            var newDirectoryName = Path.GetDirectoryName(e.NewFileName);
            // A null list becomes an empty array, so a null old list matches entries whose paths
            // are an empty, non-null sequence.
            var oldAviFullPaths = (e.OldAviFiles != null) ? e.OldAviFiles.Select(f => Path.Combine(oldDirectoryName, f)).ToArray() : new string[0];
            var newAviFullPaths = (e.NewAviFiles != null) ? e.NewAviFiles.Select(f => Path.Combine(newDirectoryName, f)).ToArray() : new string[0];

            // Requires the channels to have been created, since data is null until
            // CreateVideoChannelsNow runs.
            foreach (var videoData in data)
            {
                if ((string.Compare(oldDirectoryName, videoData.Directory, true) == 0) &&
                    (string.Compare(videoData.AviBaseName, e.OldAviBaseName, true) == 0) &&
                    (videoData.AviFilePaths != null) && (videoData.AviFilePaths.Count() == oldAviFullPaths.Count()))
                {
                    var match = true;
                    for (var i = 0; i < oldAviFullPaths.Length; i++)
                    {
                        if (string.Compare(videoData.AviFilePaths.ElementAt(i), oldAviFullPaths[i], true) != 0)
                        {
                            match = false;
                            break;
                        }
                    }

                    if (match)
                    {
                        // Store the current position because setting the AviBaseName causes it to reset
                        var position = videoData.Position;
                        videoData.AviBaseName = e.NewAviBaseName;
                        videoData.Directory = newDirectoryName;
                        videoData.AviFilePaths = newAviFullPaths.ToArray();
                        // Goes through the channel directly because VideoData.Position has a
                        // private setter.
                        videoData.VideoChannel.Position = position;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the index of the controlling channel, or -1 when none qualifies.
        /// </summary>
        internal int SetControllingVideoAndData()
        {
            if (data != null)
            {
                KeyValue<VideoData, int> source;
                if (appSettings.ShowWholeSessions == true)
                {
                    var indexOfVideoChannelToControl = -1;
                    var duration = 0.0;

                    // Uses EndTime minus StartTime with a strict comparison, so ties keep the
                    // earlier index and lengths of zero or less never qualify. Lengths [30, 45,
                    // 45] select index 1. This branch returns without muting channels or seeking.
                    for (var i = 0; i < data.Count(); i++)
                    {
                        var videoData = data[i];
                        if ((videoData != null) && (videoData.VideoChannel != null))
                        {
                            var length = videoData.EndTime - videoData.StartTime;
                            // if this videoPlayerChannel is longer than the last one we found
                            if (length > duration)
                            {
                                // mark this one as the channel to control for synchronisation
                                indexOfVideoChannelToControl = i;
                                duration = length;
                            }
                        }
                    }
                    if (indexOfVideoChannelToControl >= 0)
                    {
                        // Select the longest video to control
                        ControllingData = data[indexOfVideoChannelToControl];
                        ControllingVideoChannel = ControllingData.VideoChannel;

                        return indexOfVideoChannelToControl;
                    }
                }

                var index = 0;
                // The captured counter pairs each entry with its position; FirstOrDefault stops at
                // the first entry with a datum lap, so the counter only reaches that entry.
                source = data.Select(d => new KeyValue<VideoData, int>(d, index++)).FirstOrDefault(vdi => (vdi.VideoData != null) && (vdi.VideoData.Lap != null) && vdi.VideoData.Lap.Datum);
                if (source == null)
                {
                    var i = 0;
                    // Fallback: the first entry that has any lap.
                    source = data.Select(d => new KeyValue<VideoData, int>(d, i++)).FirstOrDefault(vdi => (vdi.VideoData != null) && (vdi.VideoData.Lap != null));
                }

                if (source != null)
                {
                    ControllingData = source.VideoData;
                    ControllingVideoChannel = videoPlayer.Channels.ElementAt(source.Index);

                    // All channels are muted and then the controller is unmuted, so only the
                    // controlling channel's audio plays.
                    foreach (var channel in videoPlayer.Channels)
                    {
                        channel.Mute();
                    }
                    ControllingVideoChannel.UnMute();

                    if (!string.IsNullOrEmpty(ControllingVideoChannel.FileName))
                    {
                        using (ChannelLocks[ControllingVideoChannel].Lock())
                        {
                            var position = ControllingVideoChannel.Position;
                            //Get frame rate
                            var frameRate = ControllingVideoChannel.VideoProperties == null ? 24.000 : Math.Round(Convert.ToDouble(ControllingVideoChannel.VideoProperties.FramerateNum) / Convert.ToDouble(ControllingVideoChannel.VideoProperties.FramerateDenom), 3);
                            if (frameOffsetFudgeFactor >= 12)
                            {
                                frameOffsetFudgeFactor = 1;
                            }
                            else
                            {
                                frameOffsetFudgeFactor++;
                            }
                            // With position 100, frame rate 29.97 and factor 3, the first seek
                            // goes to 189.91. The second seek returns to the original position, so
                            // the channel ends where it started.
                            var offsetPosition = position + (frameRate * frameOffsetFudgeFactor);

                            ControllingVideoChannel.Seek(offsetPosition, SeekMode.Keyframe);
                            ControllingVideoChannel.Seek(position, SeekMode.Default);
                        }
                    }
                    return source.Index;
                }
            }

            // Reached when data is null or no entry has a lap; only the first channel is unmuted,
            // and the rest keep their current mute state.
            ControllingData = null;
            ControllingVideoChannel = null;

            videoPlayer.Channels.FirstOrDefault()?.UnMute();

            return -1;
        }
        #endregion Public Methods

        #region Private Methods
        /// <summary>
        /// Capture keeps move events arriving at this Border, so OnBorderMouseMove can release the
        /// capture once the hit test finds nothing under the pointer.
        /// </summary>
        private void OnBorderMouseEnter(object sender, MouseEventArgs e)
        {
            var border = (Border)sender;
            border.CaptureMouse();
        }

        private void OnBorderMouseMove(object sender, MouseEventArgs e)
        {
            var border = (Border)sender;
            if (border.IsMouseCaptured)
            {
                var hitTestResult = VisualTreeHelper.HitTest(border, e.GetPosition(border));
                if ((hitTestResult == null) || (hitTestResult.VisualHit == null))
                {
                    border.ReleaseMouseCapture();
                }
            }
        }

        /// <summary>
        /// A first click starts the delayed single-click action. A second click (ClickCount above
        /// 1) cancels it and, when the sender is a Border whose screen is not already full screen,
        /// releases the capture and switches that channel to full screen.
        /// </summary>
        private void OnChannelScreenClick(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 1)
            {
                clickTimer.Tag = sender;
                clickTimer.Start();
            }
            else
            {
                clickTimer.Stop();
                clickTimer.Tag = null;
                if (sender is Border border)
                {
                    var screen = border.FindVisualChildren<VideoScreen>(int.MaxValue).FirstOrDefault();

                    if ((screen?.VideoChannel != null) && (!screen.VideoChannel.IsFullScreen))
                    {
                        border.ReleaseMouseCapture();
                        screen.VideoChannel.IsFullScreen = true;
                    }
                }
            }
        }
        #endregion Private Methods


        #region IDisposable Support
        private bool disposedValue = false;
        
        /// <summary>
        /// Removing the handler from the static event stops the player type from keeping this
        /// control alive through it.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    VideoPlayer.Initialized -= OnVideoPlayerInitialized;
                    videoPlayer?.Dispose();
                }

                disposedValue = true;
            }
        }
        
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

    }
}
