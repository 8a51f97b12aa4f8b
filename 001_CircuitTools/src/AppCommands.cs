using System.Windows.Input;

namespace CircuitTools
{
    public static class AppCommands
    {
        /// <summary>
        /// Launches the Start/Finish Wizard.
        /// </summary>
        public static readonly RoutedCommand ShowStartFinishWizard = new RoutedCommand("ShowStartFinishWizard", typeof(AppCommands));

        /// <summary>
        /// Loses all sessions.
        /// </summary>
        public static readonly RoutedCommand ClearAll = new RoutedCommand("ClearAll", typeof(AppCommands));

        /// <summary>
        /// Displays Language submenu.
        /// </summary>
        public static readonly RoutedCommand Language = new RoutedCommand("Language", typeof(AppCommands));

        /// <summary>
        /// Command to set Language to English.
        /// </summary>
        public static readonly RoutedCommand LanguageEnglish = new RoutedCommand("LanguageEnglish", typeof(AppCommands));

        /// <summary>
        /// Command to set Language to German.
        /// </summary>
        public static readonly RoutedCommand LanguageGerman = new RoutedCommand("LanguageGerman", typeof(AppCommands));

        /// <summary>
        /// Command to set Language to French.
        /// </summary>
        public static readonly RoutedCommand LanguageFrench = new RoutedCommand("LanguageFrench", typeof(AppCommands));

        /// <summary>
        /// Command to set Language to Italian.
        /// </summary>
        public static readonly RoutedCommand LanguageItalian = new RoutedCommand("LanguageItalian", typeof(AppCommands));

        /// <summary>
        /// Command to set Language to Japanese.
        /// </summary>
        public static readonly RoutedCommand LanguageJapanese = new RoutedCommand("LanguageJapanese", typeof(AppCommands));

        /// <summary>
        /// Command to set Language to Spanish.
        /// </summary>
        public static readonly RoutedCommand LanguageSpanish = new RoutedCommand("LanguageSpanish", typeof(AppCommands));

        /// <summary>
        /// Sets speed units to DDB units
        /// </summary>
        public static readonly RoutedCommand SpeedUnitsDDB = new RoutedCommand("SpeedUnitsDDB", typeof(AppCommands));

        /// <summary>
        /// Sets speed units to km/h
        /// </summary>
        public static readonly RoutedCommand SpeedUnitsKMH = new RoutedCommand("SpeedUnitsKMH", typeof(AppCommands));

        /// <summary>
        /// Sets speed units to mph
        /// </summary>
        public static readonly RoutedCommand SpeedUnitsMPH = new RoutedCommand("SpeedUnitsMPH", typeof(AppCommands));

        /// <summary>
        /// Sets distance units to DDB
        /// </summary>
        public static readonly RoutedCommand DistanceUnitsDDB = new RoutedCommand("DistanceUnitsDDB", typeof(AppCommands));

        /// <summary>
        /// Sets distance units to Metres
        /// </summary>
        public static readonly RoutedCommand DistanceUnitsMetres = new RoutedCommand("DistanceUnitsMetres", typeof(AppCommands));

        /// <summary>
        /// Sets distance units to Feet
        /// </summary>
        public static readonly RoutedCommand DistanceUnitsFeet = new RoutedCommand("DistanceUnitsFeet", typeof(AppCommands));

        /// <summary>
        /// Sets acceleration units to DDB
        /// </summary>
        public static readonly RoutedCommand AccelerationUnitsDDB = new RoutedCommand("AccelerationUnitsDDB", typeof(AppCommands));

        /// <summary>
        /// Sets acceleration units to g
        /// </summary>
        public static readonly RoutedCommand AccelerationUnitsG = new RoutedCommand("AccelerationUnitsG", typeof(AppCommands));

        /// <summary>
        /// Sets acceleration units to m/s2
        /// </summary>
        public static readonly RoutedCommand AccelerationUnitsMS2 = new RoutedCommand("AccelerationUnitsMS2", typeof(AppCommands));

