using Gst;
using Gst.PbUtils;
using Melmevo.DataTypes;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Application = System.Windows.Application;

namespace Melmevo.WPF.Video
{
	/// <summary>
	/// Represents a gapless playback video channel which can be started, stopped, paused, seeked and displayed on a <see cref="VideoScreen"/>.
	/// </summary>
	/// <remarks>
	/// Use multiple <see cref="VideoChannel"/>s per <see cref="VideoPlayer"/> to display multiple synchronized videos.
	/// </remarks>
	public class VideoChannel : Utilities.BasePropertyChanged, IDisposable
	{
		#region Fields

		/// <summary>
		/// The default display aspect ratio for the video channel
		/// </summary>
		private static readonly Fraction defaultDisplayAspectRatio = new Fraction(4, 3);

		/// <summary>
		/// The VideoPlayer
		/// </summary>
		private VideoPlayer player;

		/// <summary>
		/// The main pipeline containing all controls
		/// </summary>
		private readonly Pipeline pipeline;

		/// <summary>
		/// The bin containing the audio sources
		/// </summary>
		private readonly Bin audioComposition;

		/// <summary>
		/// The audio bin containing the audio rendering sinks
		/// </summary>
		private readonly AudioBin audioBin;

		/// <summary>
		/// Holds the settings of the elements generating the background audio for any gaps in content
		/// </summary>
		private readonly Element gapAudioGenerator;

		/// <summary>
		/// Holds the constraints of the gap audio generators
		/// </summary>
		private readonly Element gapAudioCapsFilter;

		/// <summary>
		/// Holds the audio generator and constraints
		/// </summary>
		private readonly SourceBin gapAudioSourceBin;

		/// <summary>
		/// The file info for audio
		/// </summary>
		private DiscovererAudioInfo audioProperties;

		/// <summary>
		/// The bin containing the video sources
		/// </summary>
		private readonly Bin videoComposition;

		/// <summary>
		/// The video bin containing the video rendering sinks
		/// </summary>
		private readonly VideoBin videoBin;

		/// <summary>
		/// Holds the settings of the elements generating the video frames to display for any gaps in content
		/// </summary>
		private readonly Element gapVideoGenerator;

		/// <summary>
		/// Holds the constraints of the gap video generators
		/// </summary>
		private readonly Element gapVideoCapsFilter;

		/// <summary>
		/// Holds the video generator and constraints
		/// </summary>
		private readonly SourceBin gapVideoSourceBin;

		/// <summary>
		/// The file info for video
		/// </summary>
		private DiscovererVideoInfo videoProperties;

		/// <summary>
		/// The display aspect ratio of the video
		/// </summary>
		private Fraction displayAspectRatio;

		/// <summary>
		/// Holds the video screen
		/// </summary>
		private VideoScreen videoScreen;

		/// <summary>
		/// Holds the video screen in full screen mode
		/// </summary>
		private VideoScreen fullScreenVideoScreen;

		/// <summary>
		/// The full screen window
		/// </summary>
		private FullScreenWindow fullScreenWindow;

		/// <summary>
		/// Holds the full screen state
		/// </summary>
		private bool isFullScreen;

		/// <summary>
		/// Is full screen supported?
		/// </summary>
		private bool isFullScreenSupported = true;

		/// <summary>
		/// Is this the initial seek after the videos have loaded?
		/// </summary>
		private bool isInitialSeek;

		/// <summary>
		/// Have we ever Played or Sought?
		/// </summary>
		private bool hasEverSoughtOrPlayed;

		/// <summary>
		/// The position of the last seek, or the last position read
		/// </summary>
		private double lastPosition;

		/// <summary>
		/// Holds a queued extra seek while the pipeline is changing state
		/// </summary>
		private SeekDetails nextSeek;

		/// <summary>
		/// Is a seek delayed queued?
		/// </summary>
		private bool isSeekDelayedQueued;

		/// <summary>
		/// Holds the state queued for when the pipeline finishes state changing
		/// </summary>
		private readonly Queue<State> stateQueue = new Queue<State>();

		/// <summary>
		/// Object used for thread locking during seeks
		/// </summary>
		private readonly object seekLock = new object();

		/// <summary>
		/// Object used for thread locking during state changes
		/// </summary>
		private readonly object stateChangeLock = new object();

		/// <summary>
		/// Object used for thread locking while the file names are set or discovered
		/// </summary>
		private readonly object fileNamesLock = new object();

		/// <summary>
		/// Is the read duration being executed?
		/// </summary>
		private int isReadDurationBeingExecutedInterlock;

		/// <summary>
		/// Are the pipeline elements changing state?
		/// </summary>
		private bool isChangingState;

		/// <summary>
		/// The duration of the video
		/// </summary>
		private double duration;

		/// <summary>
		/// The maximum length of a video
		/// </summary>
		public static readonly double MaxDuration = Math.Truncate(9223372036.854776) /*0x7FFFFFFFFFFFFFFF*/;

		/// <summary>
		/// The file name used as a placeholder that needs no existing file
		/// </summary>
		public static readonly string DummyFileName = "Dummy";

		/// <summary>
		/// The timer to wait for duration to become available
		/// </summary>
		private readonly System.Timers.Timer durationTimer = new System.Timers.Timer(durationTimerInterval);

		/// <summary>
		/// The timer interval for checking for duration availability
		/// </summary>
		private const double durationTimerInterval = 10;

		/// <summary>
		/// The timeout for duration to become available, in milliseconds
		/// </summary>
		private double durationTimeout = 10000;

		/// <summary>
		/// The time that has elapsed since the duration timer has started
		/// </summary>
		private double durationElapsedTime;

		/// <summary>
		/// Is the duration available yet?
		/// </summary>
		private bool hasDuration;

		/// <summary>
		/// The position to seek to after the duration becomes available
		/// </summary>
		private double position;

		/// <summary>
		/// The filenames
		/// </summary>
		private readonly List<string> fileNames = new List<string>();

		/// <summary>
		/// The positions of the source files in the timeline
		/// </summary>
		private readonly List<double> filePositions = new List<double>();

		/// <summary>
		/// The durations of the source files in the timeline
		/// </summary>
		private readonly List<double> fileDurations = new List<double>();

		/// <summary>
		/// The file names that have been scheduled to have the data discovered from
		/// </summary>
		private readonly List<string> scheduledFileNames = new List<string>();

		/// <summary>
		/// The priority of the first file in a group of file URI source elements
		/// </summary>
		private const uint firstPriority = 100;

		/// <summary>
		/// All possible flags needed to perform an accurate and total seek
		/// </summary>
		private const SeekFlags accurateSeekFlags = SeekFlags.Flush | SeekFlags.Accurate | SeekFlags.Skip;

		/// <summary>
		/// All possible flags needed to perform an accurate and total play seek
		/// </summary>
		private const SeekFlags accuratePlaySeekFlags = SeekFlags.Accurate | SeekFlags.Skip;

		/// <summary>
		/// All possible flags needed to perform a fast and total seek
		/// </summary>
		private const SeekFlags fastSeekFlags = SeekFlags.Flush | SeekFlags.KeyUnit | SeekFlags.Skip;

		/// <summary>
		/// All possible flags needed to perform a fast and total play seek
		/// </summary>
		private const SeekFlags fastPlaySeekFlags = SeekFlags.KeyUnit | SeekFlags.Skip;

		/// <summary>
		/// The default state change timeout
		/// </summary>
		internal const ulong DefaultTimeout = 5 * 1000000000L;

		/// <summary>
		/// The playback speed
		/// </summary>
		private double playbackSpeed = 1;

		/// <summary>
		/// Range of a min and max to limit the position
		/// </summary>
		private Range<double> minMaxPosition;

		/// <summary>
		/// Timer to wait out double clicks before we know it is a single click
		/// </summary>
		private DispatcherTimer clickTimer = new DispatcherTimer();

		/// <summary>
		/// Dispose Pattern - to include native code if present
		/// </summary>
		private bool disposedValue;

		#endregion Fields

		#region Events

		/// <summary>
		/// Occurs when the duration of the video has been determined
		/// </summary>
		public event EventHandler GotDuration;

		/// <summary>
		/// Occurs when the end of the video has been reached
		/// </summary>
		public event EventHandler EOS;

		/// <summary>
		/// Occurs when the playback state of the media has changed
		/// </summary>
		public event StateChangedEventHandler StateChanged;

		/// <summary>
		/// Occurs when all seeking has completed, after any StateChanged event.
		/// </summary>
		public event EventHandler AsyncDone;

		/// <summary>
		/// Occurs when the video channel has been closed
		/// </summary>
		public event EventHandler Closed;

		/// <summary>
		///  Occurs when the video channel has been toggled full screen mode on or off
		/// </summary>
		public event EventHandler IsFullScreenChanged;

		/// <summary>
		/// Occurs when someone clicks on the screen
		/// </summary>
		public event MouseButtonEventHandler ScreenClick;

		#endregion Events

