/*
 * Keeps the user's saved preferences and a few runtime-only flags as typed properties for data
 * binding. Saved properties read and write the ApplicationSettingsBase indexer by a key string
 * from the static fields. Their attributes set the per-user scope and the default text, which the
 * settings provider converts to the property type. The constructor captures the current
 * dispatcher, pulls in earlier stored settings once via Upgrade, and subscribes to application
 * exit so Save writes everything back on shutdown. Some setters also keep related values
 * consistent or raise extra notifications, and Dispose detaches the exit handler.
 */
using Melmevo.DataSource;
using Melmevo.Utilities;
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Threading;
using System.ComponentModel;

namespace CircuitTools
{
    /// <summary>
    /// PropertyChanged comes from ApplicationSettingsBase. The protected OnPropertyChanged below
    /// routes through it, so runtime-only and derived properties notify the same way as stored
    /// ones.
    /// </summary>
    public class ApplicationSettings : System.Configuration.ApplicationSettingsBase, INotifyPropertyChanged, IDisposable
    {
        #region Fields
        /// <summary>
        /// Each key must equal the name of the property that uses it, because the indexer looks the
        /// setting up by that name. A key with no matching attributed property makes the indexer
        /// throw SettingsPropertyNotFoundException.
        /// </summary>
        private static readonly string callUpgradePropertyName = "CallUpgrade";
        private static readonly string languagePropertyName = "Language";
        private static readonly string displayedChannelsPropertyName = "DisplayedChannels";
        private static readonly string ribbonShowQuickAccessToolbarOnTopPropertyName = "RibbonShowQuickAccessToolbarOnTop";
        private static readonly string ribbonIsMinimisedPropertyName = "RibbonIsMinimised";
        private static readonly string mouseZoomBothPropertyName = "MouseZoomBoth";
        private static readonly string showCircuitTrackScalePropertyName = "ShowCircuitTrackScale";
        private static readonly string centreOnVehiclePropertyName = "CentreOnVehicle";
        private static readonly string ignoreShortLapsPropertyName = "IgnoreShortLaps";
        private static readonly string showUnfinishedLapsPropertyName = "ShowUnfinishedLaps";
        private static readonly string showColumnVisibilityPropertyName = "ShowColumnVisibility";
        private static readonly string colourColumnVisibilityPropertyName = "ColourColumnVisibility";
        private static readonly string nameColumnVisibilityPropertyName = "NameColumnVisibility";
        private static readonly string timeColumnVisibilityPropertyName = "TimeColumnVisibility";
        private static readonly string deltaColumnVisibilityPropertyName = "DeltaColumnVisibility";
        private static readonly string vMaxColumnVisibilityPropertyName = "VMaxColumnVisibility";
        private static readonly string datumColumnVisibilityPropertyName = "DatumColumnVisibility";
        private static readonly string splitColumnVisibilityPropertyName = "SplitColumnVisibility";
        private static readonly string showWholeSessionsPropertyName = "ShowWholeSessions";
        private static readonly string splitToSplitTimeFormatPropertyName = "SplitToSplitTimeFormat";
        /// <summary>
        /// This is the key for the SortDescriptionPropertyName setting. The field name carries the
        /// suffix twice, but only its value has to match the property.
        /// </summary>
        private static readonly string sortDescriptionPropertyNamePropertyName = "SortDescriptionPropertyName";
        private static readonly string sortDescriptionDirectionPropertyName = "SortDescriptionDirection";
        private static readonly string graphXAxisPropertyName = "GraphXAxis";
        private static readonly string wholeSessionGraphXAxisPropertyName = "WholeSessionGraphXAxis";
        private static readonly string lapsGraphXAxisPropertyName = "LapsGraphXAxis";
        private static readonly string rawDataViewFormatPropertyName = "RawDataViewFormat";
        private static readonly string unitsSetPropertyName = "UnitsSet";
        private static readonly string speedUnitsPropertyName = "SpeedUnits";
        private static readonly string distanceUnitsPropertyName = "DistanceUnits";
        private static readonly string accelerationUnitsPropertyName = "AccelerationUnits";
        private static readonly string rawDataViewAllPropertyName = "RawDataViewAll";
        private static readonly string isHDSpeedOverlayDisplayedPropertyName = "IsHDSpeedOverlayDisplayed";
        private static readonly string currentLayoutPropertyName = "CurrentLayout";
        private static readonly string fontSizePropertyName = "FontSize";
        private static readonly string fontPropertyName = "Font";
        private static readonly string autoColorPropertyName = "AutoColor";
        private static readonly string generateSectorSettingsPropertyName = "GenerateSectorSettings";
        private static readonly string generateSectorCountPropertyName = "GenerateSectorCount";
        private static readonly string opacityPropertyName = "Opacity";
        private static readonly string defaultGateWidthMetresPropertyName = "DefaultGateWidthMetres";
        private static readonly string accelerationSmoothValuePropertyName = "AccelerationSmoothValue";
        private static readonly string autoPlayVideoPreviewPropertyName = "AutoPlayVideoPreview";

