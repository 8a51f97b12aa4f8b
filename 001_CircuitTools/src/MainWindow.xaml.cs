/*
 * Main ribbon window that ties the graph, video, raw data, session data and track windows together
 * and loads data files into them. The constructor picks video and audio modes from command-line
 * switches, creates the child windows, subscribes to their events and starts two background
 * workers. When the window has loaded, it either loads the files named on the command line or
 * shows the startup screen. Files load one at a time: Load(path) records the recent file and
 * decides how splits are taken, LoadFileWhenInitialized reads the file on a worker task, and
 * FileLoaded adds it on the UI thread. The LoadingData flags track each stage, and cursor updates
 * stay suspended while any flag is set.
 */
namespace CircuitTools
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Configuration;
    using System.Dynamic;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Data;
    using System.Windows.Documents;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Resources;
    using System.Windows.Threading;
    using Enumeration.Localization;
    using Fluent;
    using Microsoft.Win32;
    using Melmevo.Core;
    using Melmevo.DataSource;
    using Melmevo.DataTypes;
    using Melmevo.FileRoutines;
    using Melmevo.Maths;
    using Melmevo.TrackDatabaseControls;
    using Melmevo.Utilities;
    using Melmevo.Utilities.Win;
    using Melmevo.WPF.Controls;
    using Melmevo.WPF.Utilities;
    using Melmevo.WPF.Video;

    #endregion Using Directives

    /// <summary>
    /// Main application window.
    /// </summary>
    public partial class MainWindow : RibbonWindow, INotifyPropertyChanged, IDisposable
    {
        #region Constant and Read Only Field Definitions

        /// <summary>
        /// Interval to update the cursor marks on the traces.
        /// </summary>
        private const int fastUpdateInterval = 200;

        /// <summary>
        /// Interval to update the track map.
        /// </summary>
        private const int slowUpdateInterval = 500;

        /// <summary>
        /// Settings object taken from the application resources; the constructor gives it the UI
        /// dispatcher first and subscribes to its PropertyChanged last.
        /// </summary>
        private readonly ApplicationSettings appSettings
            = ((ApplicationSettings)Application.Current.Resources["ApplicationSettings"]);

        private string restartArguments = string.Empty;
        private bool restartRequired;

        /// <summary>
        /// Set on the UI thread once the video player has initialized and its video and audio modes
        /// have been chosen.
        /// </summary>
        private readonly AutoResetEvent videoPlayerInitializedEvent = new AutoResetEvent(false);

        /// <summary>
        /// Set in OnVideoPlayerChannelsInitialized when the player's channels are ready.
        /// </summary>
        private readonly AutoResetEvent videoPlayerChannelsInitializedEvent = new AutoResetEvent(false);

        /// <summary>
        /// Gate for the background reads in LoadFileWhenInitialized. An AutoResetEvent releases one
        /// waiter per Set, so each reader sets it again after passing, which lets the next reader
        /// through too.
        /// </summary>
        private readonly AutoResetEvent loadFileWhenInitializedEvent = new AutoResetEvent(false);

        /// <summary>
        /// DB-59: Seem to have to pass thru a separate object to make sure we accept Enter key once we're back at main window.
        /// </summary>
        private readonly AutoResetEvent loadNextFileEvent = new AutoResetEvent(false);

        private readonly AutoResetEvent updateCursorPositionEvent = new AutoResetEvent(false);
        private readonly AutoResetEvent updateRibbonVideoSliderEvent = new AutoResetEvent(false);
        private readonly AutoResetEvent requestCursorPositionEvent = new AutoResetEvent(false);
        /// <summary>
        /// Set when the graph window asks for playback to stop, just before the video window is
        /// told to stop.
        /// </summary>
        private readonly AutoResetEvent stopRequestEvent = new AutoResetEvent(false);

        /// <summary>
        /// Starts true so cursor updates stay suspended until loading finishes; reads go through
        /// cursorUpdateSuspendedLock.
        /// </summary>
        private bool cursorUpdateSuspended = true;
        /// <summary>
        /// Guards cursorUpdateSuspended; the CursorUpdateSuspended getter holds it for each read.
        /// </summary>
        private readonly SyncedLock cursorUpdateSuspendedLock = new SyncedLock("CursorUpdateSuspendedLock", 5000);

        /// <summary>
        /// Full paths of data files still to load. LoadNextFile takes the first entry and removes
        /// it, so files load in the order they were added.
        /// </summary>
        private readonly List<string> filesToLoad = new List<string>();

        private DefaultFileValues defaultFiles
            = ((DefaultFileValues)Application.Current.Resources["DefaultFileValues"]);

        private ApplicationFileData appFileData
            = ((ApplicationFileData)Application.Current.Resources["ApplicationFileData"]);

        /// <summary>
        /// false when initial loading is complete.
        /// </summary>
        private bool isLoading = true;

        private CircuitTools.Layouts.Default defaultLayout;
        private CircuitTools.Layouts.Video videoLayout;
        private CircuitTools.Layouts.Full fullLayout;
        private CircuitTools.Layouts.Graph graphLayout;
        private CircuitTools.Layouts.VidGraph vidGraphLayout;
        private CircuitTools.Layouts.GraphOnly graphOnlyLayout;
        private CircuitTools.Layouts.Session sessionLayout;
        private CircuitTools.Layouts.Track trackLayout;
        private CircuitTools.Layouts.TrackVid trackVidLayout;
        private CircuitTools.Layouts.GraphMapSessionVideo graphMapSessionVideo;

        #endregion Constant and Read Only Field Definitions

        #region Normal Field Definitions

        /// <summary>
        /// Configuration that the application is running.
        /// </summary>
        private ConfigurationTypes configuration = ConfigurationTypes.Release;

        #region Window layouts and panes

        Dictionary<string, Size> paneSizes = new Dictionary<string, Size>();

        Dictionary<string, Tuple<List<GridLength>, List<GridLength>>> splitterSizes = new Dictionary<string, Tuple<List<GridLength>, List<GridLength>>>();

        private WindowLayouts? previousLayout = null;

        /// <summary>
        /// Layout requested before the video channels were ready; OnVideoPlayerChannelsInitialized
        /// applies it once and then sets it back to null.
        /// </summary>
        private WindowLayouts? initialLayout = null;

        #endregion Window layouts and panes

        #region Child windows

        private GraphWindow graphWindow;
        private VideoWindow videoWindow;
        private RawDataWindow rawDataWindow;
        private SessionDataWindow sessionDataWindow;
        private GPlotWindow gplotWindow;
        private TrackWindow trackWindow;
        private ChildWindow windowToDisplay = null;

        #endregion Child windows

        private DataInUse updateData;

        private object cursorPositionSender;
        private CursorPositionChangedEventArgs cursorPositionEventArgs;

        private bool suppressVideoPositionSliderChange;

        private int oldDisplayedLaps;

        private System.Windows.Size previousLayoutSize;
        private System.Windows.Size newLayoutSize;

        /// <summary>
        /// Set when the track split wizard has been shown, so that it is not shown again.
        /// </summary>
        private bool splitWizardShown;

        private bool stoppingPlayback;

        /// <summary>
        /// Number of zoom-out requests still pending; see QueueGraphZoomOut.
        /// </summary>
        private int queueGraphZoomOutCounter;

        private ObservableCollection<ComboBoxItem> systemFonts;

        private List<double> fontSizes;

        private long oldTimeStamp;

        private LoadingInfo loadingData;

        /// <summary>
        /// Built once in the constructor and pointing at UpdateProgressOnFileLoad.
        /// </summary>
        private readonly Action<int> progressUpdateOnUi;

        /// <summary>
        /// Prevent repeat Enter key presses from being processed too many times.
        /// </summary>
        private bool isEnterDown;

        private double videoPosition;
        private bool disposedValue;

        #endregion Normal Field Definitions

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the MainWindow class.
        /// </summary>
        public MainWindow()
        {
            // The settings object gets the UI thread's dispatcher before any other setup.
            appSettings.Dispatcher = Dispatcher.CurrentDispatcher;

            // Bindings that have no explicit source resolve against the window's own properties,
            // such as SystemFonts, FontSizes and VideoPosition.
            DataContext = this;
            IsIconVisible = false;

            // Creates the named elements used below (VideoPlayer, ribbon, tabs), so it must run
            // before any of them are touched.
            this.InitializeComponent();

            GetFonts();
            this.GetPlaybackSpeeds();

            // The mode choice is marshalled to the UI thread. Switches are matched by upper-casing
            // each argument, and index 0, the executable path, is skipped.
            VideoPlayer.Initialized += new EventHandler((s, e) => Dispatcher.Invoke(() =>
            {
                // SharpDX is the default. When several switches are given, the first match in the
                // order checked wins (-D3D, -DSHOW, -GL, -AUTOVIDEO). For example, "-gl -dshow"
                // gives DirectX.
                VideoPlayer.VideoMode = Melmevo.WPF.Video.VideoMode.SharpDX;

                if (Environment.GetCommandLineArgs().Skip(1).Any(c => c.ToUpper() == "-D3D"))
                {
                    VideoPlayer.VideoMode = Melmevo.WPF.Video.VideoMode.SharpDX;
                }
                else if (Environment.GetCommandLineArgs().Skip(1).Any(c => c.ToUpper() == "-DSHOW"))
                {
                    VideoPlayer.VideoMode = Melmevo.WPF.Video.VideoMode.DirectX;
                }
                else if (Environment.GetCommandLineArgs().Skip(1).Any(c => c.ToUpper() == "-GL"))
                {
                    VideoPlayer.VideoMode = Melmevo.WPF.Video.VideoMode.OpenGL;
                }
                else if (Environment.GetCommandLineArgs().Skip(1).Any(c => c.ToUpper() == "-AUTOVIDEO"))
                {
                    VideoPlayer.VideoMode = Melmevo.WPF.Video.VideoMode.Auto;
                }

                // Audio defaults to Auto; only -DSOUND changes it, to DirectSound.
                VideoPlayer.AudioMode = Melmevo.WPF.Video.AudioMode.Auto;

                if (Environment.GetCommandLineArgs().Skip(1).Any(c => c.ToUpper() == "-DSOUND"))
                {
                    VideoPlayer.AudioMode = Melmevo.WPF.Video.AudioMode.DirectSound;
                }
                else if (Environment.GetCommandLineArgs().Skip(1).Any(c => c.ToUpper() == "-AUTOAUDIO"))
                {
                    VideoPlayer.AudioMode = Melmevo.WPF.Video.AudioMode.Auto;
                }

                // Audio is turned off by -NOAUDIO or by holding left Shift while the player
                // initializes.
                if (Environment.GetCommandLineArgs().Skip(1).Any(c => c.ToUpper() == "-NOAUDIO") || Extensions.IsDownAsync(Key.LeftShift))
                {
                    VideoPlayer.IsAudioEnabled = false;
                }

                // Video is turned off by -NOVIDEO or by holding right Shift.
                if (Environment.GetCommandLineArgs().Skip(1).Any(c => c.ToUpper() == "-NOVIDEO") || Extensions.IsDownAsync(Key.RightShift))
                {
                    VideoPlayer.IsVideoEnabled = false;
                }

                // Releases whatever is waiting for the player to finish initializing.
                this.videoPlayerInitializedEvent.Set();
            }));

            VideoPlayer.ChannelsInitialized += this.OnVideoPlayerChannelsInitialized;

            // Only arguments that name existing VBO or DBN files are queued, as full paths; any
            // other argument is ignored here. A non-empty queue makes OnMainWindowLoaded skip the
            // startup screen.
            this.filesToLoad.AddRange
            (
                Environment.GetCommandLineArgs().Skip(1).Where
                (
                    p => File.Exists(p) && ((Helper.GetFileFormat(p) == FileFormat.VBO) || (Helper.GetFileFormat(p) == FileFormat.DBN))
                ).Select(Path.GetFullPath)
            );

            // Don't want to show release in the title
            if (this.Configuration != ConfigurationTypes.Release)
            {
                // Non-release configurations append their localized name to the title.
                this.Title = this.Title + " - " + ResourceEnumConverter.ConvertToString(this.Configuration);
            }

            this.ribbon.ShowQuickAccessToolBarAboveRibbon = appSettings.RibbonShowQuickAccessToolbarOnTop;
            this.ribbon.IsMinimized = appSettings.RibbonIsMinimised;

            Progress.Window = this;

            // First-run defaults of kph, metres and g. UnitsSet then stops these from overwriting
            // the user's later choices.
            if (!appSettings.UnitsSet)
            {
                appSettings.SpeedUnits = SpeedUnit.Kph;
                appSettings.DistanceUnits = DistanceUnit.Metres;
                appSettings.AccelerationUnits = AccelerationUnit.G;
                appSettings.UnitsSet = true;
            }

            this.graphWindow = new GraphWindow(this.GraphTab);
            this.graphWindow.CursorPositionChanged += this.OnGraphCursorPositionChanged;
            this.graphWindow.GraphLimitsChanged += this.OnGraphLimitsChanged;
            // Acts only while playing and when no stop is already in progress; the
            // stoppingPlayback flag keeps repeated requests from stopping twice.
            this.graphWindow.StopPlaybackRequested += (o, e) =>
            {
                if ((this.stoppingPlayback == false) && appSettings.IsPlaying)
                {
                    this.stoppingPlayback = true;
                    this.stopRequestEvent.Set();
                    this.videoWindow.Stop(true);
                }
            };
            // Assigned through the property so that PropertyChanged("VideoWindow") is raised.
            this.VideoWindow = new VideoWindow(this.VideoTab);
            // Keeps the ribbon's playback-speed selection in step whenever the video window
            // changes speed.
            this.videoWindow.PropertyChanged += (s, e) =>
                {
                    if (e.PropertyName == "PlaybackSpeed")
                    {
                        this.UpdateSelectedPlaybackSpeed(this.videoWindow.PlaybackSpeed);
                    }
                };
            this.videoWindow.SetVideoController += this.VideoWindow_SetVideoController;
            this.videoWindow.VideoPositionChanged += this.OnVideoPositionChanged;
            // Requests from the video window to step back or forward page the graph up or down.
            this.videoWindow.MoveBackwardRequested += (s, e) => this.graphWindow.ChartScroll(ChartScrollDirections.PageUp, ModifierKeys.None);
            this.videoWindow.MoveForwardRequested += (s, e) => this.graphWindow.ChartScroll(ChartScrollDirections.PageDown, ModifierKeys.None);

            // One-way binding copies the video window's PlaybackState into this window's
            // PlaybackStateProperty.
            Binding playbackStateBinding = new Binding("PlaybackState")
            {
                Mode = BindingMode.OneWay,
                Source = this.videoWindow,
            };
            this.SetBinding(PlaybackStateProperty, playbackStateBinding);
            // After a move, the video surfaces are re-exposed and focus goes back to the graph
            // window at Background priority, after pending input and rendering.
            this.LocationChanged += (s, e) =>
            {
                this.videoWindow.ExposeAll();
                this.Dispatcher.BeginInvoke(new Action(this.ResetRibbonFocusToGraphWindow), DispatcherPriority.Background);
            };

            // Initial sync of the ribbon's speed with the video window.
            this.UpdateSelectedPlaybackSpeed(this.videoWindow.PlaybackSpeed);

            this.rawDataWindow = new RawDataWindow(this.RawDataTab);
            this.rawDataWindow.rawDataControl.ChannelsUpdated += this.RawDataControl_ChannelsUpdated;
            this.sessionDataWindow = new SessionDataWindow(this.SessionDataTab);
            this.sessionDataWindow.AddEvents(SessionDataWindow_SessionDataChanged, SessionDataWindow_RunsUpdated, SessionDataWindow_ChannelsDataChanged, SessionDataWindow_LoadingFinished);

            this.trackWindow = new TrackWindow(this.TrackTab);
            this.trackWindow.MoveGraphCursor += this.ChildWindow_MoveGraphCursor;

            // BackgroundWorker runs DoWork on a thread-pool thread, so both update handlers must
            // reach UI elements through the dispatcher.
            BackgroundWorker fastUpdateWorker = new BackgroundWorker();
            fastUpdateWorker.DoWork += this.OnFastUpdateWorkerDoWork;
            fastUpdateWorker.RunWorkerAsync();

            BackgroundWorker slowUpdateWorker = new BackgroundWorker();
            slowUpdateWorker.DoWork += this.OnSlowUpdateWorkerDoWork;
            slowUpdateWorker.RunWorkerAsync();

            this.progressUpdateOnUi = new Action<int>(this.UpdateProgressOnFileLoad);

            this.AutoSelectRibbonTabOnMouseEnter(null);
            this.PreviewMouseWheel += OnPreviewMouseWheel;

            // Every child window except the graph window gets a mouse-up hook.
            foreach (ChildWindow childWindow in from ChildWindow c in appSettings.ChildWindows where c != graphWindow select c)
            {
                childWindow.PreviewMouseUp += (s, e) =>
                {
                    // Clicks in the track window keep their focus.
                    if (s is TrackWindow)
                    {
                        return;
                    }

                    DependencyObject visual;
                    bool isInFocusScope = false;
                    // Walks up the visual tree from the clicked element to this window, stopping
                    // at the first element that is a focus scope.
                    for (visual = e.OriginalSource as Visual; visual != null && visual != this; visual = VisualTreeHelper.GetParent(visual) as Visual)
                        if ((bool)visual.GetValue(FocusManager.IsFocusScopeProperty))
                        {
                            isInFocusScope = true;
                            break;
                        }

                    // Only clicks outside any focus scope send focus back to the graph window, at
                    // ApplicationIdle so the click finishes processing first.
                    if (isInFocusScope == false)
                        this.Dispatcher.BeginInvoke(new Action(() => this.ResetRibbonFocusToGraphWindow()), DispatcherPriority.ApplicationIdle);
                };
            }

            // Hook in circuit selection.
            if (this.RibbonTrackDatabaseControl.CircuitSelectionEvent == null)
            {
                // Attached only while the control has no handler, so the circuit handler is never
                // added twice.
                this.RibbonTrackDatabaseControl.CircuitSelectionEvent += (o, e) =>
                {
                    this.ChangeCircuitOnTheFly(e);
                };
            }

            // Settings changes are observed only after all child windows exist.
            appSettings.PropertyChanged += this.OnApplicationSettingsPropertyChanged;
        }

        #endregion Constructors

        #region Events

        private void OnMainWindowLoaded(object sender, RoutedEventArgs e)
        {
            // The setting is converted to text and parsed, so any value that reads "True" turns on
            // test mode, which marks startup as programmatic.
            if (bool.TryParse(Properties.Settings.Default.TestModeActive.ToString(), out bool isTestMode) && isTestMode)
            {
                Application.Current.Properties.Add("StartupMode", "Programmatic");
            }

            // Hidden while the startup screen is shown and the saved size is applied; made visible
            // at the end.
            this.Visibility = Visibility.Hidden;
            if (this.filesToLoad.Any())
            {
                // Files from the command line load at ContextIdle priority, after the window has
                // finished loading.
                this.Dispatcher.BeginInvoke(new Action(this.LoadNextFile), DispatcherPriority.ContextIdle);
            }
            else
            {
                StartupScreenAction startupAction;
                Uri selectedFileUri = null;
                // Programmatic startup closes with no action and enters test mode instead of
                // showing the startup screen.
                if (Application.Current.Properties.Contains("StartupMode") && Equals(Application.Current.Properties["StartupMode"], "Programmatic"))
                {
                    startupAction = StartupScreenAction.Close;
                    this.EnterTestMode();
                }
                else
                {
                    // Modal startup screen owned by this window; its Action and chosen file decide
                    // what happens next.
                    StartupScreen screen = new StartupScreen(this.Configuration) { Owner = this };
                    screen.ShowDialog();
                    startupAction = screen.Action;
                    if (screen.FileURI != null)
                    {
                        selectedFileUri = new Uri(screen.FileURI.LocalPath);
                    }
                    screen = null;
                }

                // The Initializing status pushed here is popped in
                // OnVideoPlayerChannelsInitialized.
                if (VideoPlayer.IsInitialized == false || VideoPlayer.AreChannelsInitialized == false)
                {
                    Progress.PushStatus((string)Application.Current.Resources["Initializing"], true);
                }

                switch (startupAction)
                {
                    case StartupScreenAction.Close:
                        break;

                    case StartupScreenAction.FileTransfer:
                        this.TransferFiles();
                        break;

                    case StartupScreenAction.LoadFiles:
                        this.OnLoad(null, null);
                        break;

                    case StartupScreenAction.OpenRecentFile:
                        // The selected path is added to the recent list, and then the entry at the
                        // head of that list is loaded.
                        this.defaultFiles.AddNewRecentFile(selectedFileUri?.LocalPath);
                        this.Load(this.defaultFiles.RecentFilesList[0].FullName);
                        break;

                    case StartupScreenAction.QuickStartVideo:
                        this.OpenQuickStartVideo();
                        break;

                    case StartupScreenAction.SoftwareGuide:
                        this.OpenSoftwareGuide();
                        break;
                }
            }
            WindowSizeAndLocation windowSizesAndLocations = (WindowSizeAndLocation)Application.Current.Resources["WindowSizesAndLocations"];
            // Upgrade runs only while CallUpgrade is set, and the flag is cleared afterwards.
            if (windowSizesAndLocations.CallUpgrade)
            {
                windowSizesAndLocations.Upgrade();
                windowSizesAndLocations.CallUpgrade = false;
            }
            if (windowSizesAndLocations.ApplicationSaved)
            {
                double width = windowSizesAndLocations.ApplicationSize.Width;
                double height = windowSizesAndLocations.ApplicationSize.Height;
                // The saved size is clamped to the virtual screen, which spans all monitors. For
                // example, a saved width of 4000 on a virtual width of 3840 gives 3840. Only the
                // size is restored here.
                this.Width = width <= SystemParameters.VirtualScreenWidth ? width : SystemParameters.VirtualScreenWidth;
                this.Height = height <= SystemParameters.VirtualScreenHeight ? height : SystemParameters.VirtualScreenHeight;
            }

            // Show the window.
            this.Visibility = Visibility.Visible;
        }

        private void OnVideoPlayerChannelsInitialized(object sender, EventArgs e)
        {
            // Releases anything waiting for the channels.
            this.videoPlayerChannelsInitializedEvent.Set();

            // Add handlers to each channel
            foreach (VideoChannel channel in this.videoWindow.VideoPlayer.Channels)
            {
                channel.IsFullScreenChanged += new EventHandler(this.OnChannelIsFullScreenChanged);
            }

            // Unsubscribes so this runs only once. Delegate removal matches on target and method,
            // so the new delegate removes the one added in the constructor.
            VideoPlayer.ChannelsInitialized -= new EventHandler(this.OnVideoPlayerChannelsInitialized);

            Progress.PopStatus((string)Application.Current.Resources["Initializing"]);

            // A layout chosen before the channels were ready is applied now and then cleared; the
            // windows are arranged and the window is made opaque.
            if (this.initialLayout != null)
            {
                // DB-127: Only set layout after video channels have been initialised to a known orientation.
                appSettings.CurrentLayout = this.initialLayout.Value;
                this.initialLayout = null;

                this.OnArrangeWindows(this, null);
                this.Opacity = 1;
            }
        }

        private void OnChannelIsFullScreenChanged(object sender, EventArgs e)
        {
            VideoChannel channel = sender as VideoChannel;
            if ((channel != null) &&
                channel.IsFullScreen &&
                (channel.FullScreenVideoScreen != null))
            {
                VideoScreen screen = channel.FullScreenVideoScreen;
                // Full-screen video lives in its own window, found by walking up from the screen.
                // Its key events are forwarded to the same playback shortcut handlers the main
                // window uses.
                if (screen?.FindVisualParent<Window>() is Window fullScreenWindow)
                {
                    if (channel.IsFullScreen)
                    {
                        fullScreenWindow.KeyDown += new KeyEventHandler(this.OnFullScreenVideoScreenKeyDown);
                        fullScreenWindow.KeyUp += new KeyEventHandler(this.OnFullScreenVideoScreenKeyUp);
                    }
                    else
                    {
                        fullScreenWindow.KeyDown -= new KeyEventHandler(this.OnFullScreenVideoScreenKeyDown);
                        fullScreenWindow.KeyUp -= new KeyEventHandler(this.OnFullScreenVideoScreenKeyUp);
                    }
                }
            }
        }

        private void OnFullScreenVideoScreenKeyDown(object sender, KeyEventArgs e)
        {
            this.ProcessKeyDownPlaybackShortcuts(e);
        }

        private void OnFullScreenVideoScreenKeyUp(object sender, KeyEventArgs e)
        {
            this.ProcessKeyUpPlaybackShortcuts(e);
        }

        #endregion Events

        #region Properties

        [Browsable(false)]
        [Category("Common")]
        [Description("Playback state: Stopped, Playing, etc.")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public PlaybackStates PlaybackState
        {
            get
            {
                // Reads the video window's state on the UI thread through Dispatcher.Invoke, so
                // the getter can be called from worker threads; Stopped is only the initial value.
                PlaybackStates currentState = PlaybackStates.Stopped;
                Application.Current.Dispatcher.Invoke(() =>
                {
                    currentState = this.VideoWindow.PlaybackState;
                });
                return currentState;
            }

            set
            {
                // Writes the dependency property, which the binding in the constructor normally
                // supplies.
                this.SetValue(MainWindow.PlaybackStateProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets configuration that the application is running.
        /// </summary>
        public ConfigurationTypes Configuration
        {
            get
            {
                return this.configuration;
            }

            private set
            {
                this.configuration = value;
            }
        }

        public ObservableCollection<ComboBoxItem> SystemFonts
        {
            get
            {
                return this.systemFonts;
            }

            set
            {
                this.systemFonts = value;
                this.OnPropertyChanged("SystemFonts");
            }
        }

        public List<double> FontSizes
        {
            get
            {
                return this.fontSizes;
            }

            set
            {
                this.fontSizes = value;
                this.OnPropertyChanged("FontSizes");
            }
        }

        public LoadingInfo LoadingData
        {
            get
            {
                return this.loadingData;
            }

            private set
            {
                // LoadingData is a set of flags. Setting the same value returns early without
                // notifying. Every |= or &= elsewhere goes through this setter, so each change
                // re-runs the logic below.
                if (this.loadingData == value)
                {
                    return;
                }
                this.loadingData = value;
                // When no flag is left, cursor updates resume and IsLoading clears. Any remaining
                // flag suspends updates. For example, Loading|Calculating with Loading removed
                // still leaves Calculating, so updates stay suspended.
                if ((this.loadingData == LoadingInfo.None))
                {
                    this.ResumeCursorPositionUpdates(false);
                    if ((this.loadingData == LoadingInfo.None))
                    {
                        this.IsLoading = false;
                    }
                }
                else
                {
                    this.SuspendCursorPositionUpdates();
                    this.IsLoading = true;
                }
                this.OnPropertyChanged("LoadingData");
            }
        }

        public bool CursorUpdateSuspended
        {
            get
            {
                // Read under the lock because the flag is written when updates are suspended or
                // resumed.
                using (this.cursorUpdateSuspendedLock.Lock())
                {
                    return this.cursorUpdateSuspended;
                }
            }
        }

        public VideoWindow VideoWindow
        {
            get
            {
                return this.videoWindow;
            }

            private set
            {
                this.videoWindow = value;
                this.OnPropertyChanged("VideoWindow");
            }
        }

        /// <summary>
        /// True while we're in the process of reading files in.
        /// </summary>
        public bool IsLoading
        {
            get
            {
                return isLoading;
            }

            // Plain field with no change notification.
            set
            {
                isLoading = value;
            }
        }

        public double VideoPosition
        {
            get
            {
                return this.videoPosition;
            }

            private set
            {
                this.videoPosition = value;
                this.OnPropertyChanged("VideoPosition");
            }
        }
        #endregion Properties

        #region Functions/Method

        private void LoadNextFile()
        {
            var nextFile = this.filesToLoad.FirstOrDefault();
            if (nextFile == null)
            {
                // Runs once the queue is empty. Whole sessions are shown when no split is a lap
                // gate or no session has valid laps; for example, sector-only splits give whole
                // sessions. The setting is applied only when it changes.
                bool newShowWholeSession = appFileData.Splits.All(s => s.Type != SplitType.Lap) || !this.sessionDataWindow.sessionDataControl.Sessions.Any(s => s.HasValidLaps);
                if (newShowWholeSession != appSettings.ShowWholeSessions)
                {
                    this.ApplyShowWholeSession(newShowWholeSession);
                }

                // DB-32: only set up event handler until the first layout has been arranged.
                this.mainGrid.Children[0].IsEnabledChanged -= this.OnLayoutIsEnabledChanged;
                // Removed before being added, so the handler is attached exactly once however
                // often the queue empties.
                this.mainGrid.Children[0].IsEnabledChanged += this.OnLayoutIsEnabledChanged;

                this.QueueFocusGraphWindow();
                return;
            }
            // Removed from the queue before loading, so a failed file is not picked up again.
            this.filesToLoad.Remove(nextFile);
            this.Load(nextFile);
        }

        private void ApplyShowWholeSession(bool newShowWholeSession)
        {
            appSettings.ShowWholeSessions = newShowWholeSession;
            XAxis newXAxis = appSettings.ShowWholeSessions ? appSettings.WholeSessionGraphXAxis : appSettings.LapsGraphXAxis;

            // A position x-axis is not used for whole sessions, so it becomes Time and is stored
            // as the whole-session default.
            if (appSettings.ShowWholeSessions && (newXAxis is XAxis.Position))
            {
                appSettings.WholeSessionGraphXAxis = XAxis.Time;
                newXAxis = XAxis.Time;
            }

            // The axis and the shown runs are updated only when the axis actually changes.
            if (newXAxis != appSettings.GraphXAxis)
            {
                appSettings.GraphXAxis = newXAxis;
                this.sessionDataWindow.UpdateShowRuns();
            }

            this.sessionDataWindow.sessionDataControl.OnShowWholeSessions();
            // While anything is loading, no zoom-out is queued here.
            if (this.LoadingData == LoadingInfo.None)
            {
                this.QueueGraphZoomOut();
            }
        }


        private void Load(string filePath)
        {
            // Sets the Loading flag first, which suspends cursor updates.
            this.LoadingData |= LoadingInfo.Loading;
            this.defaultFiles.AddNewRecentFile(filePath);
            // When splits already exist, the file is loaded without its own split information;
            // otherwise its [laptiming] section is read first and ReadLapTimingFileSectionComplete
            // chooses the path.
            if (this.appFileData.Splits.Count > 0)
            {
                this.LoadFileWhenInitialized(filePath, UseFileSplitInformation.No);
            }
            else
            {
                MelmevoDataFile.ReadFileSection(filePath, "[laptiming]", this.ReadLapTimingFileSectionComplete);
            }
        }
        /// <summary>
        /// Loads the specified file, converting it if required.
        /// </summary>
        /// <param name="fileName">File to load.</param>
        /// <param name="loading">Initial loading information.</param>
        private void OnLoad(string fileName, UseFileSplitInformation useSplitInformation, LoadingInfo loading)
        {
            // Adds the given flags to the existing ones rather than replacing them.
            this.LoadingData |= loading;
            this.LoadFileWhenInitialized(fileName, useSplitInformation);
        }

        /// <summary>
        /// Asks for data files, with a preview of the selected one beside the list, and loads them.
        /// </summary>
        private void Load()
        {
            WpfCustomFileDialog.OpenFileDialog<FileInfoPanel> dialog = new WpfCustomFileDialog.OpenFileDialog<FileInfoPanel>
            {
                Filter = (string)Application.Current.Resources["VBOFileFilter"],
                InitialDirectory = this.defaultFiles.CustomOpenDialogDirectory,
                Multiselect = true
            };
            if (dialog.ShowDialog(this) == true)
            {
                // Remembers the folder of the first chosen file for the next dialog.
                this.defaultFiles.CustomOpenDialogDirectory = Path.GetDirectoryName(dialog.FileNames[0]);
                this.Load(dialog.FileNames.ToList());
            }
        }

        /// <summary>
        /// Loads the files one after the other.
        /// </summary>
        /// <param name="files">The data files to load.</param>
        private void Load(List<string> files)
        {
            // Files are appended to the queue, and LoadNextFile starts the first file still
            // queued.
            this.filesToLoad.AddRange(files);
            this.LoadNextFile();
        }

        /// <summary>
        /// Loads a data file with its splits when it holds timing gates, else with the start/finish wizard.
        /// </summary>
        /// <param name="e">The file's [laptiming] sections.</param>
        private void ReadLapTimingFileSectionComplete(MelmevoDataFile.ReadFileSectionCompleteEventArgs e)
        {
            // The file counts as having timing gates only if some [laptiming] line is non-blank.
            // Null or all-blank sections lead to StartFinishWizardRequired.
            if (e.FileSections != null && e.FileSections.Any(s => s.Lines.Any(l => !string.IsNullOrWhiteSpace(l))))
            {
                this.OnLoad(e.TheFile.FullName, UseFileSplitInformation.Yes, LoadingInfo.LoadingSplits);
            }
            else
            {
                this.OnLoad(e.TheFile.FullName, UseFileSplitInformation.No, LoadingInfo.StartFinishWizardRequired);
            }
        }

        /// <summary>
        /// Once the video player is ready, reads the data file and its calculated channels and adds it to the sessions.
        /// With no path, asks for a data file and takes its timing gates (Yes) or its track as the circuit outline (No).
        /// </summary>
        /// <param name="filePath">The data file, or empty to ask for one.</param>
        /// <param name="useSplitInformation">With no path, whether the chosen file gives timing gates (Yes) or the outline (No);
        /// for a data file the caller has already flagged how its splits are loaded.</param>
        private void LoadFileWhenInitialized(string filePath, UseFileSplitInformation useSplitInformation)
        {
            // With no path, a dialog asks for a file; cancelling returns without changing any
            // flags.
            if (string.IsNullOrEmpty(filePath))
            {
                OpenFileDialog dialog = new OpenFileDialog { Filter = (string)Application.Current.Resources[useSplitInformation == UseFileSplitInformation.Yes ? "SplitFileFilter" : "VBOFileFilter"] };
                if (dialog.ShowDialog(this) != true)
                {
                    return;
                }

                if (useSplitInformation == UseFileSplitInformation.Yes)
                {
                    // The status pushed here is popped, and the flag cleared, in
                    // Splfile_SplitFileStatusComplete.
                    this.LoadingData |= LoadingInfo.LoadingSplits;
                    Progress.PushStatus((string)Application.Current.Resources["LoadingSplitFile"]);
                    SplitFile.Load(dialog.FileName, this.Splfile_SplitFileStatusComplete);
                }
                else
                {
                    this.LoadingData |= LoadingInfo.LoadingTrackOutline;
                    this.trackWindow.LoadTrackOutline(dialog.FileName);
                    // The outline load runs in line, so its flag is set and cleared around the
                    // call.
                    this.LoadingData &= ~LoadingInfo.LoadingTrackOutline;
                }

                return;
            }

            // The file is read on a thread-pool task so the UI stays responsive.
            System.Threading.Tasks.Task.Run(() =>
            {
                // Waits at the gate, then re-arms it so the next reader is not blocked.
                this.loadFileWhenInitializedEvent.WaitOne();
                this.loadFileWhenInitializedEvent.Set();
                this.Dispatcher.Invoke(() => Progress.PushStatus(Path.GetFileName(filePath)));
                // Requires the lat/lon channel and asks for no extra calculated channels. Progress
                // is reported at 50 after the read and at 100 once FileData is built. Null
                // ParsedData leaves fileData null, and FileLoaded then reports an error.
                MelmevoDataFile.Load(MelmevoDataFile.RequiredChannel.LatLon, MelmevoDataFile.RequiredCalculatedChannel.None, filePath, e =>
                {
                    this.Events_ProgressChanged(this, new ProgressChangedEventArgs(50, filePath));
                    FileData fileData = null;
                    if (e.ParsedData != null)
                    {
                        fileData = new FileData { Data = e.ParsedData };
                        fileData.Calculated = new ExtraCalculatedData(e.ParsedData.CalculatedData);
                    }

                    this.Events_ProgressChanged(this, new ProgressChangedEventArgs(100, filePath));
                    // Returns to the UI thread, because FileLoaded changes flags, shared
                    // collections and windows.
                    this.Dispatcher.Invoke(() => this.FileLoaded(filePath, fileData));
                });
            });
        }

        /// <summary>
        /// Adds a read data file to the sessions, or reports that it can't be read and goes on with the next.
        /// </summary>
        private void FileLoaded(string filePath, FileData fileData)
        {
            Progress.PopStatus(Path.GetFileName(filePath));
            if (fileData == null)
            {
                // On failure every flag is cleared, not just Loading. The error is shown, and
                // loadNextFileEvent is signalled so the next queued file can follow.
                this.LoadingData = LoadingInfo.None;
                MessageBox.Show((string)Application.Current.Resources["FileFormatNotAvailable"] + Environment.NewLine + filePath, (string)Application.Current.Resources["Error"], MessageBoxButton.OK, MessageBoxImage.Error);
                this.loadNextFileEvent.Set();
                return;
            }

            // Calculating is set before Loading is cleared, so the flags never pass through None
            // and cursor updates stay suspended in between.
            this.LoadingData |= LoadingInfo.Calculating;
            this.appFileData.FileData.Add(fileData);
            // The base point is computed from the first file, or from any file while none has been
            // computed yet; later files reuse it.
            if (!Melmevo.LapTiming.BasePoint.Calculated || this.appFileData.FileData.Count == 1)
            {
                CalculateBasePoint(fileData.Data);
            }

            this.Calc_CalculationsComplete(fileData);
            this.LoadingData &= ~LoadingInfo.Loading;
        }

        /// <summary>
        /// Takes the timing gates read from a data or split file, then brings the waiting session up to date.
        /// </summary>
        private void Splfile_SplitFileStatusComplete(SplitFile.LoadCompleteEventArgs e)
        {
            // Runs through Dispatcher.Invoke so flags, status and windows are changed on the UI
            // thread.
            this.Dispatcher.Invoke(() =>
            {
                Progress.PopStatus((string)Application.Current.Resources["LoadingSplitFile"]);
                this.LoadingData &= ~LoadingInfo.LoadingSplits;
                if (e.SplitPoints != null)
                {
                    this.NewSplitsLoaded(e.SplitPoints.ToList(), false);
                }

                // A session update that was waiting for splits runs now; CAN channels are
                // refreshed only when NewFileLoaded returns true.
                if (this.LoadingData.HasFlag(LoadingInfo.UpdateSessionRequired))
                {
                    this.LoadingData &= ~LoadingInfo.UpdateSessionRequired;
                    if (this.sessionDataWindow.NewFileLoaded())
                    {
                        this.UpdateCANChannels();
                    }
                }
            });
        }

        /// <summary>
        /// Takes new timing gates and finds the laps of the loaded sessions again, with the new gates and gate width.
        /// </summary>
        /// <param name="splits">The timing gates.</param>
        /// <param name="gateWidthChanged">Whether the width of the gates has changed too.</param>
        private void NewSplitsLoaded(List<SplitPoint> splits, bool gateWidthChanged)
        {
            // The new collection is shared with Global.Instance, so both refer to the same list.
            this.appFileData.Splits = new ObservableCollection<SplitPoint>(splits);
            Global.Instance.Splits = this.appFileData.Splits;
            this.trackWindow.ClearSplits();
            // With sessions loaded, their tabs are cleared and NewFileLoaded finds the laps again
            // with the new gates.
            if (this.sessionDataWindow.sessionDataControl.Sessions.Any())
            {
                this.sessionDataWindow.sessionDataControl.ClearSessionTabs(false);
                this.sessionDataWindow.NewFileLoaded();
            }
        }

        /// <summary>
        /// Zooms the graph out fully once the pending updates are done; requests made meanwhile give one zoom.
        /// </summary>
        private void QueueGraphZoomOut()
        {
            // Each request posts a decrement at ContextIdle. For example, three calls give a
            // counter of 3, and only the third posted action reaches 0 and zooms, so the graph
            // zooms once.
            this.queueGraphZoomOutCounter++;
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (--this.queueGraphZoomOutCounter == 0)
                {
                    this.graphWindow.ChartZoom(ChartZoomDirections.Full);
                }
            }), DispatcherPriority.ContextIdle);
        }

        /// <summary>
        /// Takes the circuit picked in the track database: its name, its timing gates and its outline.
        /// </summary>
        private void ChangeCircuitOnTheFly(CircuitSelectionEventArgs e)
        {
            // Stores the circuit's country and name, replaces the splits (which re-laps the
            // sessions), removes the old outline and fills the track control for the chosen
            // circuit.
            this.appFileData.CountryName = e.Circuit.Country;
            this.appFileData.CircuitName = e.Circuit.Name;
            this.NewSplitsLoaded(e.Circuit.Splits.ToList(), false);
            this.trackWindow.RemoveTrackOutline();
            this.trackWindow.PopulateTrackControl(this.RibbonTrackDatabaseControl.Circuits, e.Circuit.Country, e.Circuit.Name);
        }

        /// <summary>
        /// Shows the comments read from a data file.
        /// </summary>
        private void File_MelmevoDataFileSectionLoaded(object sender, MelmevoDataFile.ReadFileSectionCompleteEventArgs e)
        {
            // Unsubscribes itself, so each subscription shows comments once.
            MelmevoDataFile.ReadFileSectionComplete -= this.File_MelmevoDataFileSectionLoaded;
            // Blank lines are dropped; null sections give an empty string and the NoComments
            // message.
            string comments = string.Join(Environment.NewLine, e.FileSections?.SelectMany(s => s.Lines).Where(l => !string.IsNullOrWhiteSpace(l)) ?? Enumerable.Empty<string>());
            MessageBox.Show(string.IsNullOrEmpty(comments) ? (string)Application.Current.Resources["NoComments"] : comments, e.TheFile.Name, MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// Sizes the window to three quarters of the screen's work area, centred.
        /// </summary>
        private void On75PercentScreenChecked(object sender, RoutedEventArgs e)
        {
            Rect workArea = SystemParameters.WorkArea;
            // The window is set to Normal first so the new size and position apply to the visible
            // window. For example, a 1920x1040 work area at 0,0 gives 1440x780 at Left 240, Top
            // 130.
            this.WindowState = WindowState.Normal;
            this.Width = workArea.Width * 0.75;
            this.Height = workArea.Height * 0.75;
            this.Left = workArea.Left + (workArea.Width - this.Width) / 2;
            this.Top = workArea.Top + (workArea.Height - this.Height) / 2;
        }
        #endregion Functions/Method
    }
}
