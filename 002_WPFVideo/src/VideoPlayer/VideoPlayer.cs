using Melmevo.Utilities;
using GLib;
using Gst;
using Gst.PbUtils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace Melmevo.WPF.Video
{
    /// <summary>
    /// Represents a component that can be used to play multiple video channels at the same time.
    /// </summary>
    public class VideoPlayer : BasePropertyChanged, IDisposable
    {
        /// <summary>
        /// The number of nanoseconds in one second.
        /// </summary>
        internal const double NanosecondsPerSecond = 1e9;

        /// <summary>
        /// One nanosecond.
        /// </summary>
        internal const double Nanosecond = 1e-9;

        /// <summary>
        /// Occurs whenever the underlying media framework has been initialized for the first time.
        /// </summary>
        public static event EventHandler Initialized;

        /// <summary>
        /// Occurs whenever the underlying media framework has finished initializing all currently enabled video channels and
        /// the video player is ready to start playback.
        /// </summary>
        public static event EventHandler ChannelsInitialized;

        /// <summary>
        /// Occurs whenever the <see cref="VideoPlayer.AudioMode"/> property has changed.
        /// </summary>
        public static event EventHandler AudioModeChanged;

        /// <summary>
        /// Occurs whenever the <see cref="VideoPlayer.VideoMode"/> property has changed.
        /// </summary>
        public static event EventHandler VideoModeChanged;

        /// <summary>
        /// If the underlying media framework has been initialized.
        /// </summary>
        private static bool isInitialized;

        /// <summary>
        /// If the <see cref="VideoPlayer.AreChannelsInitialized"/> property has been set to <c>true</c> once.
        /// </summary>
        private static bool areChannelsInitialized;

        /// <summary>
        /// The path of the GStreamer binaries.
        /// </summary>
        private static string binariesPath;

        /// <summary>
        /// The path of the GStreamer plugins.
        /// </summary>
        private static string pluginPath;

        /// <summary>
        /// The default audio mode which will be applied to all video channels inside the video player
        /// that are set to <see cref="AudioMode.Auto"/>.
        /// </summary>
        private static AudioMode audioMode = AudioMode.Auto;

        /// <summary>
        /// The default video mode which will be applied to all video channels inside the video player
        /// that are set to <see cref="VideoMode.Auto"/>.
        /// </summary>
        private static VideoMode videoMode = VideoMode.Direct3D;

        /// <summary>
        /// If a video player that is using <see cref="VideoPlayer.SyncOnStop"/> should let the underlying
        /// media framework finish all operations.
        /// </summary>
        /// <remarks>
        /// Ignoring these will make the <see cref="VideoPlayer.Position"/> property
        /// have incorrect values.
        /// </remarks>
        private bool syncOnStop;

        /// <summary>
        /// If all video channels that are not fullscreen, should be muted, when at least one video channel is fullscreen.
        /// </summary>
        private bool muteBackgroundChannels;

        /// <summary>
        /// If all video channels should be muted.
        /// </summary>
        private bool isMuted;

        /// <summary>
        /// The GStreamer message <see cref="MainLoop" />.
        /// </summary>
        private static MainLoop messageLoop;

        /// <summary>
        /// The video channels currently inside this video player.
        /// </summary>
        private readonly List<VideoChannel> channels = new List<VideoChannel>();

        /// <summary>
        /// The speed of playback for all video channels.
        /// </summary>
        private double playbackSpeed = 1;

        /// <summary>
        /// Indicates if the underlying pipeline, instead of directly on <see cref="VideoChannel"/>s' media framework, should be used.
        /// </summary>
        private bool usePipeline;

        /// <summary>
        /// The underlying GStreamer pipeline.
        /// </summary>
        private Pipeline pipeline;

        /// <summary>
        /// Indicates whether a single mouse click can toggle play/pause in all <see cref="VideoPlayer.Channels"/>.
        /// </summary>
        private bool isClickToPlayEnabled = true;

        /// <summary>
        /// Indicates whether a double mouse click can toggle fullscreen mode in all <see cref="VideoPlayer.Channels"/>.
        /// </summary>
        private bool isDoubleClickFullScreenEnabled = true;

        /// <summary>
        /// The details of which channels were muted prior to a fullscreen toggle requiring background channels to be muted.
        /// </summary>
        private Dictionary<VideoChannel, bool> mutedChannels = new Dictionary<VideoChannel, bool>();

        /// <summary>
        /// The test pattern to be used for video 'gap' filling or if a video (or audio) is unavailable for a video channel and
        /// the underlying media framework had been configured to not halt on missing media
        /// (see <see cref="VideoChannel.AlwaysSyncAllChannels"/>.
        /// </summary>
        private static VideoTestPattern gapVideoPattern = VideoTestPattern.Black;

        /// <summary>
        /// The test pattern to be used for audio 'gap' filling or if a video (or audio) is unavailable for a video channel and
        /// the underlying media framework had been configured to not halt on missing media
        /// (see <see cref="VideoChannel.AlwaysSyncAllChannels"/>.
        /// </summary>
        private static AudioTestWave gapAudioWave = AudioTestWave.PinkNoise;

        /// <summary>
        /// The wave frequency to be used for audio 'gap' filling or if a video (or audio) is unavailable for a video channel
        /// and the underlying media framework had been configured to not halt on missing media
        /// (see <see cref="VideoChannel.AlwaysSyncAllChannels"/>.
        /// </summary>
        private static double gapAudioFrequency = 1000;

        /// <summary>
        /// The wave volume to be used for audio 'gap' filling or if a video (or audio) is unavailable for a video channel
        /// and the underlying media framework had been configured to not halt on missing media
        /// (see <see cref="VideoChannel.AlwaysSyncAllChannels"/>.
        /// </summary>
        private static double gapAudioVolume = 0.2;

        /// <summary>
        /// Static global settings to enable video playback or not.
        /// </summary>
        private static bool isAudioEnabled = true, isVideoEnabled = true;

        /// <summary>
        /// Represents the VideoPlayer static constructor. Initialization of static properties is done here.
        /// </summary>
        static VideoPlayer()
        {
            // GetEntryAssembly returns null when the code is hosted without a managed entry point,
            // so the executing assembly's folder is used instead.
            string assemblyPath = Path.GetDirectoryName(Assembly.GetEntryAssembly()?.Location ?? Assembly.GetExecutingAssembly().Location);
            GStreamerBinariesPath = Path.Combine(assemblyPath, "GStreamer");
            GStreamerPluginPath = Path.Combine(assemblyPath, "GStreamer", "Plugins");
            // OnInitializedStatic removes itself on the first raise, so it stays subscribed only
            // until Initialize first succeeds.
            Initialized += OnInitializedStatic;
        }

        /// <summary>
        /// Creates a new instance of the <see cref="VideoPlayer"/> class.
        /// </summary>
        /// <param name="initialize">Initializes the player with automatically subscribing to
        /// <see cref="VideoPlayer.Initialized" />.</param>
        public VideoPlayer(bool initialize = true)
        {
            // With initialize false and the framework not yet up, nothing here starts it, and
            // Initialize must be called before playback members return real values.
            if (!IsInitialized & initialize)
                Initialize();

            //Initialize the pipeline, if used
            if (usePipeline)
            {
                // With the framework already up, the pipeline is created immediately. Otherwise
                // creation waits for Initialized, whose handler unsubscribes itself so the
                // pipeline is created once.
                if (IsInitialized) CreatePipeline();
                else Initialized += OnInitialized;
            }
        }

        /// <summary>
        /// Indicates whether the underlying media framework has been initialized or not.
        /// </summary>
        public static bool IsInitialized
        {
            get { return isInitialized; }
        }

        /// <summary>
        /// Indicates whether the <see cref="VideoPlayer.AreChannelsInitialized"/> property has been set to <c>true</c> once.
        /// </summary>
        public static bool AreChannelsInitialized
        {
            // ChannelsInitialized is raised every time true is assigned, not only the first time.
            // Assigning false raises nothing.
            get { return areChannelsInitialized; }
            set
            {
                areChannelsInitialized = value;
                //Invoke event whenever the channels have been initialized
                if (value) ChannelsInitialized?.Invoke(null, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets the version of the underlying GStreamer framework.
        /// </summary>
        public static string GStreamerVersion => $"{Gst.Version.Major}.{Gst.Version.Minor}."
            + $"{Gst.Version.Micro}.{Gst.Version.Nano}";

        /// <summary>
        /// Gets the path of the underlying GStreamer framework.
        /// </summary>
        public static string GStreamerBinariesPath
        {
            get => binariesPath;
            set
            {
                //Remove the current path from PATH environment variable, if specified.
                string existingPaths = Environment.GetEnvironmentVariable("PATH");
                // The previous entry is removed from PATH before the new one is added, so PATH
                // never holds both. Matching is case-insensitive and on whole entries only.
                // Surviving entries are re-joined with a trailing ';'. Example: PATH "A;B", old
                // path "b", new path "C" gives "C;A;".
                if (!string.IsNullOrWhiteSpace(binariesPath))
                {
                    string[] pathEntries = existingPaths.Split(';');
                    existingPaths = string.Empty;
                    foreach (string path in pathEntries.Where(p => p.ToUpper() != binariesPath.ToUpper()))
                    {
                        //Ignore the current path we are removing
                        existingPaths += $"{path};";
                    }
                }

                //Save new path and add it to the PATH environment variable.
                binariesPath = value;
                // The new path is prepended so its native libraries are found ahead of any other
                // GStreamer copies on PATH. A blank value adds nothing. This has to take effect
                // before the first call into GStreamer, which is why the static constructor sets
                // it.
                if (!string.IsNullOrWhiteSpace(binariesPath))
                    Environment.SetEnvironmentVariable("PATH", $"{binariesPath};{existingPaths}");
            }
        }

        /// <summary>
        /// Gets the path of the GStreamer plugins.
        /// </summary>
        public static string GStreamerPluginPath
        {
            get => pluginPath;
            set
            {
                pluginPath = value;
                // GStreamer reads this variable when it initializes. Assigning null removes the
                // variable from the process environment.
                Environment.SetEnvironmentVariable("GST_PLUGIN_PATH", value);
            }
        }

        /// <summary>
        /// Gets or sets the audio mode which will be applied to all video channels inside the video player
        /// that are set to <see cref="AudioMode.Auto" />.
        /// </summary>
        public static AudioMode AudioMode
        {
            get => audioMode;
            set
            {
                audioMode = value;
                // Raised on every assignment, even when the value does not change, with a null
                // sender because the setting is static.
                AudioModeChanged?.Invoke(null, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets or sets the video mode which will be applied to all video channels inside the video player
        /// that are set to <see cref="VideoMode.Auto" />.
        /// </summary>
        public static VideoMode VideoMode
        {
            get => videoMode;
            set
            {
                videoMode = value;
                // Raised on every assignment, even when the value does not change, with a null
                // sender because the setting is static.
                VideoModeChanged?.Invoke(null, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets or sets the video pattern.
        /// </summary>
        /// <value>
        /// The gap video pattern.
        /// </value>
        public static VideoTestPattern GapVideoPattern { get => gapVideoPattern; set => gapVideoPattern = value; }

        /// <summary>
        /// Gets or sets the video screen gap audio wave pattern.
        /// </summary>
        /// <value>
        /// The video screen gap audio wave pattern.
        /// </value>
        public static AudioTestWave GapAudioWave { get => gapAudioWave; set => gapAudioWave = value; }

        /// <summary>
        /// Gets or sets the gap audio frequency.
        /// </summary>
        /// <value>
        /// The gap audio frequency.
        /// </value>
        public static double GapAudioFrequency { get => gapAudioFrequency; set => gapAudioFrequency = value; }

        /// <summary>
        /// Gets or sets the gap audio volume.
        /// </summary>
        /// <value>
        /// The gap audio volume.
        /// </value>
        public static double GapAudioVolume { get => gapAudioVolume; set => gapAudioVolume = value; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is audio enabled.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is audio enabled; otherwise, <c>false</c>.
        /// </value>
        public static bool IsAudioEnabled { get => isAudioEnabled; set => isAudioEnabled = value; }

        /// <summary>
        /// Gets a value indicating whether this instance is video enabled.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is video enabled; otherwise, <c>false</c>.
        /// </value>
        public static bool IsVideoEnabled { get => isVideoEnabled; set => isVideoEnabled = value; }

        /// <summary>
        /// Gets the video channels currently inside this video player.
        /// </summary>
        public IEnumerable<VideoChannel> Channels => channels;

        /// <summary>
        /// Gets or sets the current position in the media file in seconds.
        /// </summary>
        public double Position
        {
            get
            {
                // NaN marks an uninitialized framework, while 0 means no channels. Otherwise the
                // first channel's position stands for all channels.
                if (!IsInitialized) return double.NaN;
                return channels.Any()
                    ? channels.First().Position
                    : 0;
            }
            set
            {
                // The seek uses accurate mode on every channel. The getter then reads the position
                // back from the first channel.
                Seek(value, SeekMode.Accurate);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the speed of playback for all video channels.
        /// </summary>
        public double PlaybackSpeed
        {
            get => playbackSpeed;
            set
            {
                // Before initialization the value is dropped and playbackSpeed keeps its old
                // value. Channels added later do not receive this speed from AddChannel.
                if (!IsInitialized) return;
                playbackSpeed = value;
                foreach (VideoChannel channel in channels)
                    channel.PlaybackSpeed = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is currently playing.
        /// </summary>
        public bool IsPlaying
        {
            get
            {
                if (!IsInitialized) return false;
                // Without the pipeline, the player counts as playing when any single channel
                // plays.
                return usePipeline
                    ? pipeline.CurrentState == State.Playing
                    : channels.Any(c => c.IsPlaying);
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is currently stopped.
        /// </summary>
        public bool IsStopped
        {
            get
            {
                if (!IsInitialized) return false;
                // In pipeline mode Paused counts as stopped, matching Stop, which pauses the
                // pipeline. In channel mode only ready channels are considered, and with none
                // ready the result is true because All is true on an empty set.
                return usePipeline
                    ? pipeline.CurrentState == State.Paused
                    : channels.Where(c => c.IsReady).All(c => c.IsStopped);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether <see cref="VideoPlayer" />
        /// should let the library finish all operations when calling <see cref="VideoPlayer.Stop" />.
        /// </summary>
        /// <remarks>
        /// Ignoring these will make the <see cref="VideoPlayer.Position" />
        /// property have incorrect values.
        /// </remarks>
        public bool SyncOnStop
        {
            get => syncOnStop;
            set
            {
                syncOnStop = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether all video channels should be muted.
        /// </summary>
        public bool IsMuted
        {
            get => isMuted;
            set
            {
                isMuted = value;
                // Muting always mutes every channel. Unmuting while MuteBackgroundChannels is on
                // defers to the fullscreen rules, so background channels can stay muted and saved
                // states can be restored as muted.
                if (value)
                {
                    foreach (VideoChannel channel in channels)
                        channel.IsMuted = true;
                }
                else if (MuteBackgroundChannels)
                    MuteBackgroundChannelsIfNecessary();
                else
                    foreach (VideoChannel channel in channels)
                        channel.IsMuted = false;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether all <see cref="VideoPlayer.Channels" />
        /// that are not fullscreen, should be muted, when at least one channel is fullscreen.
        /// </summary>
        public bool MuteBackgroundChannels
        {
            get => muteBackgroundChannels;
            set
            {
                muteBackgroundChannels = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether a single mouse click can toggle play/pause in all <see cref="VideoPlayer.Channels" />.
        /// </summary>
        public bool IsClickToPlayEnabled
        {
            get { return isClickToPlayEnabled; }
            set
            {
                isClickToPlayEnabled = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether a double mouse click can toggle fullscreen mode in all <see cref="VideoPlayer.Channels" />.
        /// </summary>
        public bool IsDoubleClickFullScreenEnabled
        {
            get { return isDoubleClickFullScreenEnabled; }
            set
            {
                isDoubleClickFullScreenEnabled = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Handles the <see cref="VideoPlayer.Initialized"/> static (shared) event.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event data.</param>
        private static void OnInitializedStatic(object sender, EventArgs e)
        {
            // Unsubscribing on the first raise makes this handler run only once.
            Initialized -= OnInitializedStatic;
        }

        /// <summary>
        /// Handles the <see cref="VideoPlayer.Initialized"/> event for the current instance.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event data.</param>
        private void OnInitialized(object sender, EventArgs e)
        {
            Initialized -= OnInitialized;
            CreatePipeline();
        }

        /// <summary>
        /// Configures GStreamer in this application instance and Initializes the media framework.
        /// </summary>
        /// <returns><c>true</c> if the media framework could be initialized; otherwise, <c>false</c>.</returns>
        public static bool Initialize()
        {
            //These flags have the same effect as setting the environment variables named with the same names.
            string[] args = Environment
                .GetCommandLineArgs()
                .Skip(1)
                .Where(s => s.StartsWith("--"))
                .ToArray();

            bool result = true;
            // A failed initialization returns false and leaves isInitialized false, does not start
            // the loop and does not raise Initialized. Only options starting with "--" after the
            // executable path are passed on, as GStreamer parses its own options from them.
            try { Gst.Application.InitCheck(ref args); }
            catch (ApplicationException) { result = false; }
            if (result)
            {
                //Start a GStreamer message loop in the background.
                MainLoop loop = messageLoop = new MainLoop();
                // The loop is captured in a local, so the thread runs the loop created here even
                // after ShutDown clears messageLoop. As a background thread it does not keep the
                // process alive.
                new System.Threading.Thread(() =>
                {
                    // Run blocks until ShutDown calls Quit on this loop.
                    loop.Run();
                })
                {
                    Name = "GStreamer Message Loop",
                    IsBackground = true
                }.Start();

                //Create and instantly dispose a fake discoverer to avoid thread deadlocks during the first pass for some reason
                //which can potentially make realtime decoding not work.
                Discoverer discoverer = new Discoverer((ulong)(5 * NanosecondsPerSecond));
                // The timeout given to the discoverer above is 5 seconds in nanoseconds: 5 × 1e9 =
                // 5,000,000,000.
                discoverer.Dispose();

                // The flag is set before the event is raised so handlers such as OnInitialized,
                // and anything checking IsInitialized, already see the framework as ready.
                isInitialized = true;
                Initialized?.Invoke(null, EventArgs.Empty);
            }
            return result;
        }

        /// <summary>
        /// Creates the underlying media framework pipeline.
        /// </summary>
        private void CreatePipeline()
        {
            pipeline = new Pipeline();
            // AddSignalWatch delivers bus messages through the default GLib main context, which
            // the loop started in Initialize runs, so OnPipelineBusMessage and the EOS,
            // StateChanged and AsyncDone events it raises run on the "GStreamer Message Loop"
            // thread, not on the UI thread.
            pipeline.Bus.AddSignalWatch();
            pipeline.Bus.Message += OnPipelineBusMessage;
        }

        /// <summary>
        /// Handles the underlying pipeline <see cref="Bus.Message"/> event for the current instance.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="args">The event data.</param>
        private void OnPipelineBusMessage(object sender, MessageArgs args)
        {
            Message msg = args.Message;
            switch (msg.Type)
            {

                case MessageType.Eos:
                    //Invoke external EOS event
                    EOS?.Invoke(this, EventArgs.Empty);
                    break;

                case MessageType.StateChanged:
                    // This carries no state, unlike the events forwarded from channels.
                    // State-change messages are posted by every element in the pipeline, so this
                    // fires many times per transition.
                    StateChanged?.Invoke(this, StateEventArgs.Empty);
                    break;

                case MessageType.AsyncDone:
                    AsyncDone?.Invoke(this, EventArgs.Empty);
                    break;
            }
        }

        /// <summary>
        /// Adds the specified channel to this video player and unlinks the channel's parent player to its current one, if any.
        /// </summary>
        /// <param name="channel">The channel to add.</param>
        public void AddChannel(VideoChannel channel)
        {
            // Null and already-contained channels are ignored without an error.
            if (channel == null) return;
            if (channels.Contains(channel)) return;

            //Add the channel to the pipeline, if necessary.
            if (usePipeline)
                pipeline.Add(channel.Pipeline);

            channels.Add(channel);
            channel.VideoPlayer = this;
            // Removing before adding keeps a handler from being attached twice if the channel was
            // already wired to this player.
            channel.IsFullScreenChanged -= OnChannelFullScreenChanged;
            channel.IsFullScreenChanged += OnChannelFullScreenChanged;
            channel.StateChanged -= OnChannelStateChanged;
            channel.StateChanged += OnChannelStateChanged;
            channel.Closed -= OnChannelClosed;
            channel.Closed += OnChannelClosed;
        }

        /// <summary>
        /// Closes the specified <paramref name="channel"/>.
        /// </summary>
        /// <param name="channel">The <see cref="VideoChannel"/> to close.</param>
        public void CloseChannel(VideoChannel channel) => channel?.Close();

        /// <summary>
        /// Handles the <see cref="VideoChannel.Closed" /> event for the current instance.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event arguments.</param>
        private void OnChannelClosed(object sender, EventArgs e)
        {
            // Senders other than a VideoChannel are ignored.
            if (!(sender is VideoChannel channel)) return;
            //Unsubscribe from events.
            channel.IsFullScreenChanged -= OnChannelFullScreenChanged;
            channel.StateChanged -= OnChannelStateChanged;
            channel.Closed -= OnChannelClosed;

            // Handlers are detached before the channel leaves the list, so a closing channel
            // raises no further events into this player.
            channel.VideoPlayer = null;
            channels.Remove(channel);

            //Remove the channel, if necessary.
            if (usePipeline)
                pipeline.Remove(channel.Pipeline);
        }

        /// <summary>
        /// Handles the <see cref="VideoChannel.StateChanged"/> event for the current instance.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event args.</param>
        private void OnChannelStateChanged(object sender, StateEventArgs e)
        {
            // Only Playing and Paused are forwarded, once per channel, so several channels produce
            // several events for one player action.
            if (StateChanged != null)
            {
                //Only notify Playing and Paused state changes.
                if (e.State == State.Playing)
                    StateChanged(this, new StateEventArgs(State.Playing));

                if (e.State == State.Paused)
                    StateChanged(this, new StateEventArgs(State.Paused));
            }
        }

        /// <summary>
        /// Handles the <see cref="VideoChannel.IsFullScreenChanged"/> event for the current instance.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event args.</param>
        private void OnChannelFullScreenChanged(object sender, EventArgs e)
        {
            MuteBackgroundChannelsIfNecessary();
        }

        /// <summary>
        /// Saves and resets the mute states of the background channels if necessary.
        /// </summary>
        private void MuteBackgroundChannelsIfNecessary()
        {
            if (MuteBackgroundChannels)
            {
                // Channel states are saved only when mutedChannels is empty, that is on the first
                // fullscreen change. Moving fullscreen from one channel to another keeps the
                // states from before any channel went fullscreen. Example: A muted and B unmuted;
                // B goes fullscreen, giving saved {A: true, B: false}, A muted and B audible; when
                // fullscreen ends, A is muted again and B is unmuted.
                if (channels.Any(c => c.IsFullScreen))
                {
                    //Save the current states of channels before applying the mute.
                    if (!mutedChannels.Any())
                        channels.ForEach(c => mutedChannels[c] = c.IsMuted);
                    foreach (VideoChannel channel in channels)
                        channel.IsMuted = !channel.IsFullScreen;
                }
                else
                {
                    //Restore the previous states of channels.
                    foreach (VideoChannel channel in channels)
                    {
                        // A channel added while another was fullscreen has no saved state and is
                        // unmuted on restore.
                        if (!mutedChannels.TryGetValue(channel, out bool value))
                            value = false;
                        channel.IsMuted = value;
                    }
                    // Cleared so that the next fullscreen change captures fresh states. This
                    // branch only runs while MuteBackgroundChannels is true; otherwise saved
                    // states are kept as they are.
                    mutedChannels.Clear();
                }
            }
        }

        /// <summary>
        /// Exposes all video channels so that they can perform pending video frame refreshes.
        /// </summary>
        /// <remarks>
        /// Use this method whenever a video channel has been paused and its picture has changed from another channel.
        /// </remarks>
        public void ExposeAll()
        {
            foreach (VideoChannel channel in channels)
                channel.Expose();
        }

        /// <summary>
        /// Starts (or resumes) playback for all video channels currently open in this player.
        /// </summary>
        public void Play()
        {
            if (usePipeline)
                pipeline.SetState(State.Playing);
            else
                foreach (VideoChannel channel in channels)
                    channel.Play();
        }

        /// <summary>
        /// Stops playback of all media files currently being edited by this player and moves the position back to the beginning of all media.
        /// </summary>
        public void Stop()
        {
            // The position is read before stopping, because stopping moves the channels back to
            // the beginning; with SyncOnStop the player then seeks accurately back to it.
            double position = Position;
            if (usePipeline)
                pipeline.SetState(State.Paused);
            else
                foreach (VideoChannel channel in channels)
                    channel.Stop();
            if (syncOnStop) Position = position;
        }

        /// <summary>
        /// Seeks to a specific point in all video channels in seconds.
        /// </summary>
        /// <param name="seconds">Seek time in seconds.</param>
        /// <param name="mode">Seek mode.</param>
        public void Seek(double seconds, SeekMode mode)
        {
            // Each channel seeks on its own, in list order, and there is no shared clock between
            // them.
            foreach (VideoChannel channel in channels)
                channel.Seek(seconds, mode);
        }

        /// <summary>
        /// Mutes all video channels currently in this player.
        /// </summary>
        public void Mute()
        {
            IsMuted = true;
        }

        /// <summary>
        /// Un-mutes all video channels currently in this player.
        /// </summary>
        public void UnMute()
        {
            IsMuted = false;
        }

        /// <summary>
        /// Shutdowns the media framework.
        /// </summary>
        public static void ShutDown()
        {
            // Calling ShutDown when not initialized, or a second time, does nothing.
            if (!isInitialized) return;

            isInitialized = false;
            messageLoop.Quit();
            messageLoop = null;
            // Deinit comes after the loop is told to quit. GStreamer is not meant to be used again
            // after Deinit. AreChannelsInitialized is not reset here.
            Gst.Application.Deinit();
        }

        /// <summary>
        /// Converts a file path to a URI.
        /// </summary>
        /// <param name="path">The input file path.</param>
        /// <returns>A standards-conform URI.</returns>
        internal static string PathToUri(string path)
        {
            // A missing file gives an empty string rather than an exception.
            if (!File.Exists(path)) return string.Empty;

            //Generate a conform URI
            string sanitized = Uri.EscapeDataString(Path.GetFullPath(path)
                .Replace('\\', '/'))
                .Replace("%2F", "/")
                .Replace("%3A", ":");

            return @"file:///" + sanitized;
        }
        #region IDisposable Members
        private bool disposedValue;

        /// <summary>
        /// Represents an event that is raised when the underlying media pipeline has signaled its end of stream.
        /// </summary>
        public event EventHandler EOS;

        /// <summary>
        /// Represents an event that is raised whenever the state of this instance changes.
        /// </summary>
        public event StateChangedEventHandler StateChanged;

        /// <summary>
        /// Represents an event that is raised whenever the current running operation has been completed.
        /// </summary>
        public event EventHandler AsyncDone;

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // There is no finalizer work to run once Dispose has completed.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases the unmanaged resources used by this player and optionally releases the managed resources.
        /// </summary>
        /// <param name="disposing">
        /// If the method has been called directly or indirectly by a user's code. Managed and unmanaged resources
        /// can be disposed when disposing is true. When disposing is true, the method has been called directly
        /// or indirectly by a user's code and managed and unmanaged resources can be disposed. When disposing is
        /// false, the method has been called by the runtime from inside the finalizer and you should not
        /// reference other objects. Only unmanaged resources can be disposed.
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            // Repeated calls do nothing after the first.
            if (!disposedValue)
            {
                // Only the pipeline is released. Channels are neither closed nor disposed here.
                if (disposing)
                {
                    //Managed resources to dispose
                    pipeline?.Dispose();
                }

                disposedValue = true;
            }
        }
        #endregion
    }
}