        /// <summary>
        /// Playback state lives in plain fields, not in the settings store, so it is never saved
        /// and starts false on every run.
        /// </summary>
        private bool isPlaying;
        private bool isChangingPlaybackStatus;

        private bool disposedValue;
        /// <summary>
        /// Runtime list of open child windows; it has no setting attributes, so Save never writes
        /// it.
        /// </summary>
        private List<ChildWindow> childWindows = new List<ChildWindow>();
        #endregion

        #region Constructors
        /// <summary>
        /// The steps run in order: the dispatcher is captured first, then the upgrade check reads
        /// the store, then the exit handler is attached.
        /// </summary>
        public ApplicationSettings()
        {
            // Get the Dispatcher for this thread.
            Dispatcher = Dispatcher.CurrentDispatcher;

            // CallUpgrade defaults to true, so it is true whenever the user store holds no value
            // for it yet. Upgrade then copies in previously stored user values, and only
            // afterwards is the flag cleared. The false value is what the exit-time Save persists,
            // so later runs skip this block.
            if(CallUpgrade)
            {
                Upgrade();
                CallUpgrade = false;
            }

            // Application.Current must exist when the settings are created. The handler saves on
            // exit and is detached again in Dispose.
            Application.Current.Exit += AppCurrent_Exit;
        }
        #endregion

        #region Properties
        /// <summary>
        /// This is not a stored setting; it holds the dispatcher captured in the constructor.
        /// </summary>
        internal Dispatcher Dispatcher { get; set; }
        
        /// <summary>
        /// Because the flag is user-scoped, each user's store has its own copy. Its default of true
        /// is what triggers the one-time Upgrade in the constructor.
        /// </summary>
        [System.Configuration.UserScopedSetting()]
        [System.Configuration.DefaultSettingValue("true")]
        public bool CallUpgrade
        {
            get { return (bool)this[callUpgradePropertyName]; }
            set
            {
                this[callUpgradePropertyName] = value;
            }
        }

        /// <summary>
        /// The default is an empty string; the setter stores any value without validation.
        /// </summary>
        [System.Configuration.UserScopedSetting(), System.Configuration.DefaultSettingValue("")]
        public string Language
        {
            get { return (string)this[languagePropertyName]; }
            set
            {
                this[languagePropertyName] = value;
            }
        }

        /// <summary>
        /// The default is XML for a string array. It is deserialized into a collection of three
        /// channel names whenever no user value exists yet.
        /// </summary>
        [System.Configuration.UserScopedSetting(), System.Configuration.DefaultSettingValue("<ArrayOfString><string>Speed</string><string>Geschwindigkeit</string><string>Delta-T</string></ArrayOfString>")]
        public ObservableCollection<string> DisplayedChannels
        {
            get { return (ObservableCollection<string>)this[displayedChannelsPropertyName]; }
            set
            {
                this[displayedChannelsPropertyName] = value;
            }
        }

        [System.Configuration.UserScopedSetting()]
        [System.Configuration.DefaultSettingValue("true")]
        public bool RibbonShowQuickAccessToolbarOnTop
        {
            get { return (bool)this[ribbonShowQuickAccessToolbarOnTopPropertyName]; }
            set
            {
                this[ribbonShowQuickAccessToolbarOnTopPropertyName] = value;
            }
        }