		/// <summary>
		/// Creates a new instance of the <see cref="VideoChannel"/> class
		/// </summary>
		public VideoChannel()
		{
			// Without an initialized VideoPlayer the constructor stops here and leaves the
			// pipeline and every element field null. Members that touch them check IsInitialized
			// first, or only run when audio or video is enabled.
			if (!VideoPlayer.IsInitialized)
			{
				return;
			}

			pipeline = new Pipeline();
			// The signal watch makes the bus raise Message events, which drive
			// OnPipelineBusMessage. Without it, end-of-stream, state-changed and async-done
			// messages would never reach this class.
			pipeline.Bus.AddSignalWatch();
			pipeline.Bus.Message += OnPipelineBusMessage;

			if (VideoPlayer.IsVideoEnabled)
			{
				videoComposition = ElementFactory.Make("gnlcomposition") as Bin;
				// Restricting the composition to raw video means it only takes the video stream
				// from each file; the audio composition below does the same for audio.
				videoComposition["caps"] = Caps.FromString("video/x-raw");
				gapVideoGenerator = ElementFactory.Make("videotestsrc");
				// This setter writes to gapVideoGenerator, so it must run after the generator is
				// created.
				GapVideoPattern = VideoPlayer.GapVideoPattern;
				gapVideoCapsFilter = ElementFactory.Make("capsfilter");
				gapVideoSourceBin = new SourceBin(gapVideoGenerator, gapVideoCapsFilter);
				videoBin = new VideoBin();
				pipeline.Add(videoComposition, videoBin);
				// The composition creates its output pad later, so the link to the video bin is
				// made in OnVideoPadAdded rather than here.
				videoComposition.PadAdded += OnVideoPadAdded;
				videoComposition.PadRemoved += OnVideoPadRemoved;
			}

			if (VideoPlayer.IsAudioEnabled)
			{
				audioComposition = ElementFactory.Make("gnlcomposition") as Bin;
				audioComposition["caps"] = Caps.FromString("audio/x-raw");
				gapAudioGenerator = ElementFactory.Make("audiotestsrc");
				// These three setters write to gapAudioGenerator, so they must follow its
				// creation.
				GapAudioWave = VideoPlayer.GapAudioWave;
				GapAudioFrequency = VideoPlayer.GapAudioFrequency;
				GapAudioVolume = VideoPlayer.GapAudioVolume;
				gapAudioCapsFilter = ElementFactory.Make("capsfilter");
				gapAudioSourceBin = new SourceBin(gapAudioGenerator, gapAudioCapsFilter);
				audioBin = new AudioBin();
				pipeline.Add(audioComposition, audioBin);
				audioComposition.PadAdded += OnAudioPadAdded;
				audioComposition.PadRemoved += OnAudioPadRemoved;
			}

			// With AutoReset off, the timer fires once per Start. ReadDuration restarts it while
			// the duration is still unknown, which gives a poll every durationTimerInterval
			// milliseconds.
			durationTimer.AutoReset = false;
			durationTimer.Elapsed += (s, e) => ReadDuration();

			VideoPlayer.AudioModeChanged += OnGlobalAudioModeChanged;
			VideoPlayer.VideoModeChanged += OnGlobalVideoModeChanged;

			// The delay is two thirds of the system double-click time, e.g. a 500 ms setting gives
			// about 333 ms. A second click that arrives inside it stops the timer in
			// OnScreenClick, so no play/pause toggle happens.
			clickTimer = new DispatcherTimer() { Interval = TimeSpan.FromMilliseconds(System.Windows.Forms.SystemInformation.DoubleClickTime / 1.5) };
			clickTimer.Tick += (s, e) =>
			{
				if (!VideoPlayer.IsClickToPlayEnabled)
				{
					return;
				}

				// Stopping first makes one single click toggle playback exactly once.
				clickTimer.Stop();

				// Both checks are false while a state change is pending, so a click during that
				// time does nothing.
				if (IsPlaying)
				{
					Stop();
				}
				else if (IsStopped)
				{
					Play();
				}
			};
		}

		/// <summary>
		/// Creates a new instance of the <see cref="VideoChannel"/> class
		/// </summary>
		/// <param name="screen"></param>
		public VideoChannel(VideoScreen screen)
			: this()
		{
			// The setter does nothing when VideoPlayer is not initialized, matching the
			// constructor's early return.
			VideoScreen = screen;
		}

		/// <summary>
		/// Gets or sets the video player
		/// </summary>
		public VideoPlayer VideoPlayer
		{
			get
			{
				return player;
			}
			internal set
			{
				player = value;
				OnPropertyChanged("VideoPlayer");
			}
		}

		/// <summary>
		/// Holds the audio sources that fill the gaps between files
		/// </summary>
		private readonly List<Bin> gapAudioSources = new List<Bin>();

		/// <summary>
		/// Mode in which the streamed audio content is displayed
		/// </summary>
		private AudioMode audioMode = VideoPlayer.AudioMode;

		/// <summary>
		/// Gets or sets the AudioMode for the audio for the current streamed content
		/// </summary>
		public AudioMode AudioMode
		{
			get
			{
				return audioMode;
			}
			set
			{
				if (value == audioMode)
				{
					return;
				}
				audioMode = value;
				Stop();                                 // To avoid instant video cut-out
				if (audioBin != null)
				{
					audioBin.AudioMode = value;
				}
				OnPropertyChanged("AudioMode");
			}
		}


		/// <summary>
		/// Holds the video sources that fill the gaps between files
		/// </summary>
		private readonly List<Bin> gapVideoSources = new List<Bin>();

		/// <summary>
		/// Mode in which the streamed video content is displayed
		/// </summary>
		private VideoMode videoMode = VideoPlayer.VideoMode;

		/// <summary>
		/// Gets or sets the VideoMode for the video for the current streamed content
		/// </summary>
		public VideoMode VideoMode
		{
			get
			{
				return videoMode;
			}
			set
			{
				if (value == videoMode)
				{
					return;
				}
				videoMode = value;
				Stop();

				if (videoBin != null)
				{
					// Only screens that are already loaded and visible are reattached here.
					if (videoScreen != null && videoScreen.IsLoaded && videoScreen.IsVisible)
					{
						videoBin.WindowedVideoSink = videoScreen.DisplayVideoChannel(this);
					}
					if (fullScreenVideoScreen != null && fullScreenVideoScreen.IsLoaded && fullScreenVideoScreen.IsVisible)
					{
						videoBin.FullScreenVideoSink = fullScreenVideoScreen.DisplayVideoChannel(this);
					}
				}
				OnPropertyChanged("VideoMode");
			}
		}

		/// <summary>
		/// Gets the Gstreamer Pipeline
		/// </summary>
		internal Pipeline Pipeline
		{
			get
			{
				return pipeline;
			}
		}

		/// <summary>
		/// Holds the audio sources
		/// </summary>
		private readonly List<Bin> audioSources = new List<Bin>();

		/// <summary>
		/// Holds the video sources
		/// </summary>
		private readonly List<Bin> videoSources = new List<Bin>();

		/// <summary>
		/// Gets or sets the path for a video file to be played, or NULL for no video
		/// </summary>
		/// <remarks>
		/// Example path: @"c:\images\capture.mpg"
		/// Supports all common media file formats and drag-n-drop.
		/// </remarks>
		public string FileName
		{
			get
			{
				// Returns null when the list is empty.
				return FileNames.FirstOrDefault();
			}
			set
			{
				// Replaces the whole list with a single entry. A null value becomes a one-item
				// list holding null, which SetFileNames drops because File.Exists(null) is false.
				FileNames = new[] { value };
			}
		}

		/// <summary>
		/// Gets or sets the path for a list of files to be played
		/// </summary>
		/// <remarks>
		/// Example path: @"c:\images\capture.mpg"
		/// Supports all common media file formats and drag-n-drop.
		/// The videos are played gaplessly, in separate pipeline streams. Use <code>IEnumerable</code>s of <see cref="FileNames"/> and <see cref="FilePositions"/> to coordinate different videos together in a mixed composition.
		/// </remarks>
		public IEnumerable<string> FileNames
		{
			get
			{
				return fileNames;
			}
			set
			{
				// This lock is shared with the background discovery task, so a new list waits
				// until any running discovery has finished.
				lock (fileNamesLock)
				{
					// A null list always resets the channel. A non-null list is applied only when
					// it differs from the current names.
					if (value == null)
					{
						SetFileNames(value);
					}
					else if (!value.SequenceEqual(fileNames))
					{
						SetFileNames(value);
					}
				}
				// Raised even when the list was unchanged.
				OnPropertyChanged("FileNames");
			}
		}

		/// <summary>
		/// Gets or sets all the waypoints at which their corresponding media files start, to support video compositions
		/// </summary>
		public IEnumerable<double> FilePositions
		{
			get
			{
				return filePositions;
			}
			set
			{
				// A null or empty list switches every source back on and lays the files end to
				// end.
				if (value == null || !value.Any())
				{
					if (VideoPlayer.IsVideoEnabled)
					{
						foreach (var videoSource in videoSources)
						{
							videoSource["active"] = true;                   // Use true to avoid a black screen flash when seeking
						}
					}

					if (VideoPlayer.IsAudioEnabled)
					{
						foreach (var audioSource in audioSources)
						{
							audioSource["active"] = true;                   // Use true to avoid silence when seeking
						}
					}

					CalculatePositionsForGaplessPlayback();               // So the next pipeline state change to NULL has something to work with
					OnPropertyChanged("FilePositions");
				}
				else if (!value.SequenceEqual(filePositions))
				{
					// A new list of the same length as FileNames moves each source. A list of a
					// different length is only stored.
					SetFilePositions(value);
				}
			}
		}

		/// <summary>
		/// Determines whether the duration needed for a seek is available
		/// </summary>
		public bool HasDuration
		{
			get
			{
				return hasDuration;
			}
			private set
			{
				hasDuration = value;
				OnPropertyChanged("HasDuration");
			}
		}

		/// <summary>
		/// Gets the duration
		/// </summary>
		public double Duration
		{
			get
			{
				return duration;
			}
			private set
			{
				duration = value;
				OnPropertyChanged("Duration");
			}
		}

		/// <summary>
		/// Grabs all the seconds durations for the individual video files
		/// </summary>
		public IEnumerable<double> FileDurations
		{
			get
			{
				return fileDurations;
			}
			private set
			{
				fileDurations.Clear();
				// The value is enumerated into the existing list, so the caller's sequence is not
				// kept.
				fileDurations.AddRange(value);
				OnPropertyChanged("FileDurations");
			}
		}