        /// <summary>
        /// Sets acceleration units to ft/s2
        /// </summary>
        public static readonly RoutedCommand AccelerationUnitsFtS2 = new RoutedCommand("AccelerationUnitsFtS2", typeof(AppCommands));

        /// <summary>
        /// Opens the Font Size dialog.
        /// </summary>
        public static readonly RoutedCommand FontSize = new RoutedCommand("FontSize", typeof(AppCommands));
        
        /// <summary>
        /// Opens the window to set percentage video playback speed.
        /// </summary>
        public static readonly RoutedCommand PlaybackSpeed = new RoutedCommand("PlaybackSpeed", typeof(AppCommands));

        /// <summary>
        /// Opens the dialog to set opacity of the HD Speed Overlay.
        /// </summary>
        public static readonly RoutedCommand Opacity = new RoutedCommand("Opacity", typeof(AppCommands));

        /// <summary>
        /// Sets default arrangement of windows.
        /// </summary>
        public static readonly RoutedCommand ArrangeWindowsDefault = new RoutedCommand("ArrangeWindowsDefault", typeof(AppCommands));

        /// <summary>
        /// Sets arrangement of windows to video only and minimizes everything else.
        /// </summary>
        public static readonly RoutedCommand ArrangeWindowsVideoOnly = new RoutedCommand("ArrangeWindowsVideoOnly", typeof(AppCommands));

        /// <summary>
        /// Arranges windows to full.
        /// </summary>
        public static readonly RoutedCommand ArrangeWindowsFull = new RoutedCommand("ArrangeWindowsFull", typeof(AppCommands));

        /// <summary>
        /// Sets arrangement of windows to graph and minimizes everything else.
        /// </summary>
        public static readonly RoutedCommand ArrangeWindowsGraph = new RoutedCommand("ArrangeWindowsGraph", typeof(AppCommands));

        /// <summary>
        /// Sets arrangement of windows to video and graph and minimizes everything else;
        /// </summary>
        public static readonly RoutedCommand ArrangeWindowsVidGraph = new RoutedCommand("ArrangeWindowsVidGraph", typeof(AppCommands));

        /// <summary>
        /// Sets arrangement of windows to graph only (full screen) and minimizes everything else.
        /// </summary>
        public static readonly RoutedCommand ArrangeWindowsGraphOnly = new RoutedCommand("ArrangeWindowsGraphOnly", typeof(AppCommands));

        /// <summary>
        /// Sets arrangement of windows to Session only (full screen) and minimizes everything else.
        /// </summary>
        public static readonly RoutedCommand ArrangeWindowsSessionOnly = new RoutedCommand("ArrangeWindowsSessionOnly", typeof(AppCommands));

        /// <summary>
        /// Sets arrangement of windows to Track only (full screen) and minimizes everything else.
        /// </summary>
        public static readonly RoutedCommand ArrangeWindowsTrackOnly = new RoutedCommand("ArrangeWindowsTrackOnly", typeof(AppCommands));

        /// <summary>
        /// Sets arrangement of windows to Track and Video (full screen) and minimizes everything else.
        /// </summary>
        public static readonly RoutedCommand ArrangeWindowsTrackVid = new RoutedCommand("ArrangeWindowsTrackVid", typeof(AppCommands));

        /// <summary>
        /// Sets arrangement of windows to GPlot only (full screen) and minimizes everything else.
        /// </summary>
        public static readonly RoutedCommand ArrangeWindowsGPlotOnly = new RoutedCommand("ArrangeWindowsGPlotOnly", typeof(AppCommands));

        /// <summary>
        /// Sets arrangement of windows to GPS only (full screen) and minimizes everything else.
        /// </summary>
        public static readonly RoutedCommand ArrangeWindowsGPS = new RoutedCommand("ArrangeWindowsGPS", typeof(AppCommands));

        /// <summary>
        /// Sets arrangement of windows to graph, map, session and video (full screen) and minimizes everything else.
        /// </summary>
        public static readonly RoutedCommand ArrangeWindowsGraphMapSessionVideo = new RoutedCommand("ArrangeWindowsGraphMapSessionVideo", typeof(AppCommands));