        [System.Configuration.UserScopedSetting()]
        [System.Configuration.DefaultSettingValue("false")]
        public bool RibbonIsMinimised
        {
            get { return (bool)this[ribbonIsMinimisedPropertyName]; }
            set
            {
                this[ribbonIsMinimisedPropertyName] = value;
            }
        }

        [System.Configuration.UserScopedSetting()]
        [System.Configuration.DefaultSettingValue("false")]
        public bool MouseZoomBoth
        {
            get { return (bool)this[mouseZoomBothPropertyName]; }
            set { this[mouseZoomBothPropertyName] = value; }
        }

        [System.Configuration.UserScopedSetting()]
        [System.Configuration.DefaultSettingValue("false")]
        public bool ShowCircuitTrackScale
        {
            get { return (bool)this[showCircuitTrackScalePropertyName]; }
            set { this[showCircuitTrackScalePropertyName] = value; }
        }

        [System.Configuration.UserScopedSetting()]
        [System.Configuration.DefaultSettingValue("false")]
        public bool CentreOnVehicle
        {
            get { return (bool)this[centreOnVehiclePropertyName]; }
            set { this[centreOnVehiclePropertyName] = value; }
        }

        /// <summary>
        /// IgnoreShortLaps and ShowUnfinishedLaps exclude each other: turning this on forces
        /// ShowUnfinishedLaps off. Turning it off leaves the other as it is, so through these
        /// setters both may be false but never both true. The other key is written through the
        /// indexer, so its setter logic is not re-entered.
        /// </summary>
        [System.Configuration.UserScopedSetting()]
        [System.Configuration.DefaultSettingValue("true")]
        public bool IgnoreShortLaps
        {
            get { return (bool)this[ignoreShortLapsPropertyName]; }
            set
            {
                if (value)
                {
                    this[showUnfinishedLapsPropertyName] = false;
                }
                this[ignoreShortLapsPropertyName] = value;
            }
        }

        [System.Configuration.UserScopedSetting()]
        [System.Configuration.DefaultSettingValue("false")]
        public bool ShowUnfinishedLaps
        {
            get { return (bool)this[showUnfinishedLapsPropertyName]; }
            set
            {
                // This mirrors IgnoreShortLaps. For example, with IgnoreShortLaps true, setting
                // this true first clears IgnoreShortLaps and then stores true here.
                if (value)
                {
                    this[ignoreShortLapsPropertyName] = false;
                }
                this[showUnfinishedLapsPropertyName] = value;
            }
        }

        /// <summary>
        /// Default text is parsed to the Visibility enum by member name. VMax starts Collapsed and
        /// the other columns start Visible.
        /// </summary>
        [System.Configuration.UserScopedSetting()]
        [System.Configuration.DefaultSettingValue("Visible")]
        public Visibility ShowColumnVisibility
        {
            get { return (Visibility)this[showColumnVisibilityPropertyName]; }
            set { this[showColumnVisibilityPropertyName] = value; }
        }

        [System.Configuration.UserScopedSetting()]
        [System.Configuration.DefaultSettingValue("Visible")]
        public Visibility ColourColumnVisibility
        {
            get { return (Visibility)this[colourColumnVisibilityPropertyName]; }
            set { this[colourColumnVisibilityPropertyName] = value; }
        }

        [System.Configuration.UserScopedSetting()]
        [System.Configuration.DefaultSettingValue("Visible")]
        public Visibility NameColumnVisibility
        {
            get { return (Visibility)this[nameColumnVisibilityPropertyName]; }
            set { this[nameColumnVisibilityPropertyName] = value; }
        }

        [System.Configuration.UserScopedSetting()]
        [System.Configuration.DefaultSettingValue("Visible")]
        public Visibility TimeColumnVisibility
        {
            get { return (Visibility)this[timeColumnVisibilityPropertyName]; }
            set { this[timeColumnVisibilityPropertyName] = value; }
        }

        [System.Configuration.UserScopedSetting()]
        [System.Configuration.DefaultSettingValue("Visible")]
        public Visibility DeltaColumnVisibility
        {
            get { return (Visibility)this[deltaColumnVisibilityPropertyName]; }
            set { this[deltaColumnVisibilityPropertyName] = value; }
        }

