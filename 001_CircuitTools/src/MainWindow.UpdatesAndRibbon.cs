/*
 * Coordinates the main window's reaction to loaded data, cursor movement and ribbon input. When
 * calculations on a file finish, the window reports missing video files, may run the start/finish
 * wizard, starts loading splits or refreshes the session data, and then looks up nearby circuits.
 * Graph cursor and slider events store the latest position in shared fields and signal wait
 * handles, and two background worker loops then push the updates back to the UI thread through the
 * Dispatcher. The worker loops sleep between passes, so bursts of events are merged into one
 * update. Suspend/Resume methods guard those signals while the graph is rebuilt, and the ribbon
 * handlers keep returning keyboard focus to the graph window.
 */
using Enumeration.Localization;
using Fluent;
using Microsoft.Win32;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.DataTypes;
using Melmevo.FileRoutines;
using Melmevo.LapTiming;
using Melmevo.TrackDatabaseControls;
using Melmevo.Utilities;
using Melmevo.WPF.Controls;
using Melmevo.WPF.Utilities;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;
using WpfApp = System.Windows.Application;
using WpfComboBox = System.Windows.Controls.ComboBox;
using WpfComboBoxItem = System.Windows.Controls.ComboBoxItem;
using WpfTextBox = System.Windows.Controls.TextBox;

namespace CircuitTools
{
    public partial class MainWindow : RibbonWindow, INotifyPropertyChanged
    {
        /// <summary>
        /// Sets the shared base point from the first reliable GPS fix, then refreshes the global
        /// splits and virtual gates. Satellite counts are used only when there is one per line and
        /// at least one is non-zero. In that case the first line with a count of four or more is
        /// used; if no line reaches four, the base point is left as it was. Without usable counts
        /// the first line is used, if there is one. The splits and gates are refreshed even when
        /// the file has no lines.
        /// </summary>
        public static void CalculateBasePoint(MelmevoDataFile.ParsedData data)
        {
            if (data.Data.Satellites != null && data.Data.Satellites.Count == data.Details.LineCount &&
                data.Data.Satellites.Any(x => x != 0))
            {
                for (int i = 0; i < data.Details.LineCount; i++)
                {
                    if (data.Data.Satellites[i] >= (Satellites)4)
                    {
                        BasePoint.Calculate(data.Data.LatitudeMinutes[i], data.Data.LongitudeMinutes[i]);
                        break;
                    }
                }
            }
            else if (data.Details.LineCount > 0)
            {
                BasePoint.Calculate(data.Data.LatitudeMinutes[0], data.Data.LongitudeMinutes[0]);
            }

            Global.Instance.Splits = ((ApplicationFileData)WpfApp.Current.Resources["ApplicationFileData"]).Splits;
            LapTiming.CalculateVirtualGateInformation();
        }

        /// <summary>
        /// Uses the graph's controlling file rather than the most recently loaded file, and does
        /// nothing when no files are loaded.
        /// </summary>
        private void CalculateBasePoint()
        {
            //If data then calculate base point
            if (appFileData.FileData.Count > 0)
            {
                CalculateBasePoint(graphWindow.ControllingFileData.Data);
            }
        }