        /// <summary>
        /// Moves to the previous video frame.
        /// </summary>
        public static readonly RoutedCommand MoveBackward = new RoutedCommand("MoveBackward", typeof(AppCommands));

        /// <summary>
        /// Stops the playback.
        /// </summary>
        public static readonly RoutedCommand Stop = new RoutedCommand("Stop", typeof(AppCommands));

        /// <summary>
        /// Toggles between play and pause playback.
        /// </summary>
        public static readonly RoutedCommand PlayPause = new RoutedCommand("PlayPause", typeof(AppCommands));

        /// <summary>
        /// Commands the video to play.
        /// </summary>
        public static readonly RoutedCommand Play = new RoutedCommand("Play", typeof(AppCommands));

        /// <summary>
        /// Commands the video to pause.
        /// </summary>
        public static readonly RoutedCommand Pause = new RoutedCommand("Pause", typeof(AppCommands));

        /// <summary>
        /// Moves to the next video frame.
        /// </summary>
        public static readonly RoutedCommand MoveForward = new RoutedCommand("MoveForward", typeof(AppCommands));

        /// <summary>
        /// Moves the overlay to the corner selected in the context menu.
        /// </summary>
        public static readonly RoutedCommand Position = new RoutedCommand("Position", typeof(AppCommands));

        /// <summary>
        /// Shows or hides HD Speed Overlay.
        /// </summary>
        public static readonly RoutedCommand HDSpeedOverlay = new RoutedCommand("HDSpeedOverlay", typeof(AppCommands));

        /// <summary>
        /// Scroll up routed command
        /// </summary>
        /// <remarks>called by default ScrollLeftRightUpDown Custom Control type</remarks>
        public static readonly RoutedCommand ScrollUp = new RoutedCommand("ScrollUp", typeof(AppCommands));

        /// <summary>
        /// Scroll down routed command
        /// </summary>
        /// <remarks>called by default ScrollLeftRightUpDown Custom Control type</remarks>
        public static readonly RoutedCommand ScrollDown = new RoutedCommand("ScrollDown", typeof(AppCommands));

        /// <summary>
        /// Scroll left routed command
        /// </summary>
        /// <remarks>called by default ScrollLeftRightUpDown Custom Control type</remarks>
        public static readonly RoutedCommand ScrollLeft = new RoutedCommand("ScrollLeft", typeof(AppCommands));

        /// <summary>
        /// Scroll right routed command
        /// </summary>
        /// <remarks>called by default ScrollLeftRightUpDown Custom Control type</remarks>
        public static readonly RoutedCommand ScrollRight = new RoutedCommand("ScrollRight", typeof(AppCommands));

        /// <summary>
        /// Zoom out dataPresenter routed command.
        /// </summary>
        public static readonly RoutedCommand ZoomOut = new RoutedCommand("ZoomOut", typeof(AppCommands));

        /// <summary>
        /// Zoom in dataPresenter routed command.
        /// </summary>
        public static readonly RoutedCommand ZoomIn = new RoutedCommand("ZoomIn", typeof(AppCommands));

        /// <summary>
        /// 100% view dataPresenter routed command.
        /// </summary>
        public static readonly RoutedCommand ZoomFull = new RoutedCommand("ZoomFull", typeof(AppCommands));

        /// <summary>
        /// Switches mouse wheel zoom to X and Y against the cursor.
        /// </summary>
        public static readonly RoutedCommand MouseZoomBoth = new RoutedCommand("MouseZoomBoth", typeof(AppCommands));

        /// <summary>
        /// Switches mouse wheel zoom to X-axis only against the cursor.
        /// </summary>
        public static readonly RoutedCommand MouseZoomXOnly = new RoutedCommand("MouseZoomXOnly", typeof(AppCommands));

        /// <summary>
        /// Sets X-axis display to distance.
        /// </summary>
        public static readonly RoutedCommand GraphXAxisDistance = new RoutedCommand("GraphXAxisDistance", typeof(AppCommands));

        /// <summary>
        /// Sets X-axis display to time.
        /// </summary>
        public static readonly RoutedCommand GraphXAxisTime = new RoutedCommand("GraphXAxisTime", typeof(AppCommands));

