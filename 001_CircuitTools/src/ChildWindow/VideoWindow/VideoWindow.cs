/*
 * Hosts a video control in a child window with back, stop, play/pause and forward buttons, a
 * playback speed box and a speed overlay toggle, and keeps the video channels in step with the
 * graph cursor. Button clicks go through Stop and PlayPause, which run on the UI thread and step
 * the PlaybackState dependency property; its change callback swaps the button images.
 * StartPlayback and StopPlayback flip the shared appSettings.IsPlaying flag and run a 50 ms timer
 * whose ticks raise VideoPositionChanged and refresh the speed overlay text. Cursor moves and
 * layout changes write target positions into a locked seek table, which a background worker drains
 * each time seekEvent is set, once the player and its channels have initialised. Dispose signals
 * all three wait handles so that worker can leave its waits and end.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Fluent;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.DataTypes;
using static Melmevo.FileRoutines.MelmevoDataFile.File;
using Melmevo.Utilities;
using Melmevo.WPF.Controls;
using Melmevo.WPF.Utilities;
using Melmevo.WPF.Video;
using Application = System.Windows.Application;
using Button = System.Windows.Controls.Button;
using ComboBox = System.Windows.Controls.ComboBox;
using Image = System.Windows.Controls.Image;
using Timer = System.Timers.Timer;
using Panel = System.Windows.Controls.Panel;
using ToggleButton = System.Windows.Controls.Primitives.ToggleButton;

namespace CircuitTools
{
    /// <summary>
    /// Besides the window, holds timers, wait handles and a background seek loop that Dispose tears
    /// down; Dispose is declared with new, so it is reached through a VideoWindow reference or
    /// through IDisposable, not through a ChildWindow reference.
    /// </summary>
    public class VideoWindow : ChildWindow, IDisposable
    {
        #region Private Variables

        /// <summary>
        /// Static, so every VideoWindow shares one settings object; flags such as IsPlaying and
        /// IsChangingPlaybackStatus act as playback state across all windows, not per window.
        /// </summary>
        private static readonly ApplicationSettings appSettings = (ApplicationSettings)Application.Current.Resources["ApplicationSettings"];
        /// <summary>
        /// Read by the seek worker, which skips a pass while LoadingData is not zero.
        /// </summary>
        private static MainWindow mainWindow = (MainWindow)Application.Current.MainWindow;

        private VideoControl videoControl;
        /// <summary>
        /// A System.Timers.Timer with no synchronising object raises Elapsed on a thread-pool
        /// thread, so OnPlayTimerTick runs off the UI thread about 20 times a second.
        /// </summary>
        private readonly Timer playTimer = new Timer(50);
        private PlaybackSpeed playbackSpeed = PlaybackSpeed.X1;
        /// <summary>
        /// One-shot delay (AutoReset is set to false in the constructor) between applying a new
        /// speed and resuming playback.
        /// </summary>
        private readonly Timer playbackSpeedTimer = new Timer(200.0);
        /// <summary>
        /// Re-entry guard for the PlaybackSpeed setter; while true, new values are ignored.
        /// </summary>
        private bool changingPlaybackSpeed;
        /// <summary>
        /// Previous value of currentStopPosition; the second press of Stop jumps here. Trace: play
        /// from 10 s sets currentStopPosition to 10, stopping at 25 s moves 10 here and 25 into
        /// currentStopPosition, so the next Stop returns to 10 s.
        /// </summary>
        private double lastStopPosition;
        /// <summary>
        /// Position where playback last started or stopped, taken from the controlling channel.
        /// </summary>
        private double currentStopPosition;
        /// <summary>
        /// At most one pending seek per channel; a newer request for the same channel replaces the
        /// older one. Written on the UI thread and read by the seek worker, always under
        /// channelSeekTableLock.
        /// </summary>
        private readonly Dictionary<VideoChannel, Tuple<double, SeekMode>> channelSeekTable = new Dictionary<VideoChannel, Tuple<double, SeekMode>>();
        /// <summary>
        /// Guards channelSeekTable between the UI thread and the seek worker.
        /// </summary>
        private readonly SyncedLock channelSeekTableLock = new SyncedLock("ChannelSeekTableLock", 8000);
        /// <summary>
        /// Together with the channels event below, holds the seek worker in WaitAll until the
        /// player is ready.
        /// </summary>
        private readonly AutoResetEvent videoPlayerInitializedEvent = new AutoResetEvent(false);
        private readonly AutoResetEvent videoPlayerChannelsInitializedEvent = new AutoResetEvent(false);
        /// <summary>
        /// Wakes the seek worker; as an AutoResetEvent, several Set calls before the worker waits
        /// collapse into one wake, which is enough since the table keeps only the latest target per
        /// channel.
        /// </summary>
        private readonly AutoResetEvent seekEvent = new AutoResetEvent(false);
        /// <summary>
        /// While null, UpdateHDSpeedOverlay does nothing.
        /// </summary>
        private DataInUse dataInUse;
        private bool sessionDataUpdated;
        /// <summary>
        /// Also read by the seek worker's loop, so setting it ends that loop on its next check.
        /// </summary>
        private bool disposedValue;

        #region Buttons

        /// <summary>
        /// Transport buttons; images and handlers are attached in AddWindowButtons.
        /// </summary>
        private readonly Button moveBackwardButton = new Button();
        private readonly Button stopButton = new Button();
        private readonly Button playPauseButton = new Button();
        private readonly Button moveForwardButton = new Button();
        private readonly ToggleButton hdSpeedOverlayButton = new ToggleButton();

        private readonly Image moveBackwardImage = new Image();
        private readonly Image stopImage = new Image();
        /// <summary>
        /// The stop button shows this image in StoppedGoToLastStop, where the next Stop returns to
        /// the previous stop position.
        /// </summary>
        private readonly Image stopGoToLastStopImage = new Image();
        /// <summary>
        /// Shown in StoppedGoToStart, where the next Stop jumps to the start of the data.
        /// </summary>
        private readonly Image stopGoToStartImage = new Image();
        private readonly Image playImage = new Image();
        private readonly Image pauseImage = new Image();
        private readonly Image moveForwardImage = new Image();
        private readonly Image hdSpeedOverlayImage = new Image();

        #endregion

        /// <summary>
        /// NaN means no position is stored; while a position is stored, GraphCursorChanged neither
        /// updates the overlay nor seeks.
        /// </summary>
        private double storedVideoPosition = double.NaN;
        private double storedVideoStartPosition = double.NaN;

        #endregion

        #region Events

        /// <summary>
        /// Raised by SessionDataChanged with the index returned by SetControllingVideoAndData.
        /// </summary>
        public event EventHandler<VideoControllerEventArgs> SetVideoController;
        /// <summary>
        /// Carries a position plus the start position of the file segment that holds it; raised
        /// from the UI thread and, by the play timer, from a pool thread.
        /// </summary>
        public event EventHandler<VideoPositionEventArgs> VideoPositionChanged;
        /// <summary>
        /// The window only raises these two events; moving through the video is left to
        /// subscribers.
        /// </summary>
        public event EventHandler MoveForwardRequested;
        public event EventHandler MoveBackwardRequested;

        #endregion

        #region Dependency Properties

        /// <summary>
        /// Defaults to Stopped; OnPlaybackStatePropertyChanged keeps the stop and play/pause images
        /// matched to each transition.
        /// </summary>
        public static readonly DependencyProperty PlaybackStateProperty = DependencyProperty.Register(
            nameof(PlaybackState),
            typeof(PlaybackStates),
            typeof(VideoWindow),
            new FrameworkPropertyMetadata(PlaybackStates.Stopped, OnPlaybackStatePropertyChanged)
        );

        #endregion

        #region Constructors

        /// <summary>
        /// The ribbon tab is passed through to the ChildWindow base.
        /// </summary>
        public VideoWindow(RibbonTabItem ribbon) : base(ribbon)
        {
            Title = (string)Application.Current.Resources["Video"];

            // Add our custom video control
            videoControl = new VideoControl(this) { DataContext = this };
            // Builds the content and buttons before the timers and worker are wired up.
            InitialiseVideoWindow(videoControl);

            // Setup our play 'vanilla' timer
            playTimer.Elapsed += OnPlayTimerTick;

            // Setup our playback speed slowdown/speedup timer
            playbackSpeedTimer.Elapsed += OnPlaybackSpeedTimerElapsed;
            // Each Start then gives exactly one Elapsed, which OnPlaybackSpeedTimerElapsed uses to
            // resume once.
            playbackSpeedTimer.AutoReset = false;

            // Been setup to initialize video player on another thread,
            // so need to wait until it is ready
            if (VideoPlayer.IsInitialized)
            {
                // Already initialised, so the seek worker's first wait can pass straight away.
                videoPlayerInitializedEvent.Set();
            }
            else
            {
                // A static event keeps a reference to this window until Dispose unsubscribes.
                Melmevo.WPF.Video.VideoPlayer.Initialized += OnVideoPlayerInitialized;

                // Early in the program load, the player may have begun initializing
                // So there is the possibility that we may miss getting the event,
                // So test for that condition and set our event if that occurs.
                if (VideoPlayer.IsInitialized)
                {
                    videoPlayerInitializedEvent.Set();
                }

                // Runs VideoPlayer.Initialize on a pool thread so the constructor does not block
                // on it; the Initialized event then releases the seek worker.
                BackgroundWorker worker = new BackgroundWorker();
                worker.DoWork += (s, a) =>
                {
                    VideoPlayer.Initialize();
                    ((BackgroundWorker)s).Dispose();
                };
                worker.RunWorkerAsync();
            }

            // Same pattern as above for the channels, with no background start of its own.
            if (VideoPlayer.AreChannelsInitialized)
            {
                videoPlayerChannelsInitializedEvent.Set();
            }
            else
            {
                Melmevo.WPF.Video.VideoPlayer.ChannelsInitialized += OnVideoPlayerChannelsInitialized;

                // Early in the program load, the player may have begun initializing
                // So there is the possibility that we may miss getting the event,
                // So test for that condition and set our event if that occurs.
                if (VideoPlayer.AreChannelsInitialized)
                {
                    videoPlayerChannelsInitializedEvent.Set();
                }
            }

            // Started at once, but it blocks in WaitAll until both initialisation events are set.
            var seekWorker = new BackgroundWorker();
            seekWorker.DoWork += OnSeekWorkerDoWork;
            seekWorker.RunWorkerAsync();

            // Also re-subscribed on Loaded and removed on Unloaded and in Dispose.
            appSettings.PropertyChanged += OnApplicationSettingsPropertyChanged;

            Unloaded += OnVideoWindowUnloaded;
            Loaded += OnVideoWindowLoaded;
            // Repaints every channel after a resize.
            SizeChanged += (s, e) => ExposeAll();
        }

        #endregion

        #region Initialisation

        /// <summary>
        /// Puts the video on a black background in the base window's content area, then adds the
        /// controls.
        /// </summary>
        private void InitialiseVideoWindow(VideoControl theVideo)
        {
            BackgroundColour = Brushes.Black;
            theContent.Children.Add(theVideo);

            AddWindowButtons();
        }

        /// <summary>
        /// Adds, in this order, back, stop, play/pause, forward, the speed box and the overlay
        /// toggle to ButtonPanel.
        /// </summary>
        private void AddWindowButtons()
        {
            // Control window buttons and pictures
            moveBackwardButton.Margin = new Thickness(1, 2, 1, 0);
            moveBackwardButton.Padding = new Thickness();
            InitializeImage(moveBackwardImage, "pack://application:,,,/ChildWindow/VideoWindow/Images/button_blue_play_backward.png");
            moveBackwardButton.Content = moveBackwardImage;
            moveBackwardButton.ToolTip = (string)Application.Current.Resources["MoveBackward"];
            ButtonPanel.Children.Add(moveBackwardButton);
            // Only raises MoveBackwardRequested.
            moveBackwardButton.Click += (a, b) => { MoveBackward(); };

            stopButton.Margin = new Thickness(1, 2, 1, 0);
            stopButton.Padding = new Thickness();
            InitializeImage(stopImage, "pack://application:,,,/ChildWindow/VideoWindow/Images/button_blue_stop.png");
            InitializeImage(stopGoToLastStopImage, "pack://application:,,,/ChildWindow/VideoWindow/Images/button_blue_goto_previous.png");
            InitializeImage(stopGoToStartImage, "pack://application:,,,/ChildWindow/VideoWindow/Images/button_blue_goto_first.png");
            stopButton.Content = stopImage;
            stopButton.ToolTip = (string)Application.Current.Resources["Stop"];
            ButtonPanel.Children.Add(stopButton);
            // Uses the default saveStopPosition of true, so pressing Stop while playing records
            // stop positions.
            stopButton.Click += (a, b) => Stop();

            playPauseButton.Margin = new Thickness(1, 2, 1, 0);
            playPauseButton.Padding = new Thickness();
            InitializeImage(playImage, "pack://application:,,,/ChildWindow/VideoWindow/Images/button_blue_play.png");
            InitializeImage(pauseImage, "pack://application:,,,/ChildWindow/VideoWindow/Images/button_blue_pause.png");
            playPauseButton.Content = playImage;
            playPauseButton.ToolTip = (string)Application.Current.Resources["PlayPause"];
            ButtonPanel.Children.Add(playPauseButton);
            playPauseButton.Click += (a, b) => PlayPause();

            moveForwardButton.Margin = new Thickness(1, 2, 1, 0);
            moveForwardButton.Padding = new Thickness();
            InitializeImage(moveForwardImage, "pack://application:,,,/ChildWindow/VideoWindow/Images/button_blue_play_foreward.png");
            moveForwardButton.Content = moveForwardImage;
            moveForwardButton.ToolTip = (string)Application.Current.Resources["MoveForward"];
            ButtonPanel.Children.Add(moveForwardButton);
            moveForwardButton.Click += (a, b) => { MoveForward(); };

            // Focusable is false so picking a speed does not take keyboard focus from the window.
            ComboBox playbackSpeedComboBox = new ComboBox
            {
                FontFamily = new FontFamily("SegoeUI"),
                MinWidth = 60,
                Margin = new Thickness(4, 2, 1, 0),
                Padding = new Thickness(6, 0, 0, 0),
                HorizontalContentAlignment = HorizontalAlignment.Left,
                VerticalContentAlignment = VerticalAlignment.Center,
                ToolTip = (string)Application.Current.Resources["PlaybackSpeed"],
                Focusable = false
            };

            // The loop variable hides the field of the same name, so the field is not changed
            // here; one item is added per enum value in declared order.
            foreach (PlaybackSpeed playbackSpeed in Enum.GetValues(typeof(PlaybackSpeed)))
            {
                playbackSpeedComboBox.Items.Add(playbackSpeed);
            }

            // Two-way, so picking an item calls the PlaybackSpeed setter and its pause and resume
            // sequence.
            Binding playbackSpeedBinding = new Binding("PlaybackSpeed") { Source = this, Mode = BindingMode.TwoWay };
            playbackSpeedComboBox.SetBinding(System.Windows.Controls.Primitives.Selector.SelectedItemProperty, playbackSpeedBinding);
            ButtonPanel.Children.Add(playbackSpeedComboBox);

            hdSpeedOverlayButton.Margin = new Thickness(1, 2, 1, 0);
            hdSpeedOverlayButton.Padding = new Thickness();
            hdSpeedOverlayButton.IsThreeState = false;
            hdSpeedOverlayButton.SetValue(FixToggleButtonCheckedRenderingBehavior.IsActiveProperty, true);
            // Starting state only; OnApplicationSettingsPropertyChanged keeps it matched to the
            // setting afterwards.
            hdSpeedOverlayButton.IsChecked = appSettings.IsHDSpeedOverlayDisplayed;
            InitializeImage(hdSpeedOverlayImage, "pack://application:,,,/Images/HDSpeedOverlay.png");
            hdSpeedOverlayButton.Content = hdSpeedOverlayImage;
            hdSpeedOverlayImage.UseLayoutRounding = true;
            hdSpeedOverlayImage.SnapsToDevicePixels = true;
            hdSpeedOverlayButton.ToolTip = (string)Application.Current.Resources["HDSpeedOverlay"];
            ButtonPanel.Children.Add(hdSpeedOverlayButton);
            // Writes the setting; the change handler then enables or disables overlays on the
            // channels.
            hdSpeedOverlayButton.Click += OnHDSpeedOverlayButtonClick;
        }

        /// <summary>
        /// Fixes each icon at 16 by 16; nearest-neighbour scaling with device-pixel snapping keeps
        /// small bitmaps sharp instead of blurred.
        /// </summary>
        private void InitializeImage(Image image, string imagePath)
        {
            image.Width = 16;
            image.Height = 16;
            image.Source = new BitmapImage(new Uri(imagePath));
            image.Stretch = Stretch.Uniform;
            image.SnapsToDevicePixels = true;
            image.UseLayoutRounding = true;
            image.SetValue(RenderOptions.BitmapScalingModeProperty, BitmapScalingMode.NearestNeighbor);
        }

        /// <summary>
        /// Removing before adding leaves exactly one subscription, whether or not the constructor's
        /// or an earlier Loaded's subscription is still active. The four replayed names then bring
        /// button opacity, the overlay toggle, the unit display and channel positions up to date
        /// with the current settings.
        /// </summary>
        private void OnVideoWindowLoaded(object sender, RoutedEventArgs e)
        {
            appSettings.PropertyChanged -= OnApplicationSettingsPropertyChanged;
            appSettings.PropertyChanged += OnApplicationSettingsPropertyChanged;
            OnApplicationSettingsPropertyChanged(this, new PropertyChangedEventArgs(nameof(appSettings.IsPlaying)));
            OnApplicationSettingsPropertyChanged(this, new PropertyChangedEventArgs(nameof(appSettings.IsHDSpeedOverlayDisplayed)));
            OnApplicationSettingsPropertyChanged(this, new PropertyChangedEventArgs(nameof(appSettings.SpeedUnits)));
            OnApplicationSettingsPropertyChanged(this, new PropertyChangedEventArgs(nameof(appSettings.CurrentLayout)));
        }

        /// <summary>
        /// A window out of the visual tree stops reacting to settings until Loaded subscribes
        /// again.
        /// </summary>
        private void OnVideoWindowUnloaded(object sender, RoutedEventArgs e)
        {
            appSettings.PropertyChanged -= OnApplicationSettingsPropertyChanged;
        }

        /// <summary>
        /// Runs on whichever thread raises the event; it only releases the seek worker.
        /// </summary>
        private void OnVideoPlayerInitialized(object sender, EventArgs e) => videoPlayerInitializedEvent.Set();

        private void OnVideoPlayerChannelsInitialized(object sender, EventArgs e) => videoPlayerChannelsInitializedEvent.Set();

        #endregion

        #region Properties

        [Category("Common"),
        Browsable(false),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Visible),
        Description("Playback state: Stopped, Playing, etc.")]
        public PlaybackStates PlaybackState
        {
            get => (PlaybackStates)GetValue(PlaybackStateProperty);
            set => SetValue(PlaybackStateProperty, value);
        }

        /// <summary>
        /// Maps old and new states to images; any pair not handled below leaves both images
        /// unchanged. For example, ResetPosition moving from Stopped to StoppedGoToLastStop changes
        /// no image.
        /// </summary>
        private static void OnPlaybackStatePropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            // Returns when the object is not a VideoWindow.
            VideoWindow window = dependencyObject as VideoWindow;
            if (window == null)
            {
                return;
            }

            PlaybackStates oldValue = (PlaybackStates)e.OldValue;
            PlaybackStates newValue = (PlaybackStates)e.NewValue;

            switch (oldValue)
            {
                case PlaybackStates.Stopped:

                    // Pressed play button
                    if (newValue == PlaybackStates.Playing)
                    {
                        window.playPauseButton.Content = window.pauseImage;
                    }
                    // Pressed stop button
                    else if (newValue == PlaybackStates.StoppedGoToStart)
                    {
                        window.stopButton.Content = window.stopGoToStartImage;
                    }

                    break;

                case PlaybackStates.Playing:

                    // Pressed pause button
                    if (newValue == PlaybackStates.StoppedGoToLastStop)
                    {
                        window.stopButton.Content = window.stopGoToLastStopImage;
                    }

                    // Any move out of Playing restores the play icon.
                    window.playPauseButton.Content = window.playImage;

                    break;

                case PlaybackStates.StoppedGoToLastStop:

                    // From Stop and Go to last stop (either from
                    // playing or from playing then paused) and then
                    // pressed stop again
                    if (newValue == PlaybackStates.StoppedGoToStart)
                    {
                        window.stopButton.Content = window.stopGoToStartImage;
                    }
                    // Pressed play button
                    else if (newValue == PlaybackStates.Playing)
                    {
                        window.stopButton.Content = window.stopImage;
                        window.playPauseButton.Content = window.pauseImage;
                    }

                    break;

                case PlaybackStates.StoppedGoToStart:

                    if (newValue == PlaybackStates.Stopped)
                    {
                        window.stopButton.Content = window.stopImage;
                    }
                    // Pressed play button
                    else if (newValue == PlaybackStates.Playing)
                    {
                        window.stopButton.Content = window.stopImage;
                        window.playPauseButton.Content = window.pauseImage;
                    }

                    break;
            }
        }

        /// <summary>
        /// UpdateHDSpeedOverlay reads sessions from this; it is not set anywhere in this class.
        /// </summary>
        public DataInUse DataInUse { get => dataInUse; set => dataInUse = value; }

        public VideoPlayer VideoPlayer => videoControl.VideoPlayer;

        /// <summary>
        /// While playing, a change pauses, applies the speed at ApplicationIdle, then after another
        /// idle pass starts the 200 ms timer whose handler resumes playback. While stopped, the
        /// speed is applied at once.
        /// </summary>
        public PlaybackSpeed PlaybackSpeed
        {
            get => playbackSpeed;
            set
            {
                // Values set while a change is pending are dropped; when playing, the guard stays
                // set until OnPlaybackSpeedTimerElapsed runs.
                if (changingPlaybackSpeed) { return; }

                changingPlaybackSpeed = true;

                playbackSpeed = value;

                // Checks the player's own flag as well as the window state.
                if (PlaybackState == PlaybackStates.Playing || videoControl.VideoPlayer.IsPlaying)
                {
                    // Stop the video channels
                    PlayPause(false);
                    // Reset to the arrow in OnPlaybackSpeedTimerElapsed.
                    Cursor = System.Windows.Input.Cursors.Wait;

                    // The nested ApplicationIdle calls make the 200 ms delay count from after the
                    // new speed has been applied and the UI has gone idle again.
                    Dispatcher.BeginInvoke(
                        new Action(() =>
                        {
                            // Change the playback speed
                            videoControl.VideoPlayer.PlaybackSpeed = value.ToDouble();
                            OnPropertyChanged(nameof(PlaybackSpeed));

                            Dispatcher.BeginInvoke(
                                new Action(() =>
                                {
                                    playbackSpeedTimer.Start();
                                }
                            ), DispatcherPriority.ApplicationIdle, null);
                        }
                    ), DispatcherPriority.ApplicationIdle, null);
                }
                else
                {
                    // Change the playback speed
                    videoControl.VideoPlayer.PlaybackSpeed = value.ToDouble();
                    OnPropertyChanged(nameof(PlaybackSpeed));

                    // Cleared at once here because there is no timer step when not playing.
                    changingPlaybackSpeed = false;
                }
            }
        }

        /// <summary>
        /// Elapsed comes on a pool thread, so the work goes through the dispatcher. The pause above
        /// left the state at StoppedGoToLastStop, so this PlayPause(false) starts playback again
        /// without touching stop positions.
        /// </summary>
        private void OnPlaybackSpeedTimerElapsed(object sender, ElapsedEventArgs e)
        {
            Dispatcher.BeginInvoke(
                new Action(() =>
                {
                    // Start the video channels
                    PlayPause(false);
                    Cursor = System.Windows.Input.Cursors.Arrow;

                    changingPlaybackSpeed = false;
                }
            ), DispatcherPriority.ApplicationIdle, null);
        }


        public bool SessionDataUpdated
        {
            get => sessionDataUpdated;
            set
            {
                sessionDataUpdated = value;
                // SessionDataChanged sets this to true after choosing a controlling video.
                OnPropertyChanged(nameof(SessionDataUpdated));
            }
        }

        #endregion

        #region Button Methods

        /// <summary>
        /// Called from the play timer's thread as well as the UI, so Dispatcher.Invoke runs the
        /// work on the UI thread and waits for it.
        /// </summary>
        public void Stop(bool saveStopPosition = true)
        {
            if (CheckAccess())
            {
                StopOnUiThread(saveStopPosition);
            }
            else
            {
                Dispatcher.Invoke(new Action(() => StopOnUiThread(saveStopPosition)));
            }
        }

        /// <summary>
        /// Each press moves through a cycle: Playing stops and saves positions; StoppedGoToLastStop
        /// jumps to lastStopPosition; StoppedGoToStart jumps to StartTime; Stopped only moves to
        /// StoppedGoToStart when away from the start.
        /// </summary>
        private void StopOnUiThread(bool saveStopPosition = true)
        {
            // With no controlling channel or no files, nothing changes, state included.
            if (videoControl.ControllingVideoChannel == null ||
                !videoControl.ControllingVideoChannel.FileNames.Any())
            {
                return;
            }

            if (PlaybackState == PlaybackStates.Playing)
            {
                StopPlayback();

                if (saveStopPosition)
                {
                    // Only when saving: the previous stop becomes the jump target and the current
                    // position becomes the new stop.
                    lastStopPosition = currentStopPosition;
                    currentStopPosition = videoControl.ControllingVideoChannel.Position;
                }

                PlaybackState = PlaybackStates.StoppedGoToLastStop;
            }
            else if (PlaybackState == PlaybackStates.StoppedGoToLastStop)
            {
                double videoCurrentPosition = videoControl.ControllingVideoChannel.Position;
                // The segment start is the last AviStartPositions entry at or before the position.
                // For starts 0, 120 and 240 and a position of 150 it is 120; with no such entry,
                // LastOrDefault gives 0.
                double startPosition = videoControl.ControllingData.AviStartPositions.LastOrDefault(t => t <= videoCurrentPosition);
                VideoPositionChanged?.Invoke(this, new VideoPositionEventArgs(lastStopPosition, startPosition, false));

                // Within 0.039 s of StartTime counts as already at the start, so the state skips
                // StoppedGoToStart. With StartTime 12.0 and position 12.03 the state becomes
                // Stopped.
                if (videoControl.ControllingVideoChannel.Position < videoControl.ControllingData.StartTime + 0.039)
                {
                    PlaybackState = PlaybackStates.Stopped;
                }
                else
                {
                    PlaybackState = PlaybackStates.StoppedGoToStart;
                }
            }
            else if (PlaybackState == PlaybackStates.StoppedGoToStart)
            {
                double videoCurrentPosition = videoControl.ControllingVideoChannel.Position;
                double startPosition = videoControl.ControllingData.AviStartPositions.LastOrDefault(t => t <= videoCurrentPosition);
                // Moves to StartTime of the controlling data.
                VideoPositionChanged?.Invoke(this, new VideoPositionEventArgs(videoControl.ControllingData.StartTime, startPosition, false));

                PlaybackState = PlaybackStates.Stopped;
            }
            else if (PlaybackState == PlaybackStates.Stopped)
            {
                // Only the icon changes; no seek happens until the next press.
                if (videoControl.ControllingVideoChannel.Position >= videoControl.ControllingData.StartTime + 0.039)
                {
                    PlaybackState = PlaybackStates.StoppedGoToStart;
                }
            }
        }

        /// <summary>
        /// Marshals to the UI thread the same way as Stop.
        /// </summary>
        public void PlayPause(bool saveStopPosition = true)
        {
            if (CheckAccess())
            {
                PlayPauseOnUiThread(saveStopPosition);
            }
            else
            {
                Dispatcher.Invoke(new Action(() => PlayPauseOnUiThread(saveStopPosition)));
            }
        }

        /// <summary>
        /// Toggles: while Playing it behaves like the first Stop press; in any stopped state it
        /// starts playback.
        /// </summary>
        private void PlayPauseOnUiThread(bool saveStopPosition = true)
        {
            if (videoControl.ControllingVideoChannel == null ||
                !videoControl.ControllingVideoChannel.FileNames.Any())
            {
                return;
            }

            if (PlaybackState == PlaybackStates.Playing)
            {
                StopPlayback();

                if (saveStopPosition)
                {
                    lastStopPosition = currentStopPosition;
                    currentStopPosition = videoControl.ControllingVideoChannel.Position;
                }

                PlaybackState = PlaybackStates.StoppedGoToLastStop;
            }
            else
            {
                if (saveStopPosition)
                {
                    // Records where playback begins, so a later Stop-Stop sequence returns here.
                    currentStopPosition = videoControl.ControllingVideoChannel.Position;
                }

                StartPlayback();
                PlaybackState = PlaybackStates.Playing;
            }
        }

        /// <summary>
        /// Zeroes both stop positions so the next Stop jumps to 0, and clears IsPlaying directly
        /// rather than through StopPlayback.
        /// </summary>
        public void ResetPosition()
        {
            currentStopPosition = 0;
            lastStopPosition = 0;

            appSettings.IsPlaying = false;
            PlaybackState = PlaybackStates.StoppedGoToLastStop;
        }

        /// <summary>
        /// Only raises the event; subscribers decide how far to move.
        /// </summary>
        public void MoveBackward()
        {
            MoveBackwardRequested?.Invoke(this, EventArgs.Empty);
        }

        public void MoveForward()
        {
            MoveForwardRequested?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Goes through the setter, so the pause and resume sequence applies while playing.
        /// </summary>
        public void IncreasePlaybackSpeed()
        {
            PlaybackSpeed = PlaybackSpeed.GetNextEnumValue();
        }

        public void DecreasePlaybackSpeed()
        {
            PlaybackSpeed = PlaybackSpeed.GetPreviousEnumValue();
        }

        private void OnHDSpeedOverlayButtonClick(object sender, RoutedEventArgs e)
        {
            // Returns unless the sender is a ToggleButton; an indeterminate IsChecked counts as
            // off.
            if (!(sender is ToggleButton toggleButton)) { return; }

            appSettings.IsHDSpeedOverlayDisplayed = toggleButton.IsChecked ?? false;
        }


        /// <summary>
        /// Returns silently if a status change is in progress, already playing, or there is no
        /// controlling video with files.
        /// </summary>
        private void StartPlayback()
        {
            if (appSettings.IsChangingPlaybackStatus || appSettings.IsPlaying || videoControl.ControllingVideoChannel == null ||
                !videoControl.ControllingVideoChannel.FileNames.Any())
            {
                return;
            }

            // Prevent any race conditions causing this to play 2 or more times
            appSettings.IsChangingPlaybackStatus = true;

            videoControl.VideoPlayer.Play();
            // Starts the 50 ms position reports.
            playTimer.Start();
            appSettings.IsPlaying = true;

            appSettings.IsChangingPlaybackStatus = false;
        }

        /// <summary>
        /// Returns silently unless playing with a controlling video that has files.
        /// </summary>
        private void StopPlayback()
        {
            if (appSettings.IsChangingPlaybackStatus || !appSettings.IsPlaying || videoControl.ControllingVideoChannel == null ||
                !videoControl.ControllingVideoChannel.FileNames.Any())
            {
                return;
            }

            // Prevent any race conditions causing this to stop 2 or more times
            appSettings.IsChangingPlaybackStatus = true;

            // The timer is stopped first, so no tick reports a position while the player is
            // stopping.
            playTimer.Stop();
            videoControl.VideoPlayer.Stop();
            appSettings.IsPlaying = false;

            // Let everyone else in the app know the video is updated
            double endTime = videoControl.ControllingVideoChannel.Position;
            double totalDuration = videoControl.ControllingData.EndTime;
            // Clamps to the data's EndTime: a channel at 65.2 s with EndTime 64.8 reports 64.8.
            if (endTime > totalDuration) { endTime = totalDuration; }

            double startTime = videoControl.ControllingData.AviStartPositions.LastOrDefault(t => t <= endTime);

            // The flag stays set until the dispatcher reaches ContextIdle, so until then play
            // timer ticks skip reporting and StartPlayback and StopPlayback return early; the
            // final position is raised at that point.
            Dispatcher.BeginInvoke(
                new Action(
                    () =>
                    {
                        appSettings.IsChangingPlaybackStatus = false;
                        VideoPositionChanged?.Invoke(this, new VideoPositionEventArgs(endTime, startTime, false));
                    }
                ),
                DispatcherPriority.ContextIdle
            );
        }

        /// <summary>
        /// Runs on a pool thread every 50 ms once playTimer is started.
        /// </summary>
        private void OnPlayTimerTick(object sender, EventArgs e)
        {
            VideoChannel channel = videoControl.ControllingVideoChannel;
            VideoData videoData = videoControl.ControllingData;
            if (channel == null || videoData == null) { return; }

            double videoCurrentPosition = channel.Position;

            // Past EndTime, Stop is marshalled to the UI thread; with state Playing it stops and
            // saves positions.
            if (videoCurrentPosition > videoData.EndTime)
            {
                Stop();
            }
            else if (appSettings.IsPlaying && VideoPositionChanged != null && !appSettings.IsChangingPlaybackStatus)
            {
                double startTime = videoControl.ControllingData.AviStartPositions.LastOrDefault(t => t <= videoCurrentPosition);
                VideoPositionChanged(this, new VideoPositionEventArgs(videoCurrentPosition, startTime, false));
            }

            // Runs on every tick while the timer runs, whether or not reporting happened.
            if (appSettings.IsHDSpeedOverlayDisplayed)
            {
                UpdateHDSpeedOverlay();
            }
        }

        /// <summary>
        /// For each of the first MaxVideos sessions that has video file data, finds how far the
        /// cursor is between the session's start and end samples on the current x axis, derives a
        /// speed from the two speed samples, and writes it as that session's channel overlay text.
        /// </summary>
        private void UpdateHDSpeedOverlay()
        {
            if (dataInUse == null) { return; }

            int maxVideos = ((Constants)Application.Current.Resources["Constants"]).MaxVideos;
            XAxis xAxis = appSettings.GraphXAxis;

            foreach (SessionDataInformation session in dataInUse.Sessions.Take(maxVideos)
                .Where(s => s?.FileInfo?.Data.Data.AviFiles?.Files != null))
            {
                // now and old are the axis values at EndIndex and StartIndex, the range the cursor
                // position is set against.
                GetNowAndOldAxisValues(xAxis, session, out double now, out double old);

                double endSpeed = Helper.GetValueAsDouble(session.FileInfo.Data.Data.SpeedKilometresPerHour, session.EndIndex);
                double startSpeed = Helper.GetValueAsDouble(session.FileInfo.Data.Data.SpeedKilometresPerHour, session.StartIndex);
                double speed = Melmevo.Core.Maths.FindExactValue(now, old, session.CursorPos, endSpeed, startSpeed);

                // Looks up the channel by SessionNumber, so Data needs an entry for every session
                // number in use.
                VideoChannel channel = videoControl.Data[session.SessionNumber].VideoChannel;

                channel.TextOverlayText = GetSpeedString(speed);
                if (channel.TextOverlayText == null)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// For each session with video file data, turns the cursor into a video time and queues a
        /// seek to it, also refreshing the overlay text. Nothing happens for any session while a
        /// position is stored by StoreControllingVideoPosition.
        /// </summary>
        public override void GraphCursorChanged(DataInUse data, bool scrubbing)
        {
            if (appSettings == null) { return; }

            int maxVideos = ((Constants)Application.Current.Resources["Constants"]).MaxVideos;
            XAxis xAxis = appSettings.GraphXAxis;

            foreach (SessionDataInformation session in data.Sessions.Take(maxVideos)
                .Where(s => s?.FileInfo?.Data.Data.AviFiles?.Files != null))
            {
                AviDetails aviFiles = session.FileInfo.Data.Data.AviFiles;
                // The 1e-3 factor reads sync times as milliseconds: 12345 becomes 12.345 s;
                // negative results clamp to 0.
                double startTime = 1e-3 * (int)aviFiles.SyncTime[session.StartIndex];
                if (startTime < 0) { startTime = 0; }
                double endTime = 1e-3 * (int)aviFiles.SyncTime[session.EndIndex];
                if (endTime < 0) { endTime = 0; }

                int startAviFileIndex = (int)aviFiles.FileIndex[session.StartIndex];
                int endAviFileIndex = (int)aviFiles.FileIndex[session.EndIndex];

                GetNowAndOldAxisValues(xAxis, session, out double now, out double old);

                // When both samples fall in the same video file, the sync time follows the cursor
                // between them; across a file boundary the start sample's time is used.
                double syncTime = startAviFileIndex == endAviFileIndex
                    ? Melmevo.Core.Maths.FindExactValue(now, old, session.CursorPos, endTime, startTime)
                    : startTime;

                FileData file = session.FileInfo;
                double newTime = 0;

                // With no file indexes or start positions, newTime stays 0.
                if (file.AviFileIndexes != null && file.AviFileStartPositions.Any())
                {
                    // Counts the file indexes below the end sample's file index. With indexes 0, 1
                    // and 2 and an end file index of 2 the count is 2; with start positions 0, 300
                    // and 600 and a sync time of 12.5, newTime becomes 612.5. ElementAt throws if
                    // there are fewer start positions than index plus one.
                    int index = file.AviFileIndexes.Aggregate(0, (i, fileIndex) => fileIndex < endAviFileIndex ? i + 1 : i);

                    newTime = file.AviFileStartPositions.ElementAt(index) + syncTime;
                    if (newTime < 0) { newTime = 0; }
                }

                if (double.IsNaN(storedVideoPosition))
                {
                    VideoChannel channel = videoControl.Data[session.SessionNumber].VideoChannel;

                    // Set the time/speed overlay text
                    double endSpeed = Helper.GetValueAsDouble(session.FileInfo.Data.Data.SpeedKilometresPerHour, session.EndIndex);
                    double startSpeed = Helper.GetValueAsDouble(session.FileInfo.Data.Data.SpeedKilometresPerHour, session.StartIndex);

                    double speed = Melmevo.Core.Maths.FindExactValue(now, old, session.CursorPos, endSpeed, startSpeed);

                    channel.TextOverlayText = GetSpeedString(speed);
                    if (channel.TextOverlayText == null)
                    {
                        return;
                    }

                    // Falls back to 25 frames per second when the channel has no video properties.
                    double framerate = channel.VideoProperties != null
                        ? (double)channel.VideoProperties.FramerateNum / (double)channel.VideoProperties.FramerateDenom
                        : 25.0;
                    // Half a frame: at 25 fps this is 0.02 s, so a target of 30.0 gives the range
                    // 29.98 to 30.02.
                    double sampleWindow = 0.5 / framerate;

                    Range<double> range = new Range<double>(newTime - sampleWindow, newTime + sampleWindow);
                    // If the channel already sits within that half frame, it is first moved 0.04 s
                    // away on a task under its lock, and the queued seek below then brings it to
                    // newTime.
                    if(range.Contains(channel.Position))
                    {
                        Task.Factory.StartNew(() =>
                        {
                            try
                            {
                                using (videoControl.ChannelLocks[channel].Lock())
                                {
                                    // Moves back from the target, or forward when the target is 1
                                    // s or less: a target of 0.5 goes to 0.54.
                                    channel.Seek(newTime > 1 ? newTime - 0.04 : newTime + 0.04, SeekMode.Accurate);
                                    channel.Expose();
                                }
                            }
                            catch (LockTimeoutException ex) { Logger.LogException(ex); }
                        });
                    }

                    // Replaces any earlier pending target for this channel; the seek worker
                    // performs it.
                    QueueChannelSeek(channel, newTime, SeekMode.Accurate);
                }
            }
        }


        /// <summary>
        /// Reads the axis value at the end sample into now and at the start sample into old:
        /// elapsed seconds, metres, or the position compare index of the session's channel data.
        /// Any other axis value throws.
        /// </summary>
        private static void GetNowAndOldAxisValues(XAxis xAxis, SessionDataInformation session, out double now, out double old)
        {
            now = 0;
            old = 0;
            switch (xAxis)
            {
                case XAxis.Time:
                    ExtraCalculatedData extraCalculatedData = session.FileInfo.Calculated;
                    now = extraCalculatedData.ElapsedTimeSeconds[session.EndIndex];
                    old = extraCalculatedData.ElapsedTimeSeconds[session.StartIndex];
                    break;
                case XAxis.Distance:
                    extraCalculatedData = session.FileInfo.Calculated;
                    now = extraCalculatedData.DistanceMetres[session.EndIndex];
                    old = extraCalculatedData.DistanceMetres[session.StartIndex];
                    break;
                case XAxis.Position:
                    ChannelSpecificData[] data = session.FileInfo.ChannelSpecificData;
                    now = data[session.SessionNumber].LatLongPositionCompareIndex[session.EndIndex];
                    old = data[session.SessionNumber].LatLongPositionCompareIndex[session.StartIndex];
                    break;
                default:
                    throw new Exception("Unhandled GraphXAxis type, VideoWindow.cs");
            }
        }

        /// <summary>
        /// Any unit other than MilesPerHour is shown in km/h.
        /// </summary>
        private string GetSpeedString(double speed)
        {
            if (appSettings.SpeedUnits != SpeedUnit.MilesPerHour)
            {
                // Round to 2 dp, then floor to whole number
                return $"{Math.Floor(Math.Round(100.0 * speed) * 0.01):F0} km/h";
            }
            else
            {
                // Convert to mph
                double mph = speed * SpeedConstants.KilometresPerHourToMilesPerHour;

                // Round to 2 dp, then floor to whole number
                return $"{Math.Floor(Math.Round(100.0 * mph) * 0.01):F0} mph";
            }
        }

        /// <summary>
        /// Under the lock, stores or replaces this channel's target. With ShowWholeSessions on,
        /// each other channel with a known positive duration shorter than the target is sent to two
        /// frames plus 0.01 s before its end: a 60 s channel at 25 fps gets 60 - 0.08 - 0.01 =
        /// 59.91.
        /// </summary>
        private void QueueChannelSeek(VideoChannel channel, double position, SeekMode mode)
        {
            using (channelSeekTableLock.Lock())
            {
                if (channelSeekTable.ContainsKey(channel))
                {
                    channelSeekTable[channel] = new Tuple<double, SeekMode>(position, mode);
                }
                else
                {
                    channelSeekTable.Add(channel, new Tuple<double, SeekMode>(position, mode));
                }

                if(appSettings.ShowWholeSessions)
                {
                    foreach(VideoChannel otherChannel
                     in VideoPlayer.Channels.Where(c => c != channel && c.HasDuration && c.Duration > 0 && position > c.Duration))
                    {
                        double framerate = otherChannel.VideoProperties != null
                            ? (double)otherChannel.VideoProperties.FramerateNum / (double)otherChannel.VideoProperties.FramerateDenom
                            : 25.0;
                        double lastFramePosition = otherChannel.Duration - 2 * (1.0 / framerate) - 0.01;
                        if (channelSeekTable.ContainsKey(otherChannel))
                        {
                            channelSeekTable[otherChannel] = new Tuple<double, SeekMode>(lastFramePosition, mode);
                        }
                        else
                        {
                            channelSeekTable.Add(otherChannel, new Tuple<double, SeekMode>(lastFramePosition, mode));
                        }
                    }
                }
            }
            // Signalled after the lock is released, so the woken worker can take the lock.
            seekEvent.Set();
        }

        /// <summary>
        /// Runs on a BackgroundWorker thread for the window's lifetime: each wake takes a snapshot
        /// of the table and starts seek tasks for entries that can run, keeping or dropping the
        /// rest.
        /// </summary>
        private void OnSeekWorkerDoWork(object sender, DoWorkEventArgs e)
        {
            Thread.CurrentThread.Name = "Video Seek Thread";

            // Blocks until both initialisation events are set; Dispose also sets them.
            WaitHandle.WaitAll(new[] { videoPlayerInitializedEvent, videoPlayerChannelsInitializedEvent });

            while (!disposedValue)
            {
                // Blocks until QueueChannelSeek, the loop itself or Dispose signals.
                seekEvent.WaitOne();
                // While data is loading, the pass is skipped and entries stay queued until the
                // next signal.
                if (!disposedValue && mainWindow.LoadingData == 0)
                {
                    using (channelSeekTableLock.Lock())
                    {
                        // Iterates a copy because entries are removed inside the loop, which would
                        // break enumeration of the dictionary itself.
                        foreach (KeyValuePair<VideoChannel, Tuple<double, SeekMode>> seekInfo in channelSeekTable.ToArray())
                        {
                            VideoChannel channel = seekInfo.Key;

                            // A stopped channel that has never sought or played is first sent to
                            // its last frame; its entry stays in the table, so the queued target
                            // is tried again on a later pass.
                            if (channel.IsStopped && !channel.HasEverSoughtOrPlayed)
                            {

                                Task.Factory.StartNew(() =>
                                {
                                    try
                                    {
                                        // Each seek task takes the channel's own lock, so seeks
                                        // from here and from GraphCursorChanged on one channel do
                                        // not run together.
                                        using (videoControl.ChannelLocks[channel].Lock())
                                        {
                                            channel.Seek(VideoChannel.MaxDuration, SeekMode.LastFrame);
                                            channel.Expose();
                                        }
                                    }
                                    catch (LockTimeoutException ex) { Logger.LogException(ex); }
                                });
                                continue;
                            }

                            if (channel.IsStopped || channel.IsPlaying)
                            {
                                if (channel.HasEverSoughtOrPlayed)
                                {
                                    // Locals declared inside the loop, so each task captures its
                                    // own position and channel.
                                    double position = seekInfo.Value.Item1;
                                    SeekMode mode = SeekMode.Accurate;

                                    Task.Factory.StartNew(() =>
                                    {
                                        try
                                        {
                                            using (videoControl.ChannelLocks[channel].Lock())
                                            {
                                                channel.Seek(position, mode);
                                                channel.Expose();
                                            }
                                        }
                                        catch (LockTimeoutException ex) { Logger.LogException(ex); }
                                    });
                                    // Removed as soon as the task is started, not when it
                                    // finishes.
                                    channelSeekTable.Remove(channel);
                                    continue;
                                }
                            }


                            // Entries for channels not ready, or with a known zero duration, are
                            // dropped; entries for any other state stay for the next pass.
                            if (!channel.IsReady || (channel.HasDuration && channel.Duration == 0.0))
                            {
                                channelSeekTable.Remove(channel);
                            }
                        }

                        // If we still have something left to seek, then notify the thread to do it again
                        if (channelSeekTable.Any())
                        {
                            // Re-signals so leftover entries are tried again after the 100 ms
                            // sleep below.
                            seekEvent.Set();
                        }
                    }
                }

                // Limits the loop to about ten passes a second.
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Saves the controlling channel's position and its segment start; until
        /// RestoreControllingVideoPosition clears them, GraphCursorChanged does nothing.
        /// </summary>
        public void StoreControllingVideoPosition()
        {
            if (videoControl.ControllingVideoChannel == null ||
                !videoControl.ControllingVideoChannel.FileNames.Any())
            {
                return;
            }

            storedVideoPosition = videoControl.ControllingVideoChannel.Position;
            // Same segment lookup as elsewhere: with starts 0 and 120 and a position of 130, this
            // stores 120.
            storedVideoStartPosition = videoControl.ControllingData.AviStartPositions.LastOrDefault(t => t <= storedVideoPosition);
        }

        /// <summary>
        /// Does nothing unless a position and start are both stored and there is a controlling
        /// video with files.
        /// </summary>
        public void RestoreControllingVideoPosition()
        {
            if (videoControl.ControllingVideoChannel == null ||
                !videoControl.ControllingVideoChannel.FileNames.Any() ||
                double.IsNaN(storedVideoPosition) ||
                double.IsNaN(storedVideoStartPosition))
            {
                return;
            }

            double videoCurrentPosition = storedVideoPosition;
            double startPosition = storedVideoStartPosition;

            // Cleared before the event is raised, so any GraphCursorChanged call from then on
            // seeks again.
            storedVideoPosition = double.NaN;
            storedVideoStartPosition = double.NaN;

            VideoPositionChanged?.Invoke(this, new VideoPositionEventArgs(videoCurrentPosition, startPosition, false));
        }

        public void ExposeAll()
        {
            videoControl.VideoPlayer.ExposeAll();
        }

        #endregion

        /// <summary>
        /// Reacts to four setting names: layout changes requeue seeks, IsPlaying dims the move
        /// buttons, and overlay or unit changes refresh the channel overlays.
        /// </summary>
        private void OnApplicationSettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only this name is compared ignoring case; the others need an exact match.
            if (e.PropertyName.Equals(nameof(appSettings.CurrentLayout), StringComparison.InvariantCultureIgnoreCase))
            {
                for (int i = 0; i < VideoPlayer.Channels.Count(); i++)
                {
                    VideoChannel channel = VideoPlayer.Channels.ElementAt(i);

                    if (!channel.HasDuration) { continue; }

                    // Seek to 2 frames past last frame and 1 sample,
                    // then back as far as we can go, then to last frame in which we can see motion.
                    // Forces all channels in movie to seek to correct position depending on whether
                    // we are doing standard view or whole session movies.
                    double currentPosition = channel.Position;

                    // Each QueueChannelSeek replaces the channel's pending entry, so which of
                    // these targets the worker sees depends on when it wakes; the call queued at
                    // Render priority leaves currentPosition as the last target.
                    QueueChannelSeek(channel, -1000, SeekMode.Accurate);
                    QueueChannelSeek(channel, VideoChannel.MaxDuration, SeekMode.Accurate);

                    Dispatcher.BeginInvoke(
                        new Action(() =>
                        {
                            QueueChannelSeek(channel, currentPosition, SeekMode.Accurate);
                        }),
                        DispatcherPriority.Render
                    );

                }
            }

            if (e.PropertyName == nameof(appSettings.IsPlaying))
            {
                // The buttons stay clickable while playing; they are only dimmed to a quarter
                // opacity.
                moveBackwardButton.Opacity = appSettings.IsPlaying ? 0.25 : 1.0;
                moveForwardButton.Opacity = appSettings.IsPlaying ? 0.25 : 1.0;
            }

            if (e.PropertyName == nameof(appSettings.IsHDSpeedOverlayDisplayed) || e.PropertyName == nameof(appSettings.SpeedUnits))
            {
                hdSpeedOverlayButton.IsChecked = appSettings.IsHDSpeedOverlayDisplayed;

                for (int i = 0; i < VideoPlayer.Channels.Count(); i++)
                {
                    VideoChannel channel = VideoPlayer.Channels.ElementAt(i);
                    // Pairs channels and Data by position, so Data needs at least as many entries
                    // as there are channels.
                    VideoData videoData = videoControl.Data[i];

                    // Overlays are on only when the setting is on and the first file path has an
                    // MP4 extension in any letter case: "lap1.mp4" gives ".MP4" and qualifies,
                    // ".avi" does not.
                    channel.IsTextOverlayEnabled = appSettings.IsHDSpeedOverlayDisplayed && videoData.AviFilePaths != null
                        && videoData.AviFilePaths.Select(Path.GetExtension).FirstOrDefault()?.ToUpperInvariant() == ".MP4";

                    // For some reason if the channel is stopped we need to perform a pretty hacky
                    // work around hack
                    if (!channel.IsPlaying && e.PropertyName == nameof(appSettings.SpeedUnits) && channel.FileDurations.Any())
                    {
                        double position = channel.Position;
                        // Seeks 0.041 s ahead and straight back to the same position.
                        channel.Seek(position + 0.041, SeekMode.Accurate);
                        channel.Seek(position, SeekMode.Accurate);
                    }
                }

                // Runs at Loaded priority, after the channel overlay flags above are set.
                Dispatcher.BeginInvoke(new Action(UpdateHDSpeedOverlay), DispatcherPriority.Loaded);
            }
        }

        /// <summary>
        /// Stops the player, then for each session below MaxVideos colours its border and fills or
        /// clears its VideoData. The controlling video is chosen only when no session had both
        /// indices negative; the overlay setting is then replayed.
        /// </summary>
        public override void SessionDataChanged(List<SessionDataInformation> newSessionInfos, bool updateAll, Range<int> showSplitIndexRange)
        {
            // Stops the player directly, not through StopPlayback, so appSettings.IsPlaying and
            // PlaybackState are left as they are.
            videoControl.VideoPlayer.Stop();

            bool noData = false;

            int maxVideos = ((Constants)Application.Current.Resources["Constants"]).MaxVideos;
            foreach (SessionDataInformation session in newSessionInfos.Where(n => n.SessionNumber < maxVideos))
            {
                // MainGrid holds one Border per session, at the session number's index.
                var border = (Border)videoControl.MainGrid.Children[session.SessionNumber];
                border.BorderBrush = new SolidColorBrush(session.Colour);

                // Both indices negative marks the whole call as having no data, which skips
                // choosing a controlling video below.
                if (session.StartIndex < 0 && session.EndIndex < 0)
                {
                    noData = true;
                    continue;
                }

                VideoData videoData = videoControl.Data[session.SessionNumber];

                // A session with valid indices but no file clears its video and tooltip.
                if (session.FileInfo == null && session.StartIndex >= 0 && session.EndIndex >= 0)
                {
                    videoData.Clear();
                    border.ToolTip = null;
                }
                else if (session.FileInfo?.Data.Data.AviFiles != null)
                {
                    FileData file = session.FileInfo;

                    videoData.AviStartPositions = file.AviFileStartPositions;

                    videoData.AviFilePaths = file.AviFilePaths;
                    videoData.AviBaseName = file.Data.Data.AviFiles.BaseName;
                        videoData.Directory = file.Data.Details.TheFile.Directory?.FullName;

                    videoData.EndTime = (double)file.Calculated.ElapsedTimeSeconds[session.EndIndex];
                    videoData.StartTime = (double)file.Calculated.ElapsedTimeSeconds[session.StartIndex];
                    // Sync times go from milliseconds to seconds: 12345 becomes 12.345.
                    videoData.StartFrame = (int)file.Data.Data.AviFiles.SyncTime[session.StartIndex] / 1000.0;
                    videoData.EndFrame = (int)file.Data.Data.AviFiles.SyncTime[session.EndIndex] / 1000.0;

                    // Clamped after it was read, so ElapsedTimeSeconds below uses the unclamped
                    // start: a start of -0.5 and end of 60 give StartTime 0 and ElapsedTimeSeconds
                    // 60.5.
                    if (videoData.StartTime < 0)
                    {
                        videoData.StartTime = 0;
                    }
                    videoData.ElapsedTimeSeconds = (double)file.Calculated.ElapsedTimeSeconds[session.EndIndex] - (double)file.Calculated.ElapsedTimeSeconds[session.StartIndex];

                    videoData.Lap = session.Lap;
                    border.ToolTip = videoData.Lap.LongName;
                }
                else
                {
                    videoData.Clear();
                    border.ToolTip = null;
                }
            }

            if (!noData)
            {
                int controller = videoControl.SetControllingVideoAndData();

                // Raised only when every handled session had data.
                SetVideoController?.Invoke(this, new VideoControllerEventArgs(controller));
                SessionDataUpdated = true;
            }

            // Queued at Input priority so the overlay flags are set after the new video data is in
            // place.
            Dispatcher.BeginInvoke(new Action(() => OnApplicationSettingsPropertyChanged(this, new PropertyChangedEventArgs(nameof(appSettings.IsHDSpeedOverlayDisplayed)))), DispatcherPriority.Input);
        }

        public override void NoRunsDisplaying()
        {
            // Only stops position reports; the player, IsPlaying and PlaybackState are left as
            // they are.
            playTimer.Stop();
        }

        public override void FileNameChanged(FileNameChangedEventArgs e)
        {
            videoControl.FileNameChanged(e);
        }


        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                // Set before the events are signalled below, so the seek worker sees it when it
                // wakes and leaves its loop.
                disposedValue = true;

                if (disposing)
                {
                    // Dispose managed state (managed objects)
                    appSettings.PropertyChanged -= OnApplicationSettingsPropertyChanged;
                    // Removes the static event handlers, which would otherwise keep this window
                    // reachable.
                    Melmevo.WPF.Video.VideoPlayer.Initialized -= OnVideoPlayerInitialized;
                    Melmevo.WPF.Video.VideoPlayer.ChannelsInitialized -= OnVideoPlayerChannelsInitialized;
                    // Disposing a System.Timers.Timer also stops it.
                    playbackSpeedTimer?.Dispose();
                    playTimer?.Dispose();

                    // Let the seek worker out of its waits, so it sees the window is disposed and ends
                    videoPlayerInitializedEvent?.Set();
                    videoPlayerChannelsInitializedEvent?.Set();
                    seekEvent?.Set();

                    videoPlayerInitializedEvent?.Dispose();
                    videoPlayerChannelsInitializedEvent?.Dispose();
                    seekEvent?.Dispose();
                }
            }
        }

        /// <summary>
        /// Call Dispose, and suppress the destructor
        /// </summary>
        public new void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing)
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