        private void Calc_CalculationsComplete(FileData fileData)
        {
            // Clears only the Calculating flag, so other loading flags such as LoadingSplits still
            // decide the steps below.
            LoadingData &= ~LoadingInfo.Calculating;

            //Report missing AVI files
            if (fileData.Data.Data.AviFiles?.Files != null)
            {
                // Checks each listed video file against the data file's folder, and collects every
                // missing name into one message rather than showing one dialog per file.
                StringBuilder missingFiles = new StringBuilder();
                string fileFolder = fileData.Data.Details.TheFile.Directory.FullName;
                foreach (string file in fileData.Data.Data.AviFiles.Files)
                {
                    string fullPath = Path.Combine(fileFolder, file);
                    if (!File.Exists(fullPath))
                    {
                        missingFiles.AppendLine(file);
                    }
                }
                string missingVideos = missingFiles.ToString();
                if (!String.IsNullOrWhiteSpace(missingVideos))
                {
                    MessageBox.Show((string)WpfApp.Current.Resources["MissingAviFiles"] + Environment.NewLine + Environment.NewLine + missingVideos, (string)WpfApp.Current.Resources["Information"], MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }

            // Records whether the wizard ran, because only then is the chosen country and circuit
            // pushed to the track database and the track window at the end.
            bool gateDetectDone = false;
            //If start/finish required, or there are no splits, prompt for splits
            if (LoadingData.HasFlag(LoadingInfo.StartFinishWizardRequired) ||
              (!LoadingData.HasFlag(LoadingInfo.LoadingSplits) &&
              appFileData.Splits.Count == 0))
            {
                // The flag is cleared before the dialog opens, so cancelling the wizard does not
                // bring it up again for this load.
                LoadingData &= ~LoadingInfo.StartFinishWizardRequired;

                StartFinishWizard startFinishWizard = new StartFinishWizard(
                    appFileData.FileData[appFileData.FileData.Count - 1]) { Owner = this };
                if (startFinishWizard.ShowDialog() == true)
                {
                    // The wizard is given the newest file (the last entry in FileData), and its
                    // splits are applied only when the user accepts the dialog.
                    NewSplitsLoaded(new List<SplitPoint>(startFinishWizard.NewSplits), startFinishWizard.GateWidthChanged);

                    if (startFinishWizard.CircuitOverlay != null)
                    {
                        trackWindow.TrackMapLoaded(startFinishWizard.CircuitOverlay);
                    }
                }

                gateDetectDone = true;
                startFinishWizard.Dispose();
            }

            if (LoadingData.HasFlag(LoadingInfo.LoadingSplits))
            {
                //Don't update the session data as splits
                //haven't loaded yet.
                LoadingData |= LoadingInfo.UpdateSessionRequired;
                Progress.PushStatus((string)WpfApp.Current.Resources["LoadingSplitFile"]);
                SplitFile.Load(fileData.Data.Details.TheFile.FullName, Splfile_SplitFileStatusComplete);
            }
            else
            {
                // CAN channels are refreshed only when the session window reports that it took the
                // new file.
                if (sessionDataWindow.NewFileLoaded())
                {
                    UpdateCANChannels();
                }
            }

            // Skips leading samples whose coordinate is zero within 1e-11, so a position that has
            // no fix yet is not used for the circuit search; if every sample is zero, the type's
            // default value is used.
            LatitudeMinutes lat = fileData.Data.Data.LatitudeMinutes.SkipWhile(y => Maths.Compare(y, 0d, 0.00000000001) == ValueIs.Equal).FirstOrDefault();
            LongitudeMinutes lon = fileData.Data.Data.LongitudeMinutes.SkipWhile(x => Maths.Compare(x, 0d, 0.00000000001) == ValueIs.Equal).FirstOrDefault();
            // If sessions exist and a circuit list is already known, the existing circuit
            // selection is kept and the lookup is skipped.
            if (sessionDataWindow.sessionDataControl.Sessions.Any() &&
              RibbonTrackDatabaseControl.Circuits != null && RibbonTrackDatabaseControl.Circuits.Any())
            {
                return;
            }
            RibbonTrackDatabaseControl.GetCircuitsNearLocation(lat, lon);
            if (gateDetectDone)
            {
                RibbonTrackDatabaseControl.SetCircuit(appFileData.CountryName, appFileData.CircuitName);
                trackWindow.PopulateTrackControl(RibbonTrackDatabaseControl.Circuits, appFileData.CountryName, appFileData.CircuitName);
            }
        }

        private void Events_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Progress is reported from worker threads, so the update is marshalled to the UI
            // thread when needed; Invoke blocks the reporting thread until the UI has run it.
            if (CheckAccess())
            {
                progressUpdateOnUi(e.ProgressPercentage);
            }
            else
            {
                Dispatcher.Invoke(progressUpdateOnUi, e.ProgressPercentage);
            }
        }

        private void UpdateProgressOnFileLoad(int percentComplete)
        {
            // Converts a percentage to the fraction Progress expects; for example 45 becomes 0.45.
            Progress.ForceProgress(percentComplete / 100.0);
        }

        private void OnVideoPositionSliderValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Set while the slider is being moved in code by the slow worker, so that a
            // programmatic change is not sent back to the graph as a user seek.
            if (suppressVideoPositionSliderChange)
            {
                return;
            }
            graphWindow.SetCursorPositionPercentage(sender, e.NewValue, false);
        }