        /// <summary>
        /// Sets X-axis display to position.
        /// </summary>
        public static readonly RoutedCommand GraphXAxisPosition = new RoutedCommand("GraphXAxisPosition", typeof(AppCommands));
        
        /// <summary>
        /// Draw circuit scale overlay on the track.
        /// </summary>
        public static readonly RoutedCommand ShowCircuitTrackScale = new RoutedCommand("ShowCircuitTrackScale", typeof(AppCommands));

        /// <summary>
        /// Command that toggles whether the track is centred on the selected vehicle.
        /// </summary>
        public static readonly RoutedCommand CentreOnVehicle = new RoutedCommand("CentreOnVehicle", typeof(AppCommands));

        /// <summary>
        /// Renames the currently selected session.
        /// </summary>
        public static readonly RoutedCommand RenameCurrentSession = new RoutedCommand("RenameCurrentSession", typeof(AppCommands));

        /// <summary>
        /// Exports a video for the currently selected session.
        /// </summary>
        public static readonly RoutedCommand ExportVideoCurrentSession = new RoutedCommand("ExportVideoCurrentSession", typeof(AppCommands));

        /// <summary>
        /// Exports a csv file for the laps in the current session.
        /// </summary>
        public static readonly RoutedCommand ExportLapsToCsvCurrentSession = new RoutedCommand("ExportLapsToCsvCurrentSession", typeof(AppCommands));

        /// <summary>
        /// Launches session properties dialog.
        /// </summary>
        public static readonly RoutedCommand EditSessionInformation = new RoutedCommand("EditSessionInformation", typeof(AppCommands));

        /// <summary>
        /// Ignores laps with a time less than the minimum lap time set in Preferences.
        /// </summary>
        public static readonly RoutedCommand IgnoreShortLaps = new RoutedCommand("IgnoreShortLaps", typeof(AppCommands));

        /// <summary>
        /// Hides the lap marker that go off the front of the view.
        /// </summary>
        public static readonly RoutedCommand ShowUnfinishedLaps = new RoutedCommand("ShowUnfinishedLaps", typeof(AppCommands));

        /// <summary>
        /// Hides or shows the column popup menu, which displays the columns
        /// that can be displayed in the Laps Info data presenter window.
        /// </summary>
        public static readonly RoutedCommand ShowColumnVisibility = new RoutedCommand("ShowColumnVisibility", typeof(AppCommands));

        /// <summary>
        /// Command that toggles the Colour column in the data presenter, the text gives back a boolean
        /// so if true the command will also make the checkbutton to false.
        /// </summary>
        public static readonly RoutedCommand ColourColumnVisibility = new RoutedCommand("ColourColumnVisibility", typeof(AppCommands));

        /// <summary>
        /// Command that toggles the Track Name column in the data presenter.
        /// </summary>
        public static readonly RoutedCommand NameColumnVisibility = new RoutedCommand("NameColumnVisibility", typeof(AppCommands));

        /// <summary>
        /// Command that toggles the Time column in the data presenter.
        /// </summary>
        public static readonly RoutedCommand TimeColumnVisibility = new RoutedCommand("TimeColumnVisibilityCommand", typeof(AppCommands));

        /// <summary>
        /// Command that toggles the Delta column in the data presenter.
        /// </summary>
        public static readonly RoutedCommand DeltaColumnVisibility = new RoutedCommand("DeltaColumnVisibilityCommand", typeof(AppCommands));

        /// <summary>
        /// Command that toggles the vMax column in the data presenter.
        /// </summary>
        public static readonly RoutedCommand VMaxColumnVisibility = new RoutedCommand("VMaxColumnVisibility", typeof(AppCommands));

        /// <summary>
        /// Command that toggles the Datum column in the data presenter.
        /// </summary>
        public static readonly RoutedCommand DatumColumnVisibility = new RoutedCommand("DatumColumnVisibility", typeof(AppCommands));

        /// <summary>
        /// Command that toggles the Split column in the data presenter.
        /// </summary>
        public static readonly RoutedCommand SplitColumnVisibility = new RoutedCommand("SplitColumnVisibility", typeof(AppCommands));