        [System.Configuration.UserScopedSetting()]
        [System.Configuration.DefaultSettingValue("Collapsed")]
        public Visibility VMaxColumnVisibility
        {
            get { return (Visibility)this[vMaxColumnVisibilityPropertyName]; }
            set { this[vMaxColumnVisibilityPropertyName] = value; }
        }

        [System.Configuration.UserScopedSetting()]
        [System.Configuration.DefaultSettingValue("Visible")]
        public Visibility DatumColumnVisibility
        {
            get { return (Visibility)this[datumColumnVisibilityPropertyName]; }
            set { this[datumColumnVisibilityPropertyName] = value; }
        }

        [System.Configuration.UserScopedSetting()]
        [System.Configuration.DefaultSettingValue("Visible")]
        public Visibility SplitColumnVisibility
        {
            get { return (Visibility)this[splitColumnVisibilityPropertyName]; }
            set { this[splitColumnVisibilityPropertyName] = value; }
        }

        [System.Configuration.UserScopedSetting()]
        [System.Configuration.DefaultSettingValue("false")]
        public bool ShowWholeSessions
        {
            get { return (bool)this[showWholeSessionsPropertyName]; }
            set { this[showWholeSessionsPropertyName] = value; }
        }

        [System.Configuration.UserScopedSetting()]
        [System.Configuration.DefaultSettingValue("true")]
        public bool SplitToSplitTimeFormat
        {
            get { return (bool)this[splitToSplitTimeFormatPropertyName]; }
            set { this[splitToSplitTimeFormatPropertyName] = value; }
        }

        /// <summary>
        /// Together with SortDescriptionDirection this holds a sort key and direction, defaulting
        /// to Time and Ascending. The string is stored as is, without checking that such a property
        /// exists.
        /// </summary>
        [System.Configuration.UserScopedSetting()]
        [System.Configuration.DefaultSettingValue("Time")]
        public string SortDescriptionPropertyName
        {
            get { return (string)this[sortDescriptionPropertyNamePropertyName]; }
            set { this[sortDescriptionPropertyNamePropertyName] = value; }
        }

        /// <summary>
        /// The default text Ascending is parsed to ListSortDirection by member name.
        /// </summary>
        [System.Configuration.UserScopedSetting()]
        [System.Configuration.DefaultSettingValue("Ascending")]
        public System.ComponentModel.ListSortDirection SortDescriptionDirection
        {
            get { return (System.ComponentModel.ListSortDirection)this[sortDescriptionDirectionPropertyName]; }
            set { this[sortDescriptionDirectionPropertyName] = value; }
        }

        /// <summary>
        /// Three separate X-axis choices are kept: a general one, one for whole sessions and one
        /// for laps. They default to Position, Time and Position.
        /// </summary>
        [System.Configuration.UserScopedSetting()]
        [System.Configuration.DefaultSettingValue("Position")]
        public XAxis GraphXAxis
        {
            get { return (XAxis)this[graphXAxisPropertyName]; }
            set { this[graphXAxisPropertyName] = value; }
        }

        [System.Configuration.UserScopedSetting()]
        [System.Configuration.DefaultSettingValue("Time")]
        public XAxis WholeSessionGraphXAxis
        {
            get { return (XAxis)this[wholeSessionGraphXAxisPropertyName]; }
            set { this[wholeSessionGraphXAxisPropertyName] = value; }
        }

        [System.Configuration.UserScopedSetting()]
        [System.Configuration.DefaultSettingValue("Position")]
        public XAxis LapsGraphXAxis
        {
            get { return (XAxis)this[lapsGraphXAxisPropertyName]; }
            set { this[lapsGraphXAxisPropertyName] = value; }
        }

        /// <summary>
        /// The default text Current must name a member of RawDataViews, because default text is
        /// converted to the enum by name.
        /// </summary>
        [System.Configuration.UserScopedSetting()]
        [System.Configuration.DefaultSettingValue("Current")]
        public RawDataViews RawDataViewFormat
        {
            get { return (RawDataViews)this[rawDataViewFormatPropertyName]; }
            set
            {
                this[rawDataViewFormatPropertyName] = value;
            }
        }

        /// <summary>
        /// UnitsSet is stored independently of the three unit settings below; nothing here changes
        /// it when a unit is written.
        /// </summary>
        [System.Configuration.UserScopedSetting()]
        [System.Configuration.DefaultSettingValue("false")]
        public bool UnitsSet
        {
            get { return (bool)this[unitsSetPropertyName]; }
            set { this[unitsSetPropertyName] = value; }
        }