        private void OnVideoPositionChanged(object sender, VideoPositionEventArgs e)
        {
            if (appSettings.IsChangingPlaybackStatus)
            {
                return;
            }
            // The start index of each session lets the graph map the video's position back to a
            // cursor position on the correct data.
            int[] startPositions = sessionDataWindow.sessionDataControl.GetStartIndices();
            graphWindow.SetCursorPositionOnVideoMove(sender, e.Position, e.StartPosition, startPositions, e.Scrubbing);
        }

        /// <summary>
        /// Runs on every cursor move. It only stores the latest sender and arguments and signals
        /// the workers, which read those fields later; repeated moves before a worker wakes
        /// overwrite each other, so only the latest position is used.
        /// </summary>
        private void OnGraphCursorPositionChanged(object sender, CursorPositionChangedEventArgs e)
        {
            //Send new positions to all windows
            updateData = sessionDataWindow.sessionDataControl.GetFilesInUse(e.CursorXValue);
            videoWindow.DataInUse = updateData;
            // Nothing is signalled while any loading flag is set or while no session is under the
            // cursor.
            if (updateData.Sessions.Any() && LoadingData == LoadingInfo.None)
            {
                cursorPositionSender = sender;
                cursorPositionEventArgs = e;
                // While updates are suspended, loading is in progress or a progress status is
                // showing, the position is still stored but no worker is woken.
                if (!CursorUpdateSuspended && !IsLoading && Progress.CurrentStatus == null)
                {
                    updateCursorPositionEvent.Set();
                    updateRibbonVideoSliderEvent.Set();
                }
            }
        }

        private void OnGraphLimitsChanged(object sender, GraphLimitsEventArgs e)
        {
            // Builds one entry per run slot, up to MaxRuns; slots with no lap on the graph stay
            // null in the array sent to the raw data window.
            int maxRuns = ((Constants)WpfApp.Current.Resources["Constants"]).MaxRuns;
            GraphRunInfo[] graphInfo = new GraphRunInfo[maxRuns];
            for (int run = 0; run < maxRuns; run++)
            {
                LapOnGraph vRun = sessionDataWindow.sessionDataControl.LapsOnGraph[run];
                if (vRun != null)
                {
                    GraphRunInfo gri = new GraphRunInfo { RunName = vRun.LongName, Colour = vRun.Colour, FileData = vRun.FileData };

                    double graphStart = e.MinimumX, graphEnd = e.MaximumX;
                    IndexNowAndThen now;
                    // Maps the graph's visible X range to sample indices within the run. When the
                    // lookup fails, the run's own start or end is used instead, so a graph edge
                    // outside the run is clamped to the run.
                    if (Helper.GetArrayIndex(gri.FileData, vRun.StartTime.Value, vRun.EndTime.Value, ref graphStart, out now, run))
                    {
                        gri.StartIndex = now.Now;
                    }
                    else
                    {
                        gri.StartIndex = vRun.StartTime ?? 0;
                    }

                    if (Helper.GetArrayIndex(gri.FileData, vRun.StartTime.Value, vRun.EndTime.Value, ref graphEnd, out now, run))
                    {
                        gri.EndIndex = now.Now;
                    }
                    else
                    {
                        gri.EndIndex = vRun.EndTime ?? 0;
                    }

                    graphInfo[run] = gri;
                }
            }
            rawDataWindow.rawDataControl.GraphLimitsChanged(this, new GraphInfoEventArgs(graphInfo, e.ForceUpdate));
        }

        private void ChildWindow_MoveGraphCursor(object sender, MoveGraphCursorEventArgs e)
        {
            graphWindow.UpdateCursorPosition(e);
        }