		/// <summary>
		/// Gets the audio properties of thefile
		/// </summary>
		public DiscovererAudioInfo AudioProperties
		{
			get
			{
				return audioProperties;
			}
			private set
			{
				// The previous info object is disposed here, so any reference that was read
				// earlier must not be used after a rediscovery.
				if (audioProperties != null)
				{
					audioProperties.Dispose();
				}
				audioProperties = value;
				OnPropertyChanged("AudioProperties");
			}
		}

		/// <summary>
		/// Gets the video properties of the file
		/// </summary>
		public DiscovererVideoInfo VideoProperties
		{
			get
			{
				return videoProperties;
			}
			private set
			{
				videoProperties?.Dispose();
				videoProperties = value;
				OnPropertyChanged("VideoProperties");
			}
		}

		/// <summary>
		/// The resulting ratio, when the pixel-aspect-ratio is factored in, as a fraction
		/// </summary>
		public Fraction DisplayAspectRatio
		{
			get
			{
				return displayAspectRatio;
			}
			private set
			{
				displayAspectRatio = value;
				OnPropertyChanged("DisplayAspectRatio");
			}
		}

		/// <summary>
		/// Gets or sets the video test pattern to show for any gaps in the content
		/// </summary>
		public VideoTestPattern GapVideoPattern
		{
			get
			{
				if (!VideoPlayer.IsVideoEnabled)
				{
					return VideoTestPattern.Black;
				}
				return (VideoTestPattern)gapVideoGenerator["pattern"];
			}
			set
			{
				gapVideoGenerator["pattern"] = (int)value;
				OnPropertyChanged("GapVideoPattern");
			}
		}

		/// <summary>
		/// Gets or sets the test audio wave to play out the speaker for gaps in content
		/// </summary>
		public AudioTestWave GapAudioWave
		{
			get
			{
				if (!VideoPlayer.IsAudioEnabled)
				{
					return AudioTestWave.Silence;
				}
				return (AudioTestWave)gapAudioGenerator["wave"];
			}
			set
			{
				if (VideoPlayer.IsAudioEnabled)
				{
					gapAudioGenerator["wave"] = (int)value;
					OnPropertyChanged("GapAudioWave");
				}
			}
		}

		/// <summary>
		/// Gets or sets the audio frequency of the test signal for gaps in content
		/// </summary>
		public double GapAudioFrequency
		{
			get
			{
				if (!VideoPlayer.IsAudioEnabled)
				{
					// These defaults are returned when there is no audio generator.
					return 1000;
				}
				return (double)gapAudioGenerator["freq"];
			}
			set
			{
				if (VideoPlayer.IsAudioEnabled)
				{
					gapAudioGenerator["freq"] = value;
					OnPropertyChanged("GapAudioFrequency");
				}
			}
		}

		/// <summary>
		/// Gets or sets the volume of the test signal for gaps in content
		/// </summary>
		public double GapAudioVolume
		{
			get
			{
				if (!VideoPlayer.IsAudioEnabled)
				{
					return 0;
				}
				return (double)gapAudioGenerator["volume"];
			}
			set
			{
				if (VideoPlayer.IsAudioEnabled)
				{
					gapAudioGenerator["volume"] = value;
					OnPropertyChanged("GapAudioVolume");
				}
			}
		}

		/// <summary>
		/// Gets or sets the video screen
		/// </summary>
		public VideoScreen VideoScreen
		{
			get
			{
				return videoScreen;
			}
			set
			{
				if (!VideoPlayer.IsInitialized)
				{
					return;
				}
				if (videoScreen != null)
				{
					// Detach the previous screen and its click handler before the new one is
					// stored.
					videoBin.WindowedVideoSink = videoScreen.DisplayVideoChannel(null);
					videoScreen.PreviewMouseDown -= OnScreenClick;
				}
				videoScreen = value;
				if (videoBin != null)
				{
					// Clearing the sink first means a null screen, or video being disabled, leaves
					// no sink pointing at the old screen.
					videoBin.WindowedVideoSink = null;
				}
				if (VideoPlayer.IsVideoEnabled && videoScreen != null)
				{
					videoScreen.PreviewMouseDown += OnScreenClick;
					if (videoBin != null)
					{
						videoBin.WindowedVideoSink = videoScreen.DisplayVideoChannel(this);
					}
				}
				OnPropertyChanged("VideoScreen");
			}
		}

		/// <summary>
		/// Gets or sets the video screen of the full screen
		/// </summary>
		public VideoScreen FullScreenVideoScreen
		{
			get
			{
				return fullScreenVideoScreen;
			}
			private set
			{
				if (fullScreenVideoScreen != null)
				{
					// Also drop the pending Loaded and IsVisibleChanged handlers, so a discarded
					// screen can never attach itself later.
					videoBin.FullScreenVideoSink = fullScreenVideoScreen.DisplayVideoChannel(null);
					fullScreenVideoScreen.PreviewMouseDown -= OnScreenClick;
					fullScreenVideoScreen.Loaded -= OnFullScreenVideoScreenLoaded;
					fullScreenVideoScreen.IsVisibleChanged -= OnFullScreenVideoScreenIsVisibleChanged;
				}
				fullScreenVideoScreen = value;
				videoBin.FullScreenVideoSink = null;
				if (VideoPlayer.IsVideoEnabled && fullScreenVideoScreen != null)
				{
					// A screen that is not yet loaded or visible is attached later by the handlers
					// below, and each handler unsubscribes itself once it has attached.
					if (fullScreenVideoScreen.IsLoaded)
					{
						if (fullScreenVideoScreen.IsVisible)
						{
							videoBin.FullScreenVideoSink = fullScreenVideoScreen.DisplayVideoChannel(this);
						}
						else
						{
							fullScreenVideoScreen.IsVisibleChanged += OnFullScreenVideoScreenIsVisibleChanged;
						}
					}
					else
					{
						fullScreenVideoScreen.Loaded += OnFullScreenVideoScreenLoaded;
					}
				}
				OnPropertyChanged("FullScreenVideoScreen");
			}
		}

		/// <summary>
		/// Is full screen supported?
		/// </summary>
		public bool IsFullScreenSupported
		{
			get
			{
				return isFullScreenSupported;
			}
			set
			{
				isFullScreenSupported = value;
				OnPropertyChanged("IsFullScreenSupported");
			}
		}