        /// <summary>
        /// Show Whole sessions in data presenter window command
        /// </summary>
        public static readonly RoutedCommand ShowWholeSessions = new RoutedCommand("ShowWholeSessions", typeof(AppCommands));

        /// <summary>
        /// Show laps in data presenter window command
        /// </summary>
        public static readonly RoutedCommand ShowLaps = new RoutedCommand("ShowLaps", typeof(AppCommands));

        /// <summary>
        /// Splits time format change to splits time.
        /// </summary>
        public static readonly RoutedCommand SplitToSplitTimeFormat = new RoutedCommand("SplitToSplitTimeFormat", typeof(AppCommands));

        /// <summary>
        /// Splits time format change to start time - split time, removes the middle columns and makes Easy split column.
        /// </summary>
        public static readonly RoutedCommand StartToSplitTimeFormat = new RoutedCommand("StartToSplitTimeFormat", typeof(AppCommands));


        /// <summary>
        /// Shows the selected parameter in the current format.
        /// </summary>
        public static readonly RoutedCommand RawDataViewFormatCurrent = new RoutedCommand("RawDataViewFormatCurrent", typeof(AppCommands));

        /// <summary>
        /// Shows the minimum of the selected parameter.
        /// </summary>
        public static readonly RoutedCommand RawDataViewFormatMin = new RoutedCommand("RawDataViewFormatMin", typeof(AppCommands));

        /// <summary>
        /// Shows the maximum of the selected parameter.
        /// </summary>
        public static readonly RoutedCommand RawDataViewFormatMax = new RoutedCommand("RawDataViewFormatMax", typeof(AppCommands));

        /// <summary>
        /// Shows the range of the selected parameter.
        /// </summary>
        public static readonly RoutedCommand RawDataViewFormatRange = new RoutedCommand("RawDataViewFormatRange", typeof(AppCommands));

        /// <summary>
        /// Shows the delta of the selected parameter.
        /// </summary>
        public static readonly RoutedCommand RawDataViewFormatDelta = new RoutedCommand("RawDataViewFormatDelta", typeof(AppCommands));

        /// <summary>
        /// Shows the average of the selected parameter.
        /// </summary>
        public static readonly RoutedCommand RawDataViewFormatAverage = new RoutedCommand("RawDataViewFormatAverage", typeof(AppCommands));

        /// <summary>
        /// Shows all the laps in Raw Data View.
        /// </summary>
        public static readonly RoutedCommand RawDataViewAll = new RoutedCommand("RawDataViewAll", typeof(AppCommands));

        /// <summary>
        /// Shows the selected laps in Raw Data View.
        /// </summary>
        public static readonly RoutedCommand RawDataViewSelected = new RoutedCommand("RawDataViewSelected", typeof(AppCommands));

        /// <summary>
        /// Export chart as image.
        /// </summary>
        public static readonly RoutedCommand ExportChart = new RoutedCommand("ExportChart", typeof(AppCommands));

        /// <summary>
        /// Print chart.
        /// </summary>
        public static readonly RoutedCommand PrintChart = new RoutedCommand("PrintChart", typeof(AppCommands));

        /// <summary>
        /// Export raw data.
        /// </summary>
        public static readonly RoutedCommand ExportRawData = new RoutedCommand("ExportRawData", typeof(AppCommands));

        /// <summary>
        /// Print raw data.
        /// </summary>
        public static readonly RoutedCommand PrintRawData = new RoutedCommand("PrintRawData", typeof(AppCommands));

        /// <summary>
        /// Export session.
        /// </summary>
        public static readonly RoutedCommand ExportSession = new RoutedCommand("ExportSession", typeof(AppCommands));

        /// <summary>
        /// Print session.
        /// </summary>
        public static readonly RoutedCommand PrintSession = new RoutedCommand("PrintSession", typeof(AppCommands));

        /// <summary>
        /// Automatically applies circuit colours to all sessions.
        /// </summary>
        public static readonly RoutedCommand AutoColor = new RoutedCommand("AutoColor", typeof(AppCommands));
    }
}