        /// <summary>
        /// Handles cursor updates for the child windows for the life of the worker. Sleeping after
        /// each pass limits the rate, so many cursor moves during one interval produce a single
        /// update.
        /// </summary>
        private void OnFastUpdateWorkerDoWork(object sender, DoWorkEventArgs e)
        {
            Thread.CurrentThread.Name = "Fast Update Thread";
            WaitHandle[] fastUpdateWaitHandles = new WaitHandle[] { updateCursorPositionEvent, stopRequestEvent };
            for (; ; )
            {
                WaitAndExecuteActionForWaitHandle(fastUpdateWaitHandles);
                Thread.Sleep(fastUpdateInterval);
            }
        }

        private void OnSlowUpdateWorkerDoWork(object sender, DoWorkEventArgs e)
        {
            Thread.CurrentThread.Name = "Slow Update Thread";
            WaitHandle[] slowUpdateWaitHandles = new WaitHandle[] { updateRibbonVideoSliderEvent, requestCursorPositionEvent, loadNextFileEvent };
            // Blocks until both video player initialisation events have been set. Only then is the
            // initial file load released and the loop started, so neither the slider nor file
            // loading is serviced before the player is ready.
            WaitHandle.WaitAll(new[] { videoPlayerInitializedEvent, videoPlayerChannelsInitializedEvent });
            loadFileWhenInitializedEvent.Set();
            for (; ; )
            {
                WaitAndExecuteActionForWaitHandle(slowUpdateWaitHandles);
                Thread.Sleep(slowUpdateInterval);
            }
        }

        /// <summary>
        /// Blocks until any handle is signalled, then polls with a zero timeout to drain every
        /// other handle that is already signalled. When several are set, WaitAny returns the lowest
        /// index first. Handles whose action could not run yet are collected and re-set only after
        /// the loop. Setting them inside the loop would make the zero-timeout poll return them
        /// again immediately, and the loop would spin.
        /// </summary>
        private void WaitAndExecuteActionForWaitHandle(WaitHandle[] waitHandles)
        {
            List<WaitHandle> waitHandlesToSet = new List<WaitHandle>();
            for (int index = WaitHandle.WaitAny(waitHandles); index != WaitHandle.WaitTimeout; index = WaitHandle.WaitAny(waitHandles, 0))
            {
                WaitHandle handle = waitHandles[index];
                if (!ExecuteActionForWaitHandle(handle))
                {
                    waitHandlesToSet.Add(handle);
                }
            }
            // Only AutoResetEvents are re-set, because WaitAny consumed their signal; the request
            // is then retried on the next pass after the sleep.
            foreach (var autoResetEvent in waitHandlesToSet.Select(h => h as AutoResetEvent).Where(a => a != null))
            {
                autoResetEvent.Set();
            }
        }