		/// <summary>
		/// Is full screen mode turned on or off?
		/// </summary>
		public bool IsFullScreen
		{
			get
			{
				return isFullScreen;
			}
			set
			{
				if (!VideoPlayer.IsInitialized)
				{
					return;
				}
				if (value)
				{
					// An unsupported request leaves full screen if it is on, then returns without
					// raising IsFullScreenChanged.
					if (!IsFullScreenSupported)
					{
						if (IsFullScreen)
						{
							GoWindowed();
						}
						return;
					}
					GoFullScreen();
				}
				else
				{
					// Closing the window re-enters this setter with false through
					// OnFullScreenWindowClosed, before the code below runs.
					GoWindowed();
				}
				isFullScreen = value;
				OnPropertyChanged("IsFullScreen");
				IsFullScreenChanged?.Invoke(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Gets or sets the playback speed
		/// </summary>
		public double PlaybackSpeed
		{
			get
			{
				return playbackSpeed;
			}
			set
			{
				if (!VideoPlayer.IsInitialized)
				{
					return;
				}
				playbackSpeed = value;
				// A speed change is applied by seeking accurately to the current position at the
				// new rate. It is queued if a state change is in progress.
				Seek(Position, playbackSpeed, SeekMode.Accurate);
				OnPropertyChanged("PlaybackSpeed");
			}
		}

		/// <summary>
		/// Gets or sets the position in seconds within the video
		/// </summary>
		public virtual double Position
		{
			get
			{
				if (!VideoPlayer.IsInitialized)
				{
					return 0;
				}
				// When the query fails, this returns the last position that was read successfully,
				// or 0 before any read.
				return GetPosition(Pipeline);
			}
			set
			{
				// Clamp to the range given to SetMinMaxPosition unless that range reports IsNaN.
				// For example, with a range of 2 to 8, a value of 10 seeks to 8.
				if (!minMaxPosition.IsNaN)
				{
					if (minMaxPosition.Min > value)
					{
						value = minMaxPosition.Min;
					}
					if (minMaxPosition.Max < value)
					{
						value = minMaxPosition.Max;
					}
				}
				Seek(value, SeekMode.Accurate);
				OnPropertyChanged("Position");
			}
		}

		/// <summary>
		/// Sets a minimum and maximum position bounds on the videochannel for seeking and position setting
		/// </summary>
		/// <param name="minimum"></param>
		/// <param name="maximum"></param>
		public void SetMinMaxPosition(double minimum, double maximum)
		{
			// This does not move the current position. Only later Position sets are clamped;
			// direct calls to Seek are not.
			minMaxPosition = new Range<double>(minimum, maximum);
		}

		/// <summary>
		/// Gets whether the video is playing
		/// </summary>
		public bool IsPlaying
		{
			get
			{
				// During a pending state change both IsPlaying and IsStopped are false, which
				// makes Seek queue its request instead of seeking.
				if (!VideoPlayer.IsInitialized || isChangingState)
				{
					return false;
				}
				return Pipeline.CurrentState == State.Playing;
			}
		}

		/// <summary>
		/// Gets whether the video is stopped
		/// </summary>
		public bool IsStopped
		{
			get
			{
				if (!VideoPlayer.IsInitialized || isChangingState)
				{
					return false;
				}
				// "Stopped" means the pipeline is Paused, which is the state Stop() sets.
				return Pipeline.CurrentState == State.Paused;
			}
		}

		/// <summary>
		/// Used to determine whether the player is ready to play or seek
		/// </summary>
		public bool IsReady
		{
			get
			{
				if (!VideoPlayer.IsInitialized)
				{
					return false;
				}
				// Reports ready while a change is pending, because seeks made then are queued and
				// replayed afterwards.
				if (isChangingState)
				{
					return true;
				}
				var state = Pipeline.CurrentState;
				return state == State.Paused || state == State.Playing || state == State.Ready;
			}
		}

		/// <summary>
		/// Gets or sets whether the audio is muted
		/// </summary>
		public bool IsMuted
		{
			get
			{
				// audioBin exists only when audio is enabled; the first test keeps it from being
				// read otherwise.
				return !VideoPlayer.IsAudioEnabled || audioBin.IsMuted;
			}
			set
			{
				if (VideoPlayer.IsAudioEnabled)
				{
					audioBin.IsMuted = value;
					OnPropertyChanged("IsMuted");
				}
			}
		}

		/// <summary>
		/// Gets or sets the volume of the output audio
		/// </summary>
		public double Volume
		{
			get
			{
				if (!VideoPlayer.IsAudioEnabled)
				{
					return 0;
				}
				return audioBin.Volume;
			}
			set
			{
				if (VideoPlayer.IsAudioEnabled)
				{
					audioBin.Volume = value;
					OnPropertyChanged("Volume");
				}
			}
		}

		/// <summary>
		/// Gets whether the recipient can fast seek. True once we have played or sought.
		/// </summary>
		public bool HasEverSoughtOrPlayed
		{
			get
			{
				return hasEverSoughtOrPlayed;
			}
			private set
			{
				if (value == hasEverSoughtOrPlayed)
				{
					return;
				}
				hasEverSoughtOrPlayed = value;
				OnPropertyChanged("HasEverSoughtOrPlayed");
			}
		}

		/// <summary>
		/// Gets or sets whether the text overlay is enabled
		/// </summary>
		public bool IsTextOverlayEnabled
		{
			get
			{
				return VideoPlayer.IsVideoEnabled && videoBin.IsTextOverlayEnabled;
			}
			set
			{
				if (!VideoPlayer.IsVideoEnabled || value == videoBin.IsTextOverlayEnabled)
				{
					return;
				}
				videoBin.IsTextOverlayEnabled = value;
				OnPropertyChanged("IsTextOverlayEnabled");
			}
		}

		/// <summary>
		/// Gets or sets the font description for the overlaid text
		/// </summary>
		public string TextOverlayFont
		{
			get
			{
				if (!VideoPlayer.IsVideoEnabled)
				{
					return string.Empty;
				}
				return videoBin.TextOverlayFont;
			}
			set
			{
				if (!VideoPlayer.IsVideoEnabled || value == videoBin.TextOverlayFont)
				{
					return;
				}
				videoBin.TextOverlayFont = value;
				OnPropertyChanged("TextOverlayFont");
			}
		}

		/// <summary>
		/// Gets or sets the text overlayed onto the video
		/// </summary>
		public string TextOverlayText
		{
			get
			{
				if (!VideoPlayer.IsVideoEnabled)
				{
					return string.Empty;
				}
				return videoBin.TextOverlayText;
			}
			set
			{
				if (!VideoPlayer.IsVideoEnabled || value == videoBin.TextOverlayText)
				{
					return;
				}
				videoBin.TextOverlayText = value;
				OnPropertyChanged("TextOverlayText");
			}
		}

		/// <summary>
		/// Gets or sets the horizontal alignment of the overlaid text
		/// </summary>
		public HorizontalAlignment TextOverlayHorizontalAlignment
		{
			get
			{
				if (!VideoPlayer.IsVideoEnabled)
				{
					return HorizontalAlignment.Center;
				}
				return videoBin.TextOverlayHorizontalAlignment;
			}
			set
			{
				if (!VideoPlayer.IsVideoEnabled || value == videoBin.TextOverlayHorizontalAlignment)
				{
					return;
				}
				videoBin.TextOverlayHorizontalAlignment = value;
				OnPropertyChanged("TextOverlayHorizontalAlignment");
			}
		}

		/// <summary>
		/// Gets or sets the vertical alignment of the overlaid text
		/// </summary>
		public VerticalAlignment TextOverlayVerticalAlignment
		{
			get
			{
				if (!VideoPlayer.IsVideoEnabled)
				{
					return VerticalAlignment.Bottom;
				}
				return videoBin.TextOverlayVerticalAlignment;
			}
			set
			{
				if (!VideoPlayer.IsVideoEnabled || value == videoBin.TextOverlayVerticalAlignment)
				{
					return;
				}
				videoBin.TextOverlayVerticalAlignment = value;
				OnPropertyChanged("TextOverlayVerticalAlignment");
			}
		}

		/// <summary>
		/// Start playing
		/// </summary>
		public virtual void Play()
		{
			if (!VideoPlayer.IsInitialized || Pipeline.CurrentState == State.Playing || !fileNames.Any())
			{
				return;
			}
			// StateChanged is raised as soon as the change is requested. The bus later raises
			// another one with no state when the pipeline reports its change.
			Pipeline.SetState(State.Playing);
			HasEverSoughtOrPlayed = true;
			StateChanged?.Invoke(this, new StateEventArgs { State = State.Playing });
		}

		/// <summary>
		/// Stop playing
		/// </summary>
		public virtual void Stop()
		{
			if (!VideoPlayer.IsInitialized || Pipeline.CurrentState != State.Playing)
			{
				return;
			}
			// Pausing rather than dropping to Ready or Null keeps the position, so Play resumes
			// from the same place.
			Pipeline.SetState(State.Paused);
			StateChanged?.Invoke(this, new StateEventArgs { State = State.Paused });
		}

		/// <summary>
		/// Seek to a specific position in the Video
		/// </summary>
		/// <param name="seconds">The number of seconds to seek to</param>
		/// <param name="mode">The seek mode</param>
		public void Seek(double seconds, SeekMode mode)
		{
			if (!VideoPlayer.IsInitialized)
			{
				return;
			}
			Seek(seconds, playbackSpeed, mode);
		}

		/// <summary>
		/// Mute the audio
		/// </summary>
		public void Mute()
		{
			IsMuted = true;
		}

		/// <summary>
		/// Unmute the audio
		/// </summary>
		public void UnMute()
		{
			IsMuted = false;
		}

		/// <summary>
		/// Closes the video file and resets the pipeline
		/// </summary>
		public void Close()
		{
			// Order: pause, leave full screen, then take the pipeline to Null. Closed handlers run
			// before Dispose, so the channel's state can still be read there.
			if (VideoPlayer.IsInitialized)
			{
				Stop();
				IsFullScreen = false;
				pipeline.SetState(State.Null);
			}
			Closed?.Invoke(this, EventArgs.Empty);
			Dispose();
		}

		/// <summary>
		/// Do a state change
		/// </summary>
		/// <param name="newState">The new state to attempt to transition to</param>
		private void SetState(State newState)
		{
			lock (stateChangeLock)
			{
				if (isChangingState)
				{
					stateQueue.Enqueue(newState);
				}
				isChangingState = true;
				var result = Pipeline.SetState(newState);
				// An Async result means the change finishes later and a bus StateChanged message
				// clears the flag. Any other result ends the change now, so the queued seek is
				// replayed immediately.
				if (result != StateChangeReturn.Async)
				{
					isChangingState = false;
					// stateChangeLock is taken before seekLock here and in the bus handler;
					// nesting them the other way round elsewhere could deadlock.
					lock (seekLock)
					{
						if (nextSeek != null)
						{
							var ns = nextSeek;
							nextSeek = null;
							Seek(ns);
						}
					}
				}
			}
		}

		/// <summary>
		/// Handles special messages from the pipeline
		/// </summary>
		/// <param name="sender">The sender</param>
		/// <param name="args">The message arguments</param>
		private void OnPipelineBusMessage(object sender, MessageArgs args)
		{
			switch (args.Message.Type)
			{
				case MessageType.Eos:
					EOS?.Invoke(this, EventArgs.Empty);
					break;

				case MessageType.StateChanged:
					lock (stateChangeLock)
					{
						// Any state-changed message ends the pending change. Then either the next
						// queued state is applied, or listeners get a StateChanged event without a
						// state.
						isChangingState = false;
						if (stateQueue.Any())
						{
							SetState(stateQueue.Dequeue());
						}
						else
						{
							StateChanged?.Invoke(this, new StateEventArgs());
						}
						lock (seekLock)
						{
							if (nextSeek != null)
							{
								var ns = nextSeek;
								nextSeek = null;
								Seek(ns);
							}
						}
					}
					break;

				case MessageType.AsyncDone:
					// AsyncDone listeners run first, then the queued seek, then any queued state.
					AsyncDone?.Invoke(this, EventArgs.Empty);
					lock (seekLock)
					{
						if (nextSeek != null)
						{
							var ns = nextSeek;
							nextSeek = null;
							Seek(ns);
						}
					}
					lock (stateChangeLock)
					{
						if (stateQueue.Any())
						{
							SetState(stateQueue.Dequeue());
						}
					}
					break;
			}
		}

		/// <summary>
		/// Populates a URI source bin in the pipeline
		/// </summary>
		/// <param name="source">The source bin</param>
		/// <param name="path">The file path</param>
		/// <param name="position">The start position in seconds</param>
		/// <param name="duration">The duration in seconds</param>
		/// <param name="priority">The file position in the timeline</param>
		/// <param name="caps">The <see cref="Caps"/> to be applied to the source</param>
		private static void ConfigureFileSource(Bin source, string path, double position, double duration, uint priority, string caps)
		{
			if (source == null)
			{
				return;
			}

			// A file is active only with a positive duration and a position strictly between
			// double.MinValue and double.MaxValue; those two values switch a file off.
			var active = duration > 0 && position < double.MaxValue && position > double.MinValue;

			double inPoint = 0;
			// A negative position trims the start of the file instead of placing it before 0. For
			// example, position -3 with duration 10 gives an inpoint of 3, a duration of 7 and a
			// start of 0.
			if (position < 0)
			{
				inPoint = -position;
				duration -= inPoint;
				position = 0;
			}

			if (duration < 0)
			{
				duration = 0;
			}

			// An empty clip is always placed at 0.
			if (duration <= 0)
			{
				position = 0;
			}

			// Seconds are converted to the composition's nanosecond units using
			// VideoPlayer.NanosecondsPerSecond.
			var positionNanoseconds = (ulong)(position * VideoPlayer.NanosecondsPerSecond);
			var durationNanoseconds = (long)(duration * VideoPlayer.NanosecondsPerSecond);
			var inPointNanoseconds = (ulong)(inPoint * VideoPlayer.NanosecondsPerSecond);

			source["caps"] = Caps.FromString(caps);
			source["inpoint"] = inPointNanoseconds;
			source["start"] = positionNanoseconds;
			source["duration"] = durationNanoseconds;
			// In the composition a lower priority number wins where sources overlap. Gap sources
			// use uint.MaxValue, so they only show where no file covers the time.
			source["priority"] = priority;
			source["active"] = active;
			source["uri"] = VideoPlayer.PathToUri(path);
		}

		/// <summary>
		/// Sets the start position of the file source
		/// </summary>
		/// <param name="source">The source bin</param>
		/// <param name="positionNanoseconds">The position in nanoseconds</param>
		/// <param name="active">Whether this should be active or not</param>
		private static void SetFileSourcePosition(Bin source, ulong positionNanoseconds, bool active)
		{
			if (source == null)
			{
				return;
			}
			// Only the activity and the start are changed; inpoint and duration keep the values
			// set by ConfigureFileSource.
			source["active"] = active;
			source["start"] = positionNanoseconds;
		}

		/// <summary>
		/// Create gap sources
		/// </summary>
		private void CreateGapSources()
		{
			// Gaps are always rebuilt from scratch, and old ones are removed even when nothing new
			// is created.
			ClearGapSources();

			if (!filePositions.Any() || !fileDurations.Any())
			{
				return;
			}

			var gaps = new List<Tuple<double, double>>();
			// A gap is the space between one file's end and the next file's start. Touching or
			// overlapping files produce none. For example, a file at 0 lasting 10 s followed by
			// one at 12 s gives a 2 s gap from 10 s.
			for (var fileIndex = 1; fileIndex < filePositions.Count; fileIndex++)
			{
				var lastPosition = filePositions[fileIndex - 1] + fileDurations[fileIndex - 1];
				var position = filePositions[fileIndex];
				var duration = position - lastPosition;
				if (duration > 0)
				{
					if (VideoProperties != null)
					{
						// The gap is widened by one frame on each side. At 25 fps the frame lasts
						// 0.04 s, so the gap from 10 s to 12 s becomes 9.96 s with a duration of
						// 2.08 s.
						var frameDuration = (double)VideoProperties.FramerateDenom / VideoProperties.FramerateNum;
						lastPosition = position - duration;
						duration += frameDuration + frameDuration;
						lastPosition -= frameDuration;
					}
					else
					{
						// Without video info, only 0.04 s is added, at the end, and the start is
						// not moved.
						duration += 0.04;
					}
					gaps.Add(new Tuple<double, double>(lastPosition, duration));
				}
			}

			if (VideoPlayer.IsAudioEnabled)
			{
				foreach (var gap in gaps)
				{
					AddGapAudio(gap.Item1, gap.Item2);
				}
			}

			if (VideoPlayer.IsVideoEnabled)
			{
				foreach (var gap in gaps)
				{
					AddGapVideo(gap.Item1, gap.Item2);
				}
			}
		}

		/// <summary>
		/// Turns off and removes gap sources
		/// </summary>
		private void ClearGapSources()
		{
			foreach (var source in gapAudioSources)
			{
				// The gap lists only get entries when their stream is enabled, so a null
				// composition is never touched here.
				audioComposition.Remove(source);
				source.Dispose();
			}
			gapAudioSources.Clear();

			foreach (var source in gapVideoSources)
			{
				videoComposition.Remove(source);
				source.Dispose();
			}
			gapVideoSources.Clear();
		}

		/// <summary>
		/// Adds an audio element to fill the gaps between videos
		/// </summary>
		/// <param name="position">The position of the gap in seconds</param>
		/// <param name="duration">The duration of the gap in seconds</param>
		private void AddGapAudio(double position, double duration)
		{
			var positionNanoseconds = (ulong)(position * VideoPlayer.NanosecondsPerSecond);
			var durationNanoseconds = (long)(duration * VideoPlayer.NanosecondsPerSecond);
			var generator = ElementFactory.Make("audiotestsrc");
			// Each gap copies the generator settings at the moment it is created. Later changes to
			// GapAudioWave, GapAudioFrequency or GapAudioVolume only affect gaps built afterwards.
			generator["wave"] = (int)GapAudioWave;
			generator["freq"] = GapAudioFrequency;
			generator["volume"] = GapAudioVolume;
			var capsFilter = ElementFactory.Make("capsfilter");
			// The caps come from discovery of the first file, so gap audio matches its rate and
			// channel count.
			capsFilter["caps"] = gapAudioCapsFilter["caps"];
			var gap = ElementFactory.Make("gnlsource") as Bin;
			gap.Add(new SourceBin(generator, capsFilter));
			gap["caps"] = gapAudioCapsFilter["caps"];
			gap["inpoint"] = (ulong)0;
			gap["start"] = positionNanoseconds;
			gap["duration"] = durationNanoseconds;
			gap["active"] = true;
			gap["priority"] = uint.MaxValue;
			gapAudioSources.Add(gap);
			audioComposition.Add(gap);
		}

		/// <summary>
		/// Adds a video element to fill the gaps between videos
		/// </summary>
		/// <param name="position">The position of the gap in seconds</param>
		/// <param name="duration">The duration of the gap in seconds</param>
		private void AddGapVideo(double position, double duration)
		{
			var positionNanoseconds = (ulong)(position * VideoPlayer.NanosecondsPerSecond);
			var durationNanoseconds = (long)(duration * VideoPlayer.NanosecondsPerSecond);
			var generator = ElementFactory.Make("videotestsrc");
			generator["pattern"] = (int)GapVideoPattern;
			var capsFilter = ElementFactory.Make("capsfilter");
			// The caps come from discovery of the first file, so gap frames match its size, pixel
			// aspect ratio and frame rate.
			capsFilter["caps"] = gapVideoCapsFilter["caps"];
			var gap = ElementFactory.Make("gnlsource") as Bin;
			gap.Add(new SourceBin(generator, capsFilter));
			gap["caps"] = gapVideoCapsFilter["caps"];
			gap["inpoint"] = (ulong)0;
			gap["start"] = positionNanoseconds;
			gap["duration"] = durationNanoseconds;
			gap["active"] = true;
			gap["priority"] = uint.MaxValue;
			gapVideoSources.Add(gap);
			videoComposition.Add(gap);
		}

		/// <summary>
		/// Set the value for FilePositions
		/// </summary>
		/// <param name="value">New value</param>
		private void SetFilePositions(IEnumerable<double> value)
		{
			// The list is stored even when its length differs from FileNames; sources are only
			// moved when the lengths match.
			filePositions.Clear();
			filePositions.AddRange(value);

			if (value.Count() == fileNames.Count())
			{
				for (var fileIndex = 0; fileIndex < value.Count(); fileIndex++)
				{
					var position = value.ElementAt(fileIndex);
					var active = position < double.MaxValue && position > double.MinValue;
					// Index i of the positions applies to index i of the source lists.
					var positionNanoseconds = (ulong)(position * VideoPlayer.NanosecondsPerSecond);
					if (VideoPlayer.IsAudioEnabled)
					{
						SetFileSourcePosition(audioSources.ElementAtOrDefault(fileIndex), positionNanoseconds, active);
					}
					if (VideoPlayer.IsVideoEnabled)
					{
						SetFileSourcePosition(videoSources.ElementAtOrDefault(fileIndex), positionNanoseconds, active);
					}
				}

				// Only the updaters need to call this
				// If the whole file position list has been updated
				if (hasDuration)
				{
					// Gaps are rebuilt only when every file has a positive duration; a file that
					// failed discovery has a duration of 0.
					if (fileDurations.All(d => d > 0))
					{
						CreateGapSources();
						CommitPipelineChanges();
					}
				}
			}

			OnPropertyChanged("FilePositions");
		}

		/// <summary>
		/// Set the list of file names
		/// </summary>
		/// <param name="newFileNames"></param>
		private void SetFileNames(IEnumerable<string> newFileNames)
		{
			// Pause first; the Ready switch below then only happens when there were files before.
			Stop();

			// Cannot have the pipeline changed in a playing state - glib.GException assesrt raised if we do
			if (fileNames.Any() &&
				pipeline.CurrentState != State.Null && pipeline.CurrentState != State.Ready)
			{
				pipeline.SetState(State.Ready);
			}

			fileNames.Clear();

			if (VideoPlayer.IsAudioEnabled)
			{
				foreach (Element source in audioSources)
				{
					audioComposition.Remove(source);
					// The URI is cleared before each source is disposed.
					source["uri"] = string.Empty;
					source.Dispose();
				}
				audioSources.Clear();
			}

			if (VideoPlayer.IsVideoEnabled)
			{
				foreach (Element source in videoSources)
				{
					videoComposition.Remove(source);
					source["uri"] = string.Empty;
					source.Dispose();
				}
				videoSources.Clear();
			}

			// Until the background discovery finishes, HasDuration is false and seeks issued by
			// the flag-driven paths wait.
			HasEverSoughtOrPlayed = false;
			HasDuration = false;

			if (newFileNames != null)
			{
				// Only existing files and DummyFileName are kept. Missing paths are dropped
				// without notice, so FileNames can be shorter than the list that was set, and
				// positions are matched by index against the filtered list.
				var files = newFileNames
					.Where(f => File.Exists(f) || string.Equals(f, DummyFileName));
				fileNames.AddRange(files);
			}
			fileDurations.Clear();

			// Scheduled filenames contains the file names that have been scheduled for processing to get their duration.
			// As processing is asynchronous, and that this can be called again before all the processing has been done,
			// we need to do this to prevent the processing from uninteded results.
			scheduledFileNames.Clear();
			scheduledFileNames.AddRange(fileNames);

			// Discovery runs on a worker thread. The property setters it calls, and GotDuration,
			// therefore fire on that thread.
			Task.Factory.StartNew(() =>
			{
				// The lock is held for the whole discovery, so a new FileNames assignment blocks
				// until it ends.
				lock (fileNamesLock)
				{
					DiscoverFileInfo();
				}
			});

			OnPropertyChanged("FileName");
			OnPropertyChanged("FileNames");
		}

		/// <summary>
		/// Grabs the file durations, audio properties and video properties of the file names
		/// </summary>
		private void DiscoverFileInfo()
		{
			// A task started for an older list does nothing once the names no longer match what
			// was scheduled.
			if (!fileNames.SequenceEqual(scheduledFileNames))
			{
				return;
			}

			var uris = fileNames.Select(f => VideoPlayer.PathToUri(f)).ToArray();
			var fileCount = uris.Count();
			// DefaultTimeout is 5 × 1,000,000,000 ns, which gives a 5 s limit for each file.
			var discoverer = new Discoverer(DefaultTimeout);
			var durations = new List<double>(fileCount);
			var isFirstFile = true;
			foreach (var uri in uris)
			{
				if (!string.IsNullOrWhiteSpace(uri))
				{
					DiscovererInfo fileInfo = null;
					try
					{
						fileInfo = discoverer.DiscoverUri(uri);
					}
					catch (GLib.GException)
					{ }

					if (fileInfo != null && fileInfo.Result == DiscovererResult.Ok)
					{
						// The discoverer reports nanoseconds; multiplying by
						// VideoPlayer.Nanosecond converts the value to seconds.
						durations.Add(fileInfo.Duration * VideoPlayer.Nanosecond);
						// Caps and properties come from the first file that is discovered
						// successfully. Earlier failures only reset them to defaults.
						if (isFirstFile)
						{
							if (VideoPlayer.IsAudioEnabled)
							{
								AudioProperties = fileInfo.AudioStreams != null && fileInfo.AudioStreams.Any() ? fileInfo.AudioStreams.First() as DiscovererAudioInfo : null;
								Caps audioCaps;
								if (AudioProperties != null && AudioProperties.Caps != null && AudioProperties.Caps.Size > 0)
								{
									// Only rate and channels are copied, so gap audio can be
									// negotiated with the first file's output.
									audioCaps = new Caps("audio/x-raw");
									audioCaps.SetField("rate", AudioProperties.Caps.GetField("rate"));
									audioCaps.SetField("channels", AudioProperties.Caps.GetField("channels"));
									if (!pipeline.Children.Cast<Element>().Contains(audioComposition))
									{
										pipeline.Add(audioComposition, audioBin);
									}
								}
								else
								{
									audioCaps = new Caps("audio/x-raw");
									// If the first file has no audio, the audio branch leaves the
									// pipeline; a later list with audio adds it back above.
									pipeline.Remove(audioComposition, audioBin);
								}
								gapAudioCapsFilter["caps"] = audioCaps;
							}

							if (VideoPlayer.IsVideoEnabled)
							{
								VideoProperties = fileInfo.VideoStreams != null && fileInfo.VideoStreams.Any() ? fileInfo.VideoStreams.First() as DiscovererVideoInfo : null;
								Caps videoCaps;
								if (VideoProperties != null && VideoProperties.Caps != null && VideoProperties.Caps.Size > 0)
								{
									videoCaps = new Caps("video/x-raw");
									videoCaps.SetField("width", VideoProperties.Caps.GetField("width"));
									videoCaps.SetField("height", VideoProperties.Caps.GetField("height"));
									videoCaps.SetField("pixel-aspect-ratio", VideoProperties.Caps.GetField("pixel-aspect-ratio"));
									videoCaps.SetField("framerate", VideoProperties.Caps.GetField("framerate"));
									if (!pipeline.Children.Cast<Element>().Contains(videoComposition))
									{
										pipeline.Add(videoComposition, videoBin);
									}
								}
								else
								{
									videoCaps = new Caps("video/x-raw");
									pipeline.Remove(videoComposition, videoBin);
								}
								gapVideoCapsFilter["caps"] = videoCaps;

								if (VideoProperties != null)
								{
									// The display ratio is the frame size multiplied by the pixel
									// aspect ratio. For example, 720×576 with a PAR of 16/15 gives
									// 11520/8640, which equals 4:3.
									var videoSize = new Fraction(VideoProperties.Width, VideoProperties.Height);
									var pixelAspectRatio = new Fraction(VideoProperties.ParNum, VideoProperties.ParDenom);
									DisplayAspectRatio = videoSize * pixelAspectRatio;
								}
								else
								{
									DisplayAspectRatio = defaultDisplayAspectRatio;
								}
							}
							isFirstFile = false;
						}
					}
					else
					{
						// Zero keeps the durations list index-aligned with the file names.
						durations.Add(0);
						if (isFirstFile)
						{
							AudioProperties = null;
							VideoProperties = null;
							DisplayAspectRatio = VideoChannel.defaultDisplayAspectRatio;
						}
					}
					fileInfo?.Dispose();
				}
				else
				{
					durations.Add(0);
					if (isFirstFile)
					{
						AudioProperties = null;
						VideoProperties = null;
						DisplayAspectRatio = VideoChannel.defaultDisplayAspectRatio;
					}
				}
			}
			discoverer.Dispose();
			discoverer = null;

			// Durations are published before the staleness check below.
			FileDurations = durations;

			// No durations means there are no files: the pipeline is reset and all gaps are
			// removed.
			if (!durations.Any())
			{
				pipeline.SetState(State.Ready);
				HasDuration = false;
				ClearGapSources();
				CommitPipelineChanges();
				return;
			}

			if (!fileNames.SequenceEqual(scheduledFileNames))
			{
				return;
			}
			// Clearing the scheduled list marks this set of names as handled.
			scheduledFileNames.Clear();

			if (filePositions.Count < fileNames.Count)
			{
				CalculatePositionsForGaplessPlayback();
			}

			// The files are arranged and the pipeline paused before the duration is queried,
			// because the query needs the built timeline.
			ArrangeNewVideos();
			// Restart the timeout count for this round of polling.
			durationElapsedTime = 0;
			ReadDuration();
			HasDuration = true;

			GotDuration?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Read the duration of the playing video
		/// </summary>
		private void ReadDuration()
		{
			// Stops the timer callback and a direct call from running at the same time. The flag
			// goes from 0 to 1 here and is reset on every exit.
			if (Interlocked.CompareExchange(ref isReadDurationBeingExecutedInterlock, 1, 0) != 0)
			{
				return;
			}

			if (!FileNames.Any())
			{
				Duration = 0;
				GotDuration?.Invoke(this, EventArgs.Empty);
				isReadDurationBeingExecutedInterlock = 0;
				return;
			}

			// The query only succeeds once the pipeline has prerolled, which is why it is polled.
			if (Pipeline.QueryDuration(Format.Time, out var totalDurationNanoseconds) && totalDurationNanoseconds > 0)
			{
				Duration = totalDurationNanoseconds * VideoPlayer.Nanosecond;
				HasDuration = true;
				SeekDelayed();
				GotDuration?.Invoke(this, EventArgs.Empty);
				isReadDurationBeingExecutedInterlock = 0;
				return;
			}

			// Each failed attempt counts one interval (10 ms), not real time. After 10000 ms'
			// worth, roughly 1000 attempts, the summed file durations are used instead; for
			// example, files of 10 s and 5 s give 15 s.
			durationElapsedTime += durationTimerInterval;
			if (durationElapsedTime > durationTimeout)
			{
				Duration = fileDurations.ToArray().Sum();
				HasDuration = true;
				SeekDelayed();
				GotDuration?.Invoke(this, EventArgs.Empty);
				isReadDurationBeingExecutedInterlock = 0;
				return;
			}

			// Schedule the next attempt; the flag is released afterwards so that attempt can run.
			durationTimer.Start();
			isReadDurationBeingExecutedInterlock = 0;
		}

		/// <summary>
		/// Queues a seek for when the UI has finished updating
		/// </summary>
		private void SeekDelayed()
		{
			lock (seekLock)
			{
				// isInitialSeek keeps the next pipeline seek from setting HasEverSoughtOrPlayed.
				isSeekDelayedQueued = true;
				isInitialSeek = true;
			}

			// Without a WPF Application no delayed seek is posted, and isInitialSeek stays set.
			if (Application.Current != null)
			{
				// ContextIdle runs after pending layout and rendering. The seek goes to the last
				// requested position at the current speed.
				Application.Current.Dispatcher.BeginInvoke(new Action(() =>
				{
					lock (seekLock)
					{
						// Several posted callbacks collapse into one seek, because the first one
						// clears the flag.
						if (isSeekDelayedQueued)
						{
							isSeekDelayedQueued = false;
							Seek(position, playbackSpeed, SeekMode.Accurate);
						}
					}
				}), System.Windows.Threading.DispatcherPriority.ContextIdle);
			}
		}

		/// <summary>
		/// Populates the file positions to be end-to-start
		/// </summary>
		private void CalculatePositionsForGaplessPlayback()
		{
			// Does nothing until HasDuration is true.
			if (!HasDuration)
			{
				return;
			}

			filePositions.Clear();
			var durationSoFar = 0D;

			// Each file starts where the previous one ends. Durations of 10, 5 and 7 give
			// positions 0, 10 and 15.
			foreach (var fileDuration in fileDurations.ToArray())
			{
				filePositions.Add(durationSoFar);
				durationSoFar += fileDuration;
			}

			// With no durations, a single position of 0 is kept.
			if (!filePositions.Any())
			{
				filePositions.Add(0);
			}
		}

		/// <summary>
		/// Rearranges all the new videos in the timeline
		/// </summary>
		private void ArrangeNewVideos()
		{
			// The pipeline is put in Ready before the compositions are changed.
			pipeline.SetState(State.Ready);
			for (var i = 0; i < fileNames.Count(); i++)
			{
				var duration = fileDurations.ElementAtOrDefault(i);
				// Files with a zero duration are not added to the timeline.
				if (duration > 0)
				{
					var fileName = fileNames.ElementAt(i);
					var position = filePositions.ElementAtOrDefault(i);
					// Earlier files get larger numbers, so later files win where they overlap.
					// With three files the priorities are 103, 102 and 101.
					var filePriority = (uint)(firstPriority + (fileNames.Count() - i));
					AddVideoToTimeline(fileName, position, duration, filePriority);
				}
			}
			CreateGapSources();
			CommitPipelineChanges();

			OnPropertyChanged("FileName");
			OnPropertyChanged("FileNames");

			// Paused prerolls the pipeline so that duration and position can be queried.
			pipeline.SetState(State.Paused);
		}

		/// <summary>
		/// Commits changes made to the composition pipeline
		/// </summary>
		private void CommitPipelineChanges()
		{
			if (VideoPlayer.IsAudioEnabled)
			{
				// Commit applies the pending composition changes. Exceptions from the signal are
				// ignored.
				try { audioComposition.Emit("commit", false); }
				catch { }
			}

			if (VideoPlayer.IsVideoEnabled)
			{
				try { videoComposition.Emit("commit", false); }
				catch { }
			}
		}

		/// <summary>
		/// Adds a video to the composition timeline
		/// </summary>
		/// <param name="path">The path of the video</param>
		/// <param name="position">The position of the video in the timeline</param>
		/// <param name="duration">The duration of the video in the timeline</param>
		/// <param name="filePriority">The priority of the file from the first in the sequence. This is used to restrict the amount of files that the video supplies</param>
		private void AddVideoToTimeline(string path, double position, double duration, uint filePriority)
		{
			if (VideoPlayer.IsAudioEnabled)
			{
				var audio = ElementFactory.Make("gnlurisource") as Bin;
				ConfigureFileSource(audio, path, position, duration, filePriority, "audio/x-raw");
				if (!audioSources.Contains(audio))
				{
					audioSources.Add(audio);
				}
				audioComposition.Add(audio);
			}

			if (VideoPlayer.IsVideoEnabled)
			{
				var video = ElementFactory.Make("gnlurisource") as Bin;
				ConfigureFileSource(video, path, position, duration, filePriority, "video/x-raw");
				if (!videoSources.Contains(video))
				{
					videoSources.Add(video);
				}
				videoComposition.Add(video);
			}
		}

		/// <summary>
		/// Event fired when a new audio output pad is created on the pipeline
		/// </summary>
		/// <param name="sender">The sender</param>
		/// <param name="args">Event arguments</param>
		private void OnAudioPadAdded(object sender, PadAddedArgs args)
		{
			if (VideoPlayer.IsAudioEnabled)
			{
				// Linking is done when the composition's output pad appears, not when the elements
				// are added.
				Element.Link(audioComposition, audioBin);
			}
		}

		/// <summary>
		/// Event fired when a new video output pad is created on the pipeline
		/// </summary>
		/// <param name="sender">The sender</param>
		/// <param name="args">Event arguments</param>
		private void OnVideoPadAdded(object sender, PadAddedArgs args)
		{
			if (VideoPlayer.IsVideoEnabled)
			{
				Element.Link(videoComposition, videoBin);
			}
		}

		/// <summary>
		/// Event fired when a new audio output pad is removed from the pipeline
		/// </summary>
		/// <param name="sender">The sender</param>
		/// <param name="args">Event arguments</param>
		private void OnAudioPadRemoved(object sender, PadRemovedArgs args)
		{
			if (VideoPlayer.IsAudioEnabled)
			{
				Element.Unlink(audioComposition, audioBin);
			}
		}

		/// <summary>
		/// Event fired when a new video output pad is removed from the pipeline
		/// </summary>
		/// <param name="sender">The sender</param>
		/// <param name="args">Event arguments</param>
		private void OnVideoPadRemoved(object sender, PadRemovedArgs args)
		{
			if (VideoPlayer.IsVideoEnabled)
			{
				Element.Unlink(videoComposition, videoBin);
			}
		}

		/// <summary>
		/// Makes the video screen go full screen
		/// </summary>
		private void GoFullScreen()
		{
			// Going through the property setter attaches the screen's sink, or defers that until
			// it is loaded and visible.
			FullScreenVideoScreen = new VideoScreen();
			fullScreenWindow = new FullScreenWindow(fullScreenVideoScreen);
			fullScreenWindow.Show();
			fullScreenVideoScreen.PreviewMouseDown += OnScreenClick;
			fullScreenWindow.Closed += OnFullScreenWindowClosed;
			// Runs after the window has been shown. A paused pipeline is re-seeked to its current
			// position so the new sink receives a frame.
			fullScreenWindow.Dispatcher.BeginInvoke(new Action(() =>
				{
					if (fullScreenWindow != null)
					{
						if (IsStopped)
						{
							Seek(Position, SeekMode.Accurate);
						}

						fullScreenWindow.Focus();
						// Focus is requested again once the application is idle.
						fullScreenWindow.Dispatcher.BeginInvoke(new Action(() =>
							{
								if (fullScreenWindow != null)
								{
									fullScreenWindow.Focus();
								}
							}), DispatcherPriority.ApplicationIdle);
					}
				}));
		}

		/// <summary>
		/// Handles the full screen window close button event
		/// </summary>
		/// <param name="sender">The sender</param>
		/// <param name="e">Any arguments</param>
		private void OnFullScreenWindowClosed(object sender, EventArgs e)
		{
			// Clearing the window first makes the GoWindowed call triggered by IsFullScreen =
			// false skip closing it a second time.
			fullScreenWindow.Closed -= OnFullScreenWindowClosed;
			fullScreenWindow = null;
			IsFullScreen = false;
			FullScreenVideoScreen = null;
			// At Background priority, a paused pipeline is re-seeked so the windowed screen gets a
			// frame again.
			Application.Current.Dispatcher.BeginInvoke(new Action(() =>
				{
					if (IsStopped)
					{
						Seek(Position, SeekMode.Accurate);
					}
				}), DispatcherPriority.Background);
		}

		/// <summary>
		/// Makes the video return to windowed mode
		/// </summary>
		private void GoWindowed()
		{
			if (fullScreenWindow != null)
			{
				fullScreenVideoScreen.PreviewMouseDown -= OnScreenClick;
				// Closing the window raises OnFullScreenWindowClosed, which finishes the cleanup.
				fullScreenWindow.Close();
			}
		}

		#region Event Handers

		/// <summary>
		/// Event that fires when the screen has been loaded
		/// </summary>
		/// <param name="sender">The sender</param>
		/// <param name="e">The arguments</param>
		private void OnVideoScreenLoaded(object sender, RoutedEventArgs e)
		{
			// Does nothing if the screen already shows this channel.
			if (videoScreen != null && videoScreen.VideoChannel != this)
			{
				if (videoScreen.IsVisible)
				{
					videoBin.WindowedVideoSink = videoScreen.DisplayVideoChannel(this);
				}
				else
				{
					videoScreen.IsVisibleChanged += OnVideoScreenIsVisibleChanged;
				}
				videoScreen.Loaded -= OnVideoScreenLoaded;
			}
		}

		/// <summary>
		/// Event that fires when the screen has become visible
		/// </summary>
		/// <param name="sender">The sender</param>
		/// <param name="e">The arguments</param>
		private void OnVideoScreenIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if ((bool)e.NewValue && videoScreen != null && videoScreen.VideoChannel != this)
			{
				videoBin.WindowedVideoSink = videoScreen.DisplayVideoChannel(this);
				videoScreen.IsVisibleChanged -= OnVideoScreenIsVisibleChanged;
			}
		}

		/// <summary>
		/// Handles when someone clicks on the screen
		/// </summary>
		private void OnScreenClick(object sender, MouseButtonEventArgs args)
		{
			// With click-to-play on, a single click is held back by the timer and marked handled.
			// A click with a count of 2 or more cancels it and toggles full screen if that is
			// enabled. Every other click is passed on through ScreenClick.
			if (args.ClickCount == 1)
			{
				if (VideoPlayer.IsClickToPlayEnabled)
				{
					clickTimer.Start();
					args.Handled = true;
					return;
				}
			}
			else
			{
				clickTimer.Stop();

				if (VideoPlayer.IsDoubleClickFullScreenEnabled)
				{
					IsFullScreen = !IsFullScreen;
					args.Handled = true;
					return;
				}
			}
			ScreenClick?.Invoke(sender, args);
		}
		#endregion Event Handers

		#region Seek Methods

		/// <summary>
		/// Seeks using a <SeekDetails> object
		/// </summary>
		/// <param name="seekDetails">Thr seek details</param>
		private void Seek(SeekDetails seekDetails)
		{
			Seek(seekDetails.Position, seekDetails.Speed, seekDetails.Mode);
		}

		/// <summary>
		/// Seek to a specific position in the Video
		/// </summary>
		/// <param name="positionToSeek">The number of seconds to seek to</param>
		/// <param name="speed">The playback speed</param>
		/// <param name="seekMode">The <see cref="SeekMode"/></param>
		internal void Seek(double positionToSeek, double speed, SeekMode seekMode)
		{
			// With no files the request is dropped, and the stored position is left unchanged.
			if (!fileNames.Any())
			{
				return;
			}
			// The target is stored even when the seek is queued, so SeekDelayed uses the latest
			// request.
			position = positionToSeek;
			playbackSpeed = speed;
			lock (seekLock)
			{
				// Seeks go to the pipeline only in Paused or Playing outside a state change.
				// Otherwise only the most recent request is kept.
				if (!isChangingState && (IsStopped || IsPlaying))
				{
					SeekPipeline(positionToSeek, speed, seekMode);
					// The seek that follows the duration becoming known does not count as a user
					// seek.
					if (isInitialSeek)
					{
						isInitialSeek = false;
					}
					else
					{
						HasEverSoughtOrPlayed = true;
					}
				}
				else
				{
					nextSeek = new SeekDetails(positionToSeek, speed, seekMode);
				}
			}
		}

		/// <summary>
		/// Seeks the pipeline to a position
		/// </summary>
		/// <param name="positionToSeek">The position to seek in seconds</param>
		/// <param name="speed">The playback speed</param>
		/// <param name="seekMode">The mode to seek with</param>
		private void SeekPipeline(double positionToSeek, double speed, SeekMode seekMode)
		{
			// Positions past Duration are clamped to it. Before the duration is known Duration is
			// 0, so a seek then goes to 0.
			if (positionToSeek > Duration)
			{
				positionToSeek = Duration;
			}

			// Speeds above 1 add the trick-mode flag. The speed itself is passed on as the seek
			// rate.
			var seekFlags = GetSeekFlags(seekMode, IsPlaying, speed > 1);
			var positionNanoseconds = (long)(VideoPlayer.NanosecondsPerSecond * positionToSeek);
			// SeekType.None leaves the stop position unchanged.
			Pipeline.Seek(speed, Format.Time, seekFlags, SeekType.Set, positionNanoseconds, SeekType.None, 0);
		}

		/// <summary>
		/// Gets the full set of flags required to perform the seek
		/// </summary>
		/// <param name="mode">The <see cref="SeekMode"/></param>
		/// <param name="isPlaying">True for auto adding a flag for no flush</param>
		/// <param name="fastPlayback">Whether this is for fast playback</param>
		/// <returns>All flags needed to perform a seek</returns>
		private static SeekFlags GetSeekFlags(SeekMode mode, bool isPlaying, bool fastPlayback)
		{
			// For example, FastNonStop at speed 2 while playing gives Trickmode and KeyUnit,
			// without Flush.
			SeekFlags playbackRelatedFlags = fastPlayback ? SeekFlags.Trickmode : SeekFlags.None;

			SeekFlags flags = playbackRelatedFlags;
			var accurateFlags = SeekFlags.Flush | SeekFlags.Accurate;
			var fastFlags = SeekFlags.Flush | SeekFlags.KeyUnit;

			switch (mode)
			{
				case SeekMode.Accurate:
				default:
					flags |= accurateFlags;
					break;
				case SeekMode.Fast:
					flags |= fastFlags;
					break;
				case SeekMode.AccurateNonStop:
					// The non-stop modes drop Flush only while playing, so playback continues
					// through the seek.
					flags |= isPlaying ? SeekFlags.Accurate : accurateFlags;
					break;
				case SeekMode.FastNonStop:
					flags |= isPlaying ? SeekFlags.KeyUnit : fastFlags;
					break;
			}

			return flags;
		}

		private static SeekFlags GetSeekFlags(SeekMode mode, bool isPlaying)
		{

			switch (mode)
			{
				case SeekMode.Accurate:
					return  accurateSeekFlags;
				case SeekMode.Fast:
					return fastSeekFlags;
				case SeekMode.AccurateNonStop:
					return isPlaying ? accuratePlaySeekFlags : accurateSeekFlags;
				case SeekMode.FastNonStop:
					return isPlaying ? fastPlaySeekFlags : fastSeekFlags;
				default:
					return accurateSeekFlags;
			}
		}

		/// <summary>
		/// Gets the position reported by the sink
		/// </summary>
		/// <param name="element">The element to query the position from, typically the pipeline</param>
		/// <returns>The position in seconds</returns>
		internal double GetPosition(Element element)
		{
			if (element.QueryPosition(Format.Time, out var positionNanoseconds))
			{
				// The value is converted from nanoseconds to seconds and kept for the next failed
				// query.
				lastPosition = positionNanoseconds * VideoPlayer.Nanosecond;
			}
			return lastPosition;
		}
		#endregion Seek Methods
		#region Event Handlers

		/// <summary>
		/// This method is called when the global AudioMode setting is changed
		/// </summary>
		/// <param name="sender">The global VideoPlayer</param>
		/// <param name="e">Event arguments</param>
		private void OnGlobalAudioModeChanged(object sender, EventArgs e)
		{
			// This goes through the property setter, which pauses the channel when the mode
			// actually changes.
			this.AudioMode = VideoPlayer.AudioMode;
		}

		/// <summary>
		/// This method is called when the global VideoMode setting is changed
		/// </summary>
		/// <param name="sender">The global VideoPlayer</param>
		/// <param name="e">Event arguments</param>
		private void OnGlobalVideoModeChanged(object sender, EventArgs e)
		{
			this.VideoMode = VideoPlayer.VideoMode;
		}
		#endregion

		/// <summary>
		/// Rerenders the video image of the bound video screens
		/// </summary>
		public void Expose()
		{
			videoScreen?.Expose();
			fullScreenVideoScreen?.Expose();
		}

		/// <summary>
		/// Handles when the screen has been loaded
		/// </summary>
		/// <param name="sender">The screen</param>
		/// <param name="e">The event arguments</param>
		private void OnFullScreenVideoScreenLoaded(object sender, RoutedEventArgs e)
		{
			// Does nothing if the screen was cleared or already shows this channel.
			if (fullScreenVideoScreen == null || fullScreenVideoScreen.VideoChannel == this)
			{
				return;
			}

			if (fullScreenVideoScreen.IsVisible)
			{
				videoBin.FullScreenVideoSink = fullScreenVideoScreen.DisplayVideoChannel(this);
			}
			else
			{
				fullScreenVideoScreen.IsVisibleChanged += OnFullScreenVideoScreenIsVisibleChanged;
			}
			fullScreenVideoScreen.Loaded -= OnFullScreenVideoScreenLoaded;
		}

		/// <summary>
		/// Handles when the screen has become visible
		/// </summary>
		/// <param name="sender">The screen</param>
		/// <param name="e">The event arguments</param>
		private void OnFullScreenVideoScreenIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if ((bool)e.NewValue && fullScreenVideoScreen != null && fullScreenVideoScreen.VideoChannel != this)
			{
				videoBin.FullScreenVideoSink = fullScreenVideoScreen.DisplayVideoChannel(this);
				fullScreenVideoScreen.IsVisibleChanged -= OnFullScreenVideoScreenIsVisibleChanged;
			}
		}
		#region IDisposable Support

		/// <summary>
		/// Disposes of this object
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Handles the disposing of resources
		/// </summary>
		/// <param name="disposing">True to dispose resources, false to do nothing</param>
		protected virtual void Dispose(bool disposing)
		{
			if (!disposedValue)
			{
				// The flag is set first, so the Dispose called from Close, or a second Dispose,
				// does nothing.
				disposedValue = true;

				if (disposing)
				{
					if (VideoPlayer.IsInitialized)
					{
						// The pipeline goes to Null before any element is disposed.
						pipeline.SetState(State.Null);

						if (videoScreen != null)
						{
							videoBin.WindowedVideoSink = videoScreen.DisplayVideoChannel(null);
							videoScreen.PreviewMouseDown -= OnScreenClick;
							videoScreen = null;
						}

						if (fullScreenVideoScreen != null)
						{
							videoBin.FullScreenVideoSink = fullScreenVideoScreen.DisplayVideoChannel(null);
							fullScreenVideoScreen.PreviewMouseDown -= OnScreenClick;
							fullScreenVideoScreen.Loaded -= OnFullScreenVideoScreenLoaded;
							fullScreenVideoScreen.IsVisibleChanged -= OnFullScreenVideoScreenIsVisibleChanged;
							fullScreenVideoScreen = null;
						}

						if (VideoPlayer.IsAudioEnabled)
						{
							audioComposition.Dispose();

							foreach (var source in audioSources)
							{
								source["uri"] = string.Empty;
								source.Dispose();
							}

							foreach (var gapSource in gapAudioSources)
							{
								gapSource.Dispose();
							}
							audioBin.Dispose();
							gapAudioGenerator.Dispose();
							gapAudioCapsFilter.Dispose();
							gapAudioSourceBin.Dispose();
						}

						if (VideoPlayer.IsVideoEnabled)
						{
							videoComposition.Dispose();

							foreach (var source in videoSources)
							{
								source["uri"] = string.Empty;
								source.Dispose();
							}

							foreach (var gapSource in gapVideoSources)
							{
								gapSource.Dispose();
							}
							videoBin.Dispose();
							gapVideoGenerator.Dispose();
							gapVideoCapsFilter.Dispose();
							gapVideoSourceBin.Dispose();
						}
						durationTimer.Dispose();
						clickTimer.Stop();

						// The bus handler is removed before the pipeline is disposed, so no
						// message reaches a disposed channel.
						pipeline.Bus.Message -= OnPipelineBusMessage;
						pipeline.Dispose();
						// Removing these handlers stops global mode changes from reaching a
						// disposed channel.
						VideoPlayer.AudioModeChanged -= OnGlobalAudioModeChanged;
						VideoPlayer.VideoModeChanged -= OnGlobalVideoModeChanged;
					}
				}
			}
		}
		#endregion
	}
}