        [System.Configuration.UserScopedSetting()]
        [System.Configuration.DefaultSettingValue("KilometresPerHour")]
        public SpeedUnit SpeedUnits
        {
            get { return (SpeedUnit)this[speedUnitsPropertyName]; }
            set { this[speedUnitsPropertyName] = value; }
        }
        [System.Configuration.UserScopedSetting()]
        [System.Configuration.DefaultSettingValue("Metres")]
        public DistanceUnit DistanceUnits
        {
            get { return (DistanceUnit)this[distanceUnitsPropertyName]; }
            set { this[distanceUnitsPropertyName] = value; }
        }

        [System.Configuration.UserScopedSetting()]
        [System.Configuration.DefaultSettingValue("G")]
        public AccelerationUnit AccelerationUnits
        {
            get { return (AccelerationUnit)this[accelerationUnitsPropertyName]; }
            set { this[accelerationUnitsPropertyName] = value; }
        }

        [System.Configuration.UserScopedSetting()]
        [System.Configuration.DefaultSettingValue("true")]
        public bool RawDataViewAll
        {
            get { return (bool)this[rawDataViewAllPropertyName]; }
            set { this[rawDataViewAllPropertyName] = value; }
        }

        [System.Configuration.UserScopedSetting()]
        [System.Configuration.DefaultSettingValue("true")]
        public bool IsHDSpeedOverlayDisplayed
        {
            // Writes the stored value and then raises PropertyChanged for this property through
            // the helper below.
            get { return (bool)this[isHDSpeedOverlayDisplayedPropertyName]; }
            set
            {
                this[isHDSpeedOverlayDisplayedPropertyName] = value;
                OnPropertyChanged("IsHDSpeedOverlayDisplayed");
            }
        }

        /// <summary>
        /// Runtime-only: raises PropertyChanged on every assignment, even when the value does not
        /// change.
        /// </summary>
        public bool IsPlaying
        {
            get { return isPlaying; }
            set
            {
                isPlaying = value;
                OnPropertyChanged("IsPlaying");
            }
        }

        public bool IsChangingPlaybackStatus
        {
            get { return isChangingPlaybackStatus; }
            set
            {
                isChangingPlaybackStatus = value;
                OnPropertyChanged("IsChangingPlaybackStatus");
            }
        }
        /// <summary>
        /// The field is exposed directly, so callers can replace the list or edit it in place;
        /// neither raises a notification.
        /// </summary>
        public List<ChildWindow> ChildWindows { get => childWindows; set => childWindows = value; }

        /// <summary>
        /// Like the other enums, the default text Default must match a WindowLayouts member name.
        /// </summary>
        [System.Configuration.UserScopedSetting()]
        [System.Configuration.DefaultSettingValue("Default")]
        public WindowLayouts CurrentLayout
        {
            get { return (WindowLayouts)this[currentLayoutPropertyName]; }
            set { this[currentLayoutPropertyName] = value; }
        }

        /// <summary>
        /// The default text 12 is converted to double. Each assignment raises a FontSize
        /// notification, changed or not.
        /// </summary>
        [System.Configuration.UserScopedSetting()]
        [System.Configuration.DefaultSettingValue("12")]
        public double FontSize
        {
            get { return (double)this[fontSizePropertyName]; }
            set
            {
                this[fontSizePropertyName] = value;
                OnPropertyChanged("FontSize");
            }
        }

        [System.Configuration.UserScopedSetting()]
        [System.Configuration.DefaultSettingValue("Arial")]
        public string Font
        {
            get
            {
                return (string)this[fontPropertyName];
            }
            set
            {
                // Null or empty names are ignored: the previous font stays and no notification is
                // raised, so this setter never stores a blank font.
                if (value != null && value != string.Empty)
                {
                    this[fontPropertyName] = value;
                    OnPropertyChanged("Font");
                }
            }
        }

        [System.Configuration.UserScopedSetting()]
        [System.Configuration.DefaultSettingValue("true")]
        public bool AutoColor
        {
            get { return (bool)this[autoColorPropertyName]; }
            set
            {
                this[autoColorPropertyName] = value;
            }
        }