        /// <summary>
        /// Returns true when the request was handled, or deliberately dropped, and false when it
        /// should be retried later. Only the cursor and next-file requests can return false because
        /// of loading or playback state, and a stop request returns false while the player is still
        /// running.
        /// </summary>
        private bool ExecuteActionForWaitHandle(WaitHandle handle)
        {
            if (handle == updateCursorPositionEvent)
            {
                if (!IsLoading && updateData != null && cursorPositionEventArgs != null && LoadingData == LoadingInfo.None && !appSettings.IsChangingPlaybackStatus)
                {
                    Dispatcher.Invoke(() =>
                    {
                        // The graph is skipped because the cursor change came from it. The video
                        // window is skipped during playback, because it drives the position itself
                        // and would otherwise be seeked back.
                        foreach (var window in appSettings.ChildWindows.Where(w => w != graphWindow && !(w == videoWindow && appSettings.IsPlaying)))
                        {
                            window.GraphCursorChanged(updateData, cursorPositionEventArgs.Scrubbing);
                        }
                    }, System.Windows.Threading.DispatcherPriority.Render);
                    return true;
                }
                return false;
            }
            if (handle == updateRibbonVideoSliderEvent)
            {
                // Unlike the cursor update, this always returns true, so a slider update that
                // cannot run now is dropped rather than retried.
                if (updateData != null && cursorPositionEventArgs != null && BasePoint.Calculated && !appSettings.IsChangingPlaybackStatus)
                {
                    Dispatcher.Invoke(() =>
                    {
                        if (!double.IsNaN(cursorPositionEventArgs.PositionPercentage))
                        {
                            double percent = cursorPositionEventArgs.PositionPercentage;
                            // Clamps the graph's percentage to the slider range; for example 104.7
                            // becomes 100 and -3 becomes 0. A NaN percentage leaves the slider
                            // unchanged.
                            if (percent > 100)
                            {
                                percent = 100;
                            }

                            if (percent < 0)
                            {
                                percent = 0;
                            }
                            VideoPosition = percent;
                            //Send the new position except to the video ribbon slider
                            if (cursorPositionSender != VideoPositionSlider)
                            {
                                suppressVideoPositionSliderChange = true;
                                VideoPositionSlider.Value = percent;
                                suppressVideoPositionSliderChange = false;
                            }
                        }
                    }, DispatcherPriority.Input);
                }
                return true;
            }
            if (handle == requestCursorPositionEvent)
            {
                Dispatcher.Invoke(new Action(graphWindow.SendCursorPosition), DispatcherPriority.ContextIdle);
                return true;
            }
            if (handle == loadNextFileEvent)
            {
                if (LoadingData == LoadingInfo.None)
                {
                    // Runs only when no loading flag is set; otherwise false is returned, the
                    // event is re-set, and the next file is tried on a later pass.
                    Dispatcher.Invoke(new Action(LoadNextFile), DispatcherPriority.ContextIdle);
                    return true;
                }
                return false;
            }
            if (handle == stopRequestEvent)
            {
                // Clears stoppingPlayback once the video player reports that it has stopped; until
                // then the request keeps being re-set and checked again.
                if (videoWindow.VideoPlayer.IsStopped)
                {
                    stoppingPlayback = false;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Resetting both events under the lock discards any cursor update already signalled but
        /// not yet taken by a worker. The flag also stops OnGraphCursorPositionChanged from
        /// signalling again until updates are resumed.
        /// </summary>
        private void SuspendCursorPositionUpdates()
        {
            using (cursorUpdateSuspendedLock.Lock())
            {
                cursorUpdateSuspended = true;
                updateCursorPositionEvent.Reset();
                updateRibbonVideoSliderEvent.Reset();
            }
        }

        private void ResumeCursorPositionUpdates(bool forceUpdate = false)
        {
            using (cursorUpdateSuspendedLock.Lock())
            {
                // Only a real transition from suspended, together with forceUpdate, signals the
                // workers. A plain resume leaves any position dropped during the suspension unsent
                // until the next cursor move.
                bool resumedFromSuspended = cursorUpdateSuspended;
                cursorUpdateSuspended = false;
                if (resumedFromSuspended && forceUpdate)
                {
                    updateCursorPositionEvent.Set();
                    updateRibbonVideoSliderEvent.Set();
                }
            }
        }

        private void VideoWindow_SetVideoController(object sender, VideoControllerEventArgs e)
        {
            // Makes the graph follow the file, video index and laps belonging to the newly chosen
            // controlling video.
            graphWindow.ControllingFileData = sessionDataWindow.sessionDataControl.GetControllingFileData(e.Controller);
            graphWindow.ControllingVideoIndex = e.Controller;
            graphWindow.LapsOnGraph = sessionDataWindow.sessionDataControl.LapsOnGraph;
        }

        public void StoreVideoPosition()
        {
            videoWindow.StoreControllingVideoPosition();
        }

        public void RestoreVideoPosition()
        {
            // Deferred to ApplicationIdle so the restore runs after pending layout and loading
            // work has been processed by the Dispatcher.
            Dispatcher.BeginInvoke(new Action(videoWindow.RestoreControllingVideoPosition), DispatcherPriority.ApplicationIdle);
        }

        #region MainWindow Events

        /// <summary>
        /// Called when the handle for the main window has been created
        /// </summary>
        /// <param name="e">Event arguments</param>
        protected override void OnSourceInitialized(EventArgs e)
        {
            // The window handle exists only from this point, so the message hook and the saved
            // window state are applied here. A saved Minimized state is ignored, so the window
            // does not open minimized.
            base.OnSourceInitialized(e);
            //Add a hook to check for messages being sent
            HwndSource source = PresentationSource.FromVisual(this) as HwndSource;
            if (source != null)
                source.AddHook(WinProc);

            //Set the window.state of the mainwindow based on user preferences
            var settings = (WindowSizeAndLocation)WpfApp.Current.Resources["WindowSizesAndLocations"];
            if (settings.ApplicationState != WindowState.Minimized)
            {
                WindowState = settings.ApplicationState;
            }
        }

        [DebuggerStepThrough]
        private IntPtr WinProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref Boolean handled)
        {
            // Hides the child windows while the main window is being moved or resized, and shows
            // them again when that ends. Child windows hosted in a WrapPanel stay visible.
            switch (msg)
            {
                case Win32Messages.WM_ENTERSIZEMOVE:
                    foreach (var window in appSettings.ChildWindows)
                    {
                        if (!(window.Parent is WrapPanel))
                        {
                            window.Visibility = Visibility.Hidden;
                        }
                    }
                    break;

                case Win32Messages.WM_EXITSIZEMOVE:
                    // Re-showing is queued at Loaded priority so it runs after the layout for the
                    // final size; focus then goes back to the graph.
                    Dispatcher.BeginInvoke(
                        new Action(() =>
                        {
                            foreach (var window in appSettings.ChildWindows)
                            {
                                window.Visibility = Visibility.Visible;
                            }
                            this.ResetRibbonFocusToGraphWindow();
                        }), System.Windows.Threading.DispatcherPriority.Loaded);
                    break;

                case Win32Messages.WM_SYSCOMMAND:
                    int systemCommand = (int)wParam;

                    // This one system command is marked handled, so Windows does not run its
                    // default action for it; any other command passes through.
                    if (systemCommand == 61587)
                    {
                        handled = true;
                    }
                    break;
            }
            return IntPtr.Zero;
        }

        #endregion MainWindow Events

        #region Ribbon functionality

        private void SessionDataWindow_SessionDataChanged(object sender, SessionDataChangedEventArgs e)
        {
            // Progress is weighted: each non-graph window counts as one segment and the graph as
            // twenty, because the graph is updated last and does the most work.
            Progress.PushStatus(WpfApp.Current.Resources["UpdatingRuns"].ToString());
            Progress.UpdateStatusSegmentsTotal(19);
            //Send to all but graph window first
            int graphPriority;
            foreach (var window in appSettings.ChildWindows.Where(w => !(w is GraphWindow)))
            {
                graphPriority = 1;
                Progress.PushStatus(window.Title, -1, graphPriority);
                window.SessionDataChanged(e.Info, e.UpdateAll, e.ShowSplits);
                Progress.PopStatus(window.Title);
            }
            graphPriority = 20;
            Progress.PushStatus(graphWindow.Title, -1, graphPriority);
            // Cursor updates are suspended while the graph rebuilds, so the workers do not push
            // positions that refer to the old session data; the resume does not force an update.
            SuspendCursorPositionUpdates();
            graphWindow.SessionDataChanged(e.Info, e.UpdateAll, e.ShowSplits);
            ResumeCursorPositionUpdates();
            Progress.PopStatus(graphWindow.Title);
            Progress.PopStatus(WpfApp.Current.Resources["UpdatingRuns"].ToString());

            //Clear if no files loaded
            if (appFileData.FileData.Count == 0)
            {
                BasePoint.Clear();
                appFileData.Splits.Clear();
                trackWindow.RemoveTrackOutline();
                trackWindow.ClearSplits();
                UpdateCANChannels();
            }

            if (LoadingData == LoadingInfo.None)
            {
                // Asks the slow worker to have the graph resend its cursor position once nothing
                // is loading.
                requestCursorPositionEvent.Set();
            }
        }

        private void SessionDataWindow_LoadingFinished(object sender, EventArgs e)
        {
            // Deferred to ContextIdle, and the slow worker only starts the next file once
            // LoadingData is None, so files queued for loading are opened one after another.
            Dispatcher.BeginInvoke(new Action(() => loadNextFileEvent.Set()), DispatcherPriority.ContextIdle);
        }

        private void SessionDataWindow_RunsUpdated(object sender, RunsUpdatedEventArgs e)
        {
            // oldDisplayedLaps holds the previous lap count. Going from no laps to some laps zooms
            // the graph out to fit. A split index range of exactly 0..0 is treated as splits-only
            // and also zooms out.
            if (e.DisplayedLaps != null && e.DisplayedLaps.Any())
            {
                if (oldDisplayedLaps == 0)
                {
                    QueueGraphZoomOut();
                }
                //If only splits have been loaded, zoom out.
                else if (sender is SessionDataControl control)
                {
                    if (control.ShowSplitIndexRange.Min == 0 && control.ShowSplitIndexRange.Max == 0)
                    {
                        QueueGraphZoomOut();
                    }
                }
            }
            else
            {
                // With no laps left, every child window is told to clear its display, and the
                // graph then resends its cursor and limits so the other windows hold consistent
                // empty values.
                Progress.PushStatus((string)WpfApp.Current.Resources["ClearingRuns"]);
                foreach (var window in appSettings.ChildWindows)
                {
                    Progress.PushStatus(window.Title);
                    window.NoRunsDisplaying();
                    Progress.PopStatus(window.Title);
                }
                graphWindow.SendCursorPosition();
                graphWindow.SendGraphLimits();
                Progress.PopStatus((string)WpfApp.Current.Resources["ClearingRuns"]);
            }
            oldDisplayedLaps = e.DisplayedLaps != null && e.DisplayedLaps.Any() ? e.DisplayedLaps.Count() : 0;
        }

        private void ShowRibbonBar()
        {
            // Toggles the ribbon and stores the new state in the application settings.
            ribbon.IsMinimized = !ribbon.IsMinimized;
            appSettings.RibbonIsMinimised = ribbon.IsMinimized;
        }

        private void OnShowRibbonBar(object sender, ExecutedRoutedEventArgs e)
        {
            ShowRibbonBar();
        }

        private void OnRibbonTextBoxOrComboBoxKeyUp(object sender, KeyEventArgs e)
        {
            // Enter commits the edit to its binding and then returns focus to the graph; Escape
            // only returns focus.
            if (e.Key == Key.Enter || e.Key == Key.Return)
            {
                UpdateTextBoxOrComboBoxBinding(sender);
                QueueFocusGraphWindow();
            }
            else if (e.Key == Key.Escape)
            {
                QueueFocusGraphWindow();
            }
        }

        private void OnRibbonTextBoxLostFocus(object sender, RoutedEventArgs e)
        {
            UpdateTextBoxOrComboBoxBinding(sender);
        }

        /// <summary>
        /// Only Fluent text boxes (Text) and Fluent combo boxes (SelectedValue) are handled; any
        /// other sender, or a control with no binding, is ignored.
        /// </summary>
        private void UpdateTextBoxOrComboBoxBinding(object sender)
        {
            BindingExpression bindingExpression = null;
            if (sender is Fluent.TextBox textBox)
            {
                bindingExpression = textBox.GetBindingExpression(WpfTextBox.TextProperty);
            }
            else if (sender is Fluent.ComboBox comboBox)
            {
                bindingExpression = comboBox.GetBindingExpression(Selector.SelectedValueProperty);
            }
            bindingExpression?.UpdateSource();
        }

        private void OnFontComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateTextBoxOrComboBoxBinding(sender);
            ((WpfComboBox)sender).Text = appSettings.Font;
            QueueFocusGraphWindow();
        }

        private void OnPlaybackSpeedComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Matches the selected item's text against each PlaybackSpeed's display string; if no
            // speed matches, the speed is not changed.
            string speedString = (string)((WpfComboBoxItem)PlaybackSpeedComboBox.SelectedItem).Content;
            foreach (PlaybackSpeed speed in Enum.GetValues(typeof(PlaybackSpeed)))
            {
                if (string.Equals(speed.ConvertToString(), speedString))
                {
                    this.VideoWindow.PlaybackSpeed = speed;
                    UpdateSelectedPlaybackSpeed(speed);
                    break;
                }
            }
            QueueFocusGraphWindow();
        }

        private void OnPlaybackSpeedComboBoxKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter || e.Key == Key.Return || e.Key == Key.Escape)
            {
                QueueFocusGraphWindow();
            }
        }

        private void UpdateSelectedPlaybackSpeed(PlaybackSpeed speed)
        {
            // Can be called from any thread; Invoke runs the update on the UI thread and waits for
            // it to finish.
            if (Dispatcher.CheckAccess())
            {
                //Already on UI so do straight away
                UpdateSelectedPlaybackSpeedOnUi(speed);
            }
            else
            {
                //Invoke on UI thread
                Dispatcher.Invoke(new Action<PlaybackSpeed>(UpdateSelectedPlaybackSpeedOnUi), speed);
            }
        }

        private void UpdateSelectedPlaybackSpeedOnUi(PlaybackSpeed speed)
        {
            // Only the display text of the new item is used; the combo box's Text is set to that
            // string.
            WpfComboBoxItem comboBoxItem = new WpfComboBoxItem
            {
                Content = speed.ConvertToString(),
                IsSelected = true
            };
            PlaybackSpeedComboBox.Text = (string)comboBoxItem.Content;
        }

        private void OnRibbonGotFocus(object sender, RoutedEventArgs e)
        {
            // Reacts only when focus lands on the ribbon's scroll viewer itself, not on a control
            // inside it, so editing inside ribbon controls is not interrupted.
            if (e.OriginalSource is RibbonScrollViewer)
            {
                Dispatcher.BeginInvoke(new Action(ResetRibbonFocusToGraphWindow), DispatcherPriority.ContextIdle);
            }
        }

        private void OnRibbonSelectedTabChanged(object sender, SelectionChangedEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(ResetRibbonFocusToGraphWindow), DispatcherPriority.ContextIdle);
        }

        private void OnRibbonMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Clicks inside a text box keep their focus so the user can type; any other click on
            // the ribbon returns focus to the graph after the current input has been processed.
            if (e.OriginalSource is DependencyObject container)
            {
                if (container.FindVisualParent<Fluent.TextBox>() != null || container.FindVisualParent<WpfTextBox>() != null)
                {
                    return;
                }
            }
            QueueResetRibbonFocusToGraphWindow();
        }

        private void OnRibbonIsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            bool isEnabled = (bool)e.NewValue;
            // Focus is reset only when the ribbon becomes enabled again, not when it is disabled.
            if (isEnabled)
            {
                QueueResetRibbonFocusToGraphWindow();
            }
        }

        private void ResetRibbonFocusToGraphWindow()
        {
            // The ribbon is focused between two focus calls on the graph window, so that the graph
            // ends up holding the focus.
            FocusGraphWindow();
            ribbon.Focus();
            FocusGraphWindow();
        }

        private void QueueResetRibbonFocusToGraphWindow()
        {
            Dispatcher.BeginInvoke(new Action(ResetRibbonFocusToGraphWindow), DispatcherPriority.ContextIdle);
        }

        private void GetFonts()
        {
            // Font names are sorted alphabetically, and each combo item is drawn in its own font
            // family, found by matching the name back against the system font list.
            string[] systemFonts = Fonts.SystemFontFamilies.Select(f => (f.Source)).OrderBy(s => s).ToArray();
            SystemFonts = new ObservableCollection<WpfComboBoxItem>(
                        systemFonts.Select(
                            f => new WpfComboBoxItem
                            {
                                Content = f,
                                FontFamily = Fonts.SystemFontFamilies.First(ff => ff.Source == f)
                            }));
            // A fixed list of font sizes offered in the ribbon.
            FontSizes = new List<double> { 8, 9, 10, 11, 12, 14, 16, 18, 20, 22, 24, 26, 28, 36, 48, 72 };
        }

        private void GetPlaybackSpeeds()
        {
            // Adds one item per PlaybackSpeed value, in enum order; its text must match
            // ConvertToString for the lookup in OnPlaybackSpeedComboBoxSelectionChanged to find
            // it.
            foreach (PlaybackSpeed speed in Enum.GetValues(typeof(PlaybackSpeed)))
            {
                WpfComboBoxItem comboBoxItem = new WpfComboBoxItem
                {                    
                    Content = speed.ConvertToString()
                };
                PlaybackSpeedComboBox.Items.Add(comboBoxItem);
            }
        }

        #endregion Ribbon
    }
}