        /// <summary>
        /// The sector type defaults to Equal and the count to 6. The count accepts any int, and
        /// zero or negative counts are not rejected here.
        /// </summary>
        [System.Configuration.UserScopedSetting()]
        [System.Configuration.DefaultSettingValue("Equal")]
        public SectorGenerationTypes GenerateSectorSettings
        {
            get { return (SectorGenerationTypes)this[generateSectorSettingsPropertyName]; }
            set { this[generateSectorSettingsPropertyName] = value; }
        }

        [System.Configuration.UserScopedSetting()]
        [System.Configuration.DefaultSettingValue("6")]
        public int GenerateSectorCount
        {
            get { return (int)this[generateSectorCountPropertyName]; }
            set { this[generateSectorCountPropertyName] = value; }
        }

        /// <summary>
        /// Opacity is stored as a fraction; the default 0.75 shows as 75% through OpacityPercent.
        /// </summary>
        [System.Configuration.UserScopedSetting()]
        [System.Configuration.DefaultSettingValue("0.75")]
        public double Opacity
        {
            get { return (double)this[opacityPropertyName]; }
            set
            {
                this[opacityPropertyName] = value;
                OnPropertyChanged("Opacity");
                // OpacityPercent has no storage of its own, so the Opacity setter must announce it
                // too, or bound percent text would stay stale.
                OnPropertyChanged("OpacityPercent");
            }
        }

        public string OpacityPercent
        {
            // Multiplies by 100 and formats with no decimals, rounding the result: 0.75 gives 75%
            // and 0.333 gives 33%.
            get { return string.Format("{0}%", (Opacity * 100).ToString("0")); }
        }

        [System.Configuration.UserScopedSetting()]
        [System.Configuration.DefaultSettingValue("20")]
        public double DefaultGateWidthMetres
        {
            get { return (double)this[defaultGateWidthMetresPropertyName]; }
            set
            {
                this[defaultGateWidthMetresPropertyName] = value;
                // Also copies the width to Global.Instance.GateWidthMetres. That copy happens only
                // when this setter runs, not when the stored value is loaded.
                Global.Instance.GateWidthMetres = value;
                OnPropertyChanged("DefaultGateWidthMetres");
            }
        }

        [System.Configuration.UserScopedSetting()]
        [System.Configuration.DefaultSettingValue("2")]
        public int AccelerationSmoothValue
        {
            get { return (int)this[accelerationSmoothValuePropertyName]; }
            set
            {
                // The value is compared with the stored one first, so assigning the same number
                // neither rewrites the store nor raises a notification. ExtraCalculatedData reads
                // this value as its window half-width, so 2 averages 5 samples.
                if (AccelerationSmoothValue != value)
                {
                    this[accelerationSmoothValuePropertyName] = value;
                    OnPropertyChanged("AccelerationSmoothValue");
                }
            }
        }

        [System.Configuration.UserScopedSetting()]
        [System.Configuration.DefaultSettingValue("false")]
        public bool AutoPlayVideoPreview
        {
            get { return (bool)this[autoPlayVideoPreviewPropertyName]; }
            set { this[autoPlayVideoPreviewPropertyName] = value; }
        }
        #endregion

        #region Methods
        /// <summary>
        /// When the application exits, this writes the changed user-scoped values to the user's
        /// settings file.
        /// </summary>
        private void AppCurrent_Exit(object sender, ExitEventArgs e)
        {
            Save();
        }

        /// <summary>
        /// CallerMemberName fills in the calling property's name when none is given. The event is
        /// raised through ApplicationSettingsBase's OnPropertyChanged(sender, args), with this
        /// instance as sender.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            OnPropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Detaches the exit handler. After that, this class no longer calls Save on exit, so a
        /// caller that disposes early has to call Save itself to keep changes.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // disposedValue makes repeated calls do nothing, so the handler is removed only once.
            // With disposing false nothing is detached; only the flag is set.
            if (!disposedValue)
            {
                if (disposing)
                {
                    // Removes the handler added in the constructor, so Application.Current's Exit
                    // event no longer holds a reference to this instance.
                    Application.Current.Exit -= AppCurrent_Exit;
                }

                disposedValue = true;
            }
        }
        #endregion
    }
}
