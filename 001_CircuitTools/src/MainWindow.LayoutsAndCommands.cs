/*
 * Switches the window's central area between a set of prebuilt layouts, and handles the ribbon and
 * keyboard commands for files, sessions, playback, chart scrolling and zooming, and editing or
 * renaming a loaded file. Each layout is created on first use and kept in a field. A switch stops
 * playback, detaches each window in appSettings.ChildWindows from its Grid or WrapPanel parent,
 * and removes the old layout from mainGrid. It then adds the needed windows to the new layout's
 * grids and, for layouts built with a size, resizes it to mainGrid. mainGrid is meant to hold a
 * single layout. All layout resizes go through one ILayout overload, which records the last size
 * pair so a repeated SizeChanged event with the same sizes is skipped.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using Fluent;
using CircuitTools.Layouts;
using CircuitTools.AboutBox;
using Melmevo.Utilities;
using Melmevo.DataSource;
using System.ComponentModel;
using System.Windows.Input;
using Melmevo.WPF.Video;
using Melmevo.FileRoutines;
using System.Diagnostics;
using System.Threading;
using Melmevo.WPF.Controls;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Linq;
using Melmevo.DataTypes;
using System.IO;
using Melmevo.Core;
using System.Threading.Tasks;
using Melmevo.TrackDatabaseControls;
using Melmevo.WPF.Utilities;
using Melmevo.LapTiming;
using System.Windows.Threading;

namespace CircuitTools
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : RibbonWindow, INotifyPropertyChanged
    {
        #region Code to enter Test Mode
        /// <summary>
        /// Loads four fixed driver files from the configured test folder and applies the test
        /// options; returns without doing anything when the folder is missing. The task only posts
        /// one action back to the Dispatcher at Background priority. The checkbox, layout choice,
        /// load and options therefore run on the UI thread after work queued at higher priority.
        /// The settings reset runs last, after Load and the dropout option have used the current
        /// settings.
        /// </summary>
        void EnterTestMode()
        {
            string folder = Properties.Settings.Default.TestModeFoldername;

            if (!Directory.Exists(folder))
            {
                return;
            }
            var filesUnderTest = new List<string>() { "Driver1.vbo", "Driver2.vbo", "Driver3.vbo", "Driver4.vbo" };
            // Turns each bare name into a full path, e.g. folder C:\Test gives
            // C:\Test\Driver1.vbo.
            filesUnderTest = filesUnderTest.Select(x => Path.Combine(folder, x)).ToList();
            Task.Factory.StartNew(() =>
            {
                // BeginInvoke is needed because the task runs off the UI thread and every line
                // inside touches controls or window methods.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    cbx75PercentScreen.IsChecked = true;
                    RibbonDefaultLayoutRadioButton.IsChecked = true;
                    Load(filesUnderTest);
                    if (Properties.Settings.Default.TestModeEnableRecordDropout)
                    {
                        KeyboardOverride.EnableRecordDropout();
                    }
                    if (Properties.Settings.Default.TestModeResetSettings)
                    {
                        Properties.Settings.Default.Reset();
                    }
                }), DispatcherPriority.Background);
            });
        }
        #endregion

        #region Grid Settings
        /// <summary>
        /// Hands mainGrid's current rendered size to the active layout so it can store its grid
        /// settings against that size. Nothing is saved when mainGrid is empty or has more than one
        /// child. A single child that is not an ILayout shows a message box instead.
        /// </summary>
        private void SaveGridSettings()
        {
            if (mainGrid.Children.Count != 1)
            {
                return;
            }

            if (mainGrid.Children[0] is ILayout layout)
            {
                layout.SaveGridSettings(new Size(mainGrid.ActualWidth, mainGrid.ActualHeight));
                return;
            }
            MessageBox.Show("Layout doesn't support ILayout  - SaveGridSettings()");
        }
        #endregion

        #region Layout decisions
        /// <summary>
        /// Returns true when the caller should fill and add its layout: either mainGrid was empty,
        /// or a layout of another type has just been torn down. Returns false when a layout of the
        /// requested type is already showing, and then the child windows stay where they are.
        /// Teardown unparents each child window because WPF throws if an element that still has a
        /// logical parent is added to another panel, and each Set...Layout method adds these
        /// windows to new grids straight after this returns true.
        /// </summary>
        private bool RemoveExistingLayout(Type newType)
        {
            if (mainGrid.Children.Count == 0)
            {
                return true; // Nothing to remove
            }
            if (mainGrid.Children[0].GetType() == newType)
            {
                return false; // Don't want to remove the same layout
            }
            if (appSettings.IsPlaying)
            {
                videoWindow.Stop(true);
            }

            foreach (ChildWindow child in appSettings.ChildWindows)
            {
                // Only Grid and WrapPanel parents are handled; a child window held by any other
                // parent type keeps it.
                DependencyObject savedParent = child.Parent;
                if (savedParent != null)
                {
                    if (savedParent is Grid g)
                    {
                        g.Children.Remove(child);
                    }
                    else if (savedParent is WrapPanel wp)
                    {
                        wp.Children.Remove(child);
                    }
                }
            }

            // Only the first child is removed, in line with mainGrid holding a single layout.
            UIElement childLayout = mainGrid.Children[0];
            mainGrid.Children.Remove(childLayout);
            return true;
        }

        /// <summary>
        /// The size is taken before any change, so it is mainGrid's current space. The cached
        /// Default instance is reused on later switches and keeps its own state. When Default is
        /// already showing, nothing is reparented, but ResizeLayout still runs; it does nothing
        /// unless the layout's rendered size differs from mainGrid's.
        /// </summary>
        private void SetDefaultLayout()
        {
            var size = new Size(mainGrid.ActualWidth, mainGrid.ActualHeight);

            if (defaultLayout == null)
            {
                defaultLayout = new Default(size);
            }
            if (RemoveExistingLayout(defaultLayout.GetType()))
            {
                defaultLayout.GraphGrid.Children.Add(graphWindow);
                defaultLayout.VideoGrid.Children.Add(videoWindow);
                defaultLayout.RawDataGrid.Children.Add(rawDataWindow);
                defaultLayout.SessionDataGrid.Children.Add(sessionDataWindow);

                mainGrid.Children.Add(defaultLayout);
            }
            ResizeLayout(defaultLayout, size);

            // Focus is posted at ContextIdle so it runs after the layout and render passes have
            // handled the newly added children; the graph window may not be loaded yet at the
            // point of this call.
            Dispatcher.BeginInvoke(new Action(() => graphWindow.Focus()), DispatcherPriority.ContextIdle);
        }

        /// <summary>
        /// Video is built without a size and never goes through ResizeLayout. Only the video window
        /// is placed in it, so the other child windows stay detached while it shows.
        /// </summary>
        private void SetVideoOnlyLayout()
        {
            if (videoLayout == null)
            {
                videoLayout = new Video();
            }
            if (RemoveExistingLayout(videoLayout.GetType()))
            {
                videoLayout.VideoGrid.Children.Add(videoWindow);

                mainGrid.Children.Add(videoLayout);
            }
            Dispatcher.BeginInvoke(new Action(() => videoWindow.Focus()), DispatcherPriority.ContextIdle);
        }

        /// <summary>
        /// Full hosts every child window. The accel plot is added only when gplotWindow exists;
        /// otherwise AccelGrid stays empty.
        /// </summary>
        private void SetFullLayout()
        {
            Size size = new Size(mainGrid.ActualWidth, mainGrid.ActualHeight);

            if (fullLayout == null)
            {
                fullLayout = new Full(size);
            }
            if (RemoveExistingLayout(fullLayout.GetType()))
            {
                fullLayout.GraphGrid.Children.Add(graphWindow);
                fullLayout.VideoGrid.Children.Add(videoWindow);
                fullLayout.RawDataGrid.Children.Add(rawDataWindow);
                fullLayout.SessionDataGrid.Children.Add(sessionDataWindow);
                if (gplotWindow != null)
                {
                    fullLayout.AccelGrid.Children.Add(gplotWindow);
                }
                fullLayout.TrackGrid.Children.Add(trackWindow);


                mainGrid.Children.Add(fullLayout);
            }
            ResizeLayout(fullLayout, size);
            Dispatcher.BeginInvoke(new Action(() => graphWindow.Focus()), DispatcherPriority.ContextIdle);
        }

        /// <summary>
        /// Graph layout holds the graph, raw data and session data windows but no video or track
        /// window; focus goes to the graph.
        /// </summary>
        private void SetGraphLayout()
        {
            Size size = new Size(mainGrid.ActualWidth, mainGrid.ActualHeight);

            if (graphLayout == null)
            {
                graphLayout = new Graph(size);
            }
            if (RemoveExistingLayout(graphLayout.GetType()))
            {
                graphLayout.GraphGrid.Children.Add(graphWindow);
                graphLayout.RawDataGrid.Children.Add(rawDataWindow);
                graphLayout.SessionDataGrid.Children.Add(sessionDataWindow);

                mainGrid.Children.Add(graphLayout);
            }
            ResizeLayout(graphLayout, size);
            Dispatcher.BeginInvoke(new Action(() => graphWindow.Focus()), DispatcherPriority.ContextIdle);
        }

        /// <summary>
        /// Holds only the graph and video windows, resized to mainGrid like the other sized
        /// layouts.
        /// </summary>
        private void SetVidGraphLayout()
        {
            Size size = new Size(mainGrid.ActualWidth, mainGrid.ActualHeight);

            if (vidGraphLayout == null)
            {
                vidGraphLayout = new VidGraph(size);
            }
            if (RemoveExistingLayout(vidGraphLayout.GetType()))
            {
                vidGraphLayout.GraphGrid.Children.Add(graphWindow);
                vidGraphLayout.VideoGrid.Children.Add(videoWindow);

                mainGrid.Children.Add(vidGraphLayout);
            }
            ResizeLayout(vidGraphLayout, size);
            Dispatcher.BeginInvoke(new Action(() => graphWindow.Focus()), DispatcherPriority.ContextIdle);
        }

        /// <summary>
        /// The graph window goes into the layout's own mainGrid field, not this window's mainGrid.
        /// GraphOnly is built without a size and is not resized here.
        /// </summary>
        private void SetGraphOnlyLayout()
        {
            if (graphOnlyLayout == null)
            {
                graphOnlyLayout = new GraphOnly();
            }
            if (RemoveExistingLayout(graphOnlyLayout.GetType()))
            {
                graphOnlyLayout.mainGrid.Children.Add(graphWindow);

                mainGrid.Children.Add(graphOnlyLayout);
            }
            Dispatcher.BeginInvoke(new Action(() => graphWindow.Focus()), DispatcherPriority.ContextIdle);
        }

        /// <summary>
        /// Qualified as Layouts.Session to tell it apart from the Session type used as session tab
        /// content further down. Only the session data window is placed in it.
        /// </summary>
        private void SetSessionOnlyLayout()
        {
            if (sessionLayout == null)
            {
                sessionLayout = new Layouts.Session();
            }
            if (RemoveExistingLayout(sessionLayout.GetType()))
            {
                sessionLayout.mainGrid.Children.Add(sessionDataWindow);

                mainGrid.Children.Add(sessionLayout);
            }
            Dispatcher.BeginInvoke(new Action(() => sessionDataWindow.Focus()), DispatcherPriority.ContextIdle);
        }

        /// <summary>
        /// Track layout holds only the track window and, like the other unsized layouts, skips
        /// ResizeLayout.
        /// </summary>
        private void SetTrackOnlyLayout()
        {
            if (trackLayout == null)
            {
                trackLayout = new Track();
            }
            if (RemoveExistingLayout(trackLayout.GetType()))
            {
                trackLayout.mainGrid.Children.Add(trackWindow);

                mainGrid.Children.Add(trackLayout);
            }
            Dispatcher.BeginInvoke(new Action(() => trackWindow.Focus()), DispatcherPriority.ContextIdle);
        }

        /// <summary>
        /// Holds all five main windows, including track, but focus goes to the track window rather
        /// than the graph.
        /// </summary>
        private void SetTrackVidLayout()
        {
            Size size = new Size(mainGrid.ActualWidth, mainGrid.ActualHeight);

            if (trackVidLayout == null)
            {
                trackVidLayout = new TrackVid(size);
            }
            if (RemoveExistingLayout(trackVidLayout.GetType()))
            {
                trackVidLayout.GraphGrid.Children.Add(graphWindow);
                trackVidLayout.VideoGrid.Children.Add(videoWindow);
                trackVidLayout.RawDataGrid.Children.Add(rawDataWindow);
                trackVidLayout.SessionDataGrid.Children.Add(sessionDataWindow);
                trackVidLayout.TrackGrid.Children.Add(trackWindow);

                mainGrid.Children.Add(trackVidLayout);
            }
            ResizeLayout(trackVidLayout, size);

            Dispatcher.BeginInvoke(new Action(() => trackWindow.Focus()), DispatcherPriority.ContextIdle);
        }

        /// <summary>
        /// The track window goes into the grid named TrackMap. The raw data window is not placed in
        /// this layout.
        /// </summary>
        private void SetGraphMapSessionVideoLayout()
        {
            Size size = new Size(mainGrid.ActualWidth, mainGrid.ActualHeight);

            if (graphMapSessionVideo == null)
            {
                graphMapSessionVideo = new GraphMapSessionVideo(size);
            }
            if (RemoveExistingLayout(graphMapSessionVideo.GetType()))
            {
                graphMapSessionVideo.GraphGrid.Children.Add(graphWindow);
                graphMapSessionVideo.TrackMap.Children.Add(trackWindow);
                graphMapSessionVideo.SessionDataGrid.Children.Add(sessionDataWindow);
                graphMapSessionVideo.VideoGrid.Children.Add(videoWindow);

                mainGrid.Children.Add(graphMapSessionVideo);
            }
            ResizeLayout(graphMapSessionVideo, size);
            Dispatcher.BeginInvoke(new Action(() => graphWindow.Focus()), DispatcherPriority.ContextIdle);
        }
        #endregion

        #region Resize
        /// <summary>
        /// Restoring or maximising the window moves ribbon focus back to the graph window;
        /// minimising leaves focus alone.
        /// </summary>
        private void OnWindowStateChanged(object sender, EventArgs e)
        {
            if (WindowState != WindowState.Minimized)
            {
                ResetRibbonFocusToGraphWindow();
            }
        }

        /// <summary>
        /// Forwards a size change only when a single ILayout is showing. An event whose previous
        /// and new sizes both equal the pair last handled by ResizeLayout is skipped. For example,
        /// after 800x600 to 1024x768 has been recorded, a second event carrying exactly 800x600 to
        /// 1024x768 is ignored, but 1024x768 to 1280x800 goes through.
        /// </summary>
        void OnMainGridSizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (mainGrid.Children.Count == 1 && mainGrid.Children[0] is ILayout)
            {
                if (e.PreviousSize.Width != previousLayoutSize.Width
                    || e.PreviousSize.Height != previousLayoutSize.Height
                    || e.NewSize.Width != newLayoutSize.Width
                    || e.NewSize.Height != newLayoutSize.Height)
                {
                    ResizeLayout(e.PreviousSize, e.NewSize);
                }
            }
        }

        /// <summary>
        /// Resizes from the layout's rendered size to the target, and only when they differ. For
        /// example, a layout still at 800x600 in a 1024x768 grid is resized, while one already at
        /// 1024x768 is left alone. A layout created but not yet measured has zero ActualWidth,
        /// which the ILayout overload then rejects; a non-ILayout element becomes null and is
        /// rejected the same way.
        /// </summary>
        private void ResizeLayout(FrameworkElement layout, Size newSize)
        {
            Size size = new Size(layout.ActualWidth, layout.ActualHeight);
            if (newSize != size)
            {
                ResizeLayout(layout as ILayout, size, newSize);
            }
        }

        /// <summary>
        /// Used by the SizeChanged handler with the event's own sizes. The first child is taken as
        /// the layout, and a child that is not an ILayout becomes null and is ignored further on.
        /// </summary>
        private void ResizeLayout(Size previousSize, Size newSize)
        {
            if (mainGrid.Children.Count > 0)
            {
                ResizeLayout(mainGrid.Children[0] as ILayout, previousSize, newSize);
            }
        }

        /// <summary>
        /// The single place where a resize is applied. A missing layout, or a zero width or height
        /// on either side (as before the first layout pass), cancels the call and leaves the
        /// recorded sizes unchanged. The sizes are stored before the layout is called so that
        /// OnMainGridSizeChanged can recognise a repeat. The layout is given the old size through
        /// PrepareForResize before UpdateAfterResize gets the new one.
        /// </summary>
        private void ResizeLayout(ILayout layout, Size previousSize, Size newSize)
        {
            if (layout == null || previousSize.Width == 0 || previousSize.Height == 0 ||
                newSize.Width == 0 || newSize.Height == 0)
            {
                return;
            }

            previousLayoutSize = previousSize;
            newLayoutSize = newSize;
            layout.PrepareForResize(previousSize);
            layout.UpdateAfterResize(newSize);
        }
        #endregion

        #region File Menu
        #region Recent Files
        private void RibbonHighlightingList_MostRecentFileSelected(object sender, RoutedEventArgs e)
        {
            // The menu item's Description carries the full path. An existing file is registered
            // again as a recent file and loaded; a path that no longer exists is removed from the
            // list and not loaded.
            string filename = ((Fluent.MenuItem)e.Source).Description;
            if (File.Exists(filename))
            {
                defaultFiles.AddNewRecentFile(filename);
                Load(filename);
            }
            else
            {
                defaultFiles.RemoveRecentFile(filename);
            }
        }
        #endregion

        #region Load Data
        private void IsNotLoadingData(object sender, CanExecuteRoutedEventArgs e)
        {
            // Load commands are disabled while any load is in progress.
            e.CanExecute = LoadingData == LoadingInfo.NotLoading;
        }

        private void OnLoad(object sender, RoutedEventArgs e)
        {
            Load();
        }

        private void OnLoadSplits(object sender, RoutedEventArgs e)
        {
            // Both split commands pass an empty file name; they differ only in whether the file's
            // split information is used.
            LoadFileWhenInitialized(string.Empty, UseFileSplitInformation.Yes);
        }

        private void OnLoadTrackOutline(object sender, RoutedEventArgs e)
        {
            LoadFileWhenInitialized(string.Empty, UseFileSplitInformation.No);
        }
        #endregion

        #region Session Data
        /// <summary>
        /// Copies the whole tree under sourceDir into targetDir without deleting anything. If any
        /// file copy failed, a second walk copies targetDir back over sourceDir using the same
        /// relative paths. The shared flag is not reset between the walks, and its final value is
        /// not returned.
        /// </summary>
        private void BackUpDirectory(string sourceDir, string targetDir)
        {
            bool result = true;
            WalkDirTree(sourceDir, sourceDir, targetDir, false, ref result);
            if (!result)
            {
                WalkDirTree(targetDir, targetDir, sourceDir, false, ref result);
            }
        }

        /// <summary>
        /// Copies sourceDir into targetDir recursively, keeping each file's path relative to
        /// absoluteRoot; with deleteSource it moves the files instead. A failed copy, delete or
        /// directory removal only clears the result flag, and the walk goes on with the rest of the
        /// tree. Files are handled before subdirectories, and a directory is removed only after its
        /// subtree, so with deleteSource the emptied directories go bottom-up.
        /// </summary>
        private void WalkDirTree(string absoluteRoot, string sourceDir, string targetDir, bool deleteSource, ref bool result)
        {
            string targetPath;
            foreach (string file in Directory.GetFiles(sourceDir, "*.*"))
            {
                Helper.WaitForPriority();
                targetPath = string.Empty;
                if (absoluteRoot != sourceDir)
                {
                    // Strips the root and its separator to get the relative folder. For example,
                    // root C:\Data and source C:\Data\Runs\A give Runs\A, so the file lands in
                    // targetDir\Runs\A\name.
                    targetPath = sourceDir.Remove(0, absoluteRoot.Length + 1);
                    targetPath = Path.Combine(targetDir, targetPath);
                    targetPath = Path.Combine(targetPath, Path.GetFileName(file));
                }
                else
                {
                    targetPath = Path.Combine(targetDir, Path.GetFileName(file));
                }

                // The target folder is created per file, so a source directory with no files in
                // its subtree produces no target folder.
                if (!Directory.Exists(Path.GetDirectoryName(targetPath)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(targetPath));
                }
                try
                {
                    // Overwrites any file already at the target. The source is deleted only when
                    // the copy succeeded, since the delete follows the copy inside the same try.
                    File.Copy(file, targetPath, true);
                    if (deleteSource)
                    {
                        File.Delete(file);
                    }
                }
                catch
                {
                    result = false;
                }
            }

            foreach (string directory in Directory.GetDirectories(sourceDir))
            {
                WalkDirTree(absoluteRoot, directory, targetDir, deleteSource, ref result);
            }

            if (deleteSource)
            {
                try
                {
                    // A non-recursive delete fails if anything is left, such as a file whose copy
                    // or delete failed; that failure only clears the flag.
                    Directory.Delete(sourceDir);
                }
                catch
                {
                    result = false;
                }
            }
        }
        #endregion

        #region Session
        private void SessionCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Before the window is loaded, or while there is no session window, CanExecute keeps
            // its default of false.
            if (!IsLoaded || sessionDataWindow == null)
            {
                return;
            }
            e.CanExecute = sessionDataWindow.sessionDataControl.Sessions.Any();
        }

        private void OnClearAll(object sender, RoutedEventArgs e)
        {
            // With no sessions the method returns without asking. Otherwise it asks for
            // confirmation using prompt and caption text from the application resources.
            if (!sessionDataWindow.sessionDataControl.Sessions.Any())
            {
                return;
            }
            if (MessageBox.Show(Application.Current.Resources["ClearAllSessionsPrompt"].ToString(), Application.Current.Resources["ClearAllSessionsCaption"].ToString(),
                MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                ClearAllProgramatically();
            }
        }

        /// <summary>
        /// Public entry that clears without prompting. It resets the video position in three places
        /// (the video window, the videoPosition field and the slider) along with session data, the
        /// progress stack and the track database list.
        /// </summary>
        public void ClearAllProgramatically()
        {
            sessionDataWindow.ClearData();
            videoWindow.ResetPosition();
            videoPosition = 0;
            VideoPositionSlider.Value = 0;
            Progress.ClearStack();
            RibbonTrackDatabaseControl.SetListItems(null);
        }
        #endregion

        #region Tools
        private void OnFileTransfer(object sender, RoutedEventArgs e)
        {
            TransferFiles();
        }
        #endregion

        #region Help
        void OnQuickStartVideo(object sender, RoutedEventArgs e)
        {
            OpenQuickStartVideo();
        }

        void OnSoftwareGuide(object sender, RoutedEventArgs e)
        {
            OpenSoftwareGuide();
        }

        void OnCheckForUpdates(object sender, RoutedEventArgs e)
        {
            CheckForUpdates();
        }
        #endregion

        #region Exit & About
        private void Exit_Executed(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void About_Executed(object sender, RoutedEventArgs e)
        {
            About about = new About()
            {
                Owner = this
            };
            about.ShowDialog();
        }
        #endregion
        #endregion

        #region Playback Controls

        #region Play
        private void OnPlayVideo(object sender, ExecutedRoutedEventArgs e)
        {
            // Play, Pause and PlayPause all call the same PlayPause(true) toggle on the video
            // window.
            videoWindow.PlayPause(true);
        }
        #endregion

        #region Pause
        private void OnPauseVideo(object sender, EventArgs e)
        {
            videoWindow.PlayPause(true);
        }
        #endregion

        #region Move Backward
        private void OnMoveBackwardCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Page moves are disabled while playback is running; the forward command uses the same
            // rule.
            e.CanExecute = !appSettings.IsPlaying;
        }

        private void OnMoveBackward(object sender, ExecutedRoutedEventArgs e)
        {
            // Moving backward is a page-up scroll routed through OnChartScroll like the arrow
            // scrolls.
            OnChartScroll(ChartScrollDirections.PageUp);
        }
        #endregion

        #region Stop
        private void OnStop(object sender, ExecutedRoutedEventArgs e)
        {
            videoWindow.Stop(true);
        }

        private void OnPlayPause(object sender, ExecutedRoutedEventArgs e)
        {
            videoWindow.PlayPause(true);
        }
        #endregion

        #region Move Forward
        private void OnMoveForwardCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !appSettings.IsPlaying;
        }

        private void OnMoveForward(object sender, ExecutedRoutedEventArgs e)
        {
            OnChartScroll(ChartScrollDirections.PageDown);
        }
        #endregion
        #endregion

        #region Chart Controls

        #region Scroll
        private void OnScrollLeft(object sender, ExecutedRoutedEventArgs e)
        {
            OnChartScroll(ChartScrollDirections.Left);
        }

        private void OnScrollRight(object sender, ExecutedRoutedEventArgs e)
        {
            OnChartScroll(ChartScrollDirections.Right);
        }

        private void OnScrollUp(object sender, ExecutedRoutedEventArgs e)
        {
            OnChartScroll(ChartScrollDirections.Up);
        }

        private void OnScrollDown(object sender, ExecutedRoutedEventArgs e)
        {
            OnChartScroll(ChartScrollDirections.Down);
        }

        /// <summary>
        /// Sends the scroll to the chart matching the selected ribbon tab. On the Graph or Track
        /// tab the scroll is sent as if Control were held; on any other tab the graph window
        /// scrolls with no modifier.
        /// </summary>
        private void OnChartScroll(ChartScrollDirections scrollDirection)
        {
            if (ribbon.SelectedTabItem == GraphTab)
            {
                graphWindow.ChartScroll(scrollDirection, ModifierKeys.Control);
            }
            else if (ribbon.SelectedTabItem == TrackTab)
            {
                trackWindow.ChartScroll(scrollDirection, ModifierKeys.Control);
            }
            else
            {
                graphWindow.ChartScroll(scrollDirection, ModifierKeys.None);
            }
        }
        #endregion

        #region Zoom
        private void OnZoomOut(object sender, ExecutedRoutedEventArgs e)
        {
            OnChartZoom(ChartZoomDirections.Out);
        }

        private void OnZoomIn(object sender, ExecutedRoutedEventArgs e)
        {
            OnChartZoom(ChartZoomDirections.In);
        }

        private void OnZoomFull(object sender, ExecutedRoutedEventArgs e)
        {
            OnChartZoom(ChartZoomDirections.Full);
        }

        /// <summary>
        /// Zoom is applied only on the Graph or Track tab; on any other tab the command does
        /// nothing.
        /// </summary>
        private void OnChartZoom(ChartZoomDirections zoomDirection)
        {
            if (ribbon.SelectedTabItem == GraphTab)
            {
                graphWindow.ChartZoom(zoomDirection);
            }
            else if (ribbon.SelectedTabItem == TrackTab)
            {
                trackWindow.ChartZoom(zoomDirection);
            }
        }

        private void OnMouseZoom(object sender, ExecutedRoutedEventArgs e)
        {
            // Mouse zoom always targets the graph window, whichever tab is selected.
            graphWindow.SetMouseZoomBoth();
        }
        #endregion

        #region Track
        private void OnShowCircuitTrackScale(object sender, ExecutedRoutedEventArgs e)
        {
            // The track window is set from the current appSettings value instead of being toggled
            // here; centring on the vehicle below works the same way.
            trackWindow.ShowScale(appSettings.ShowCircuitTrackScale);
        }

        private void OnCentreOnVehicle(object sender, ExecutedRoutedEventArgs e)
        {
            trackWindow.CentreOnVehicle(appSettings.CentreOnVehicle);
        }
        #endregion
        #endregion

        #region Open Editors

        // Edit session information
        private void OnEditSessionInformationCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Enabled only when a session tab is selected, FileData has an entry at that index,
            // and the file behind it is in VBO format. The tab index is used directly as the
            // FileData index, so tab order and FileData order must match. With 2 files loaded,
            // index 1 passes (2 >= 2) and index 2 fails.
            int selectedTabIndex = sessionDataWindow.sessionDataControl.tabControl.SelectedIndex;
            Session selectedContent = sessionDataWindow.sessionDataControl.tabControl.SelectedContent as Session;
            if (selectedTabIndex >= 0 && selectedContent != null && appFileData.FileData.Count >= selectedTabIndex + 1)
            {
                FileInfo fileInfo = appFileData.FileData[selectedTabIndex].Data.Details.TheFile;
                if (fileInfo != null && Helper.GetFileFormat(fileInfo.FullName) == FileFormat.VBO)
                {
                    e.CanExecute = true;
                }
            }
        }

        /// <summary>
        /// Builds a SessionData from the selected file's calculated values and session tab, then
        /// passes it through the file's session data and circuit details sections before showing
        /// the editor. The reads are nested callbacks, so circuit details are read after session
        /// data and the dialog opens only after both. On OK the save runs on a task while the
        /// window is disabled with a wait cursor, and both are restored through the Dispatcher once
        /// the save returns.
        /// </summary>
        private void OnEditSessionInformation(object sender, ExecutedRoutedEventArgs e)
        {
            int selectedTabIndex = sessionDataWindow.sessionDataControl.tabControl.SelectedIndex;
            Session selectedContent = sessionDataWindow.sessionDataControl.tabControl.SelectedContent as Session;
            if (selectedTabIndex >= 0 && selectedContent != null)
            {
                FileData selectedFile = appFileData.FileData[selectedTabIndex];
                FileInfo fileInfo = selectedFile.Data.Details.TheFile;

                if (fileInfo != null && Helper.GetFileFormat(fileInfo.FullName) == FileFormat.VBO)
                {
                    // TotalTime takes the last elapsed-time sample, and the lap count and best lap
                    // come from the selected session tab.
                    SessionData data = new SessionData
                    {
                        FileName = Path.GetFileName(fileInfo.FullName),
                        TotalTime = (double)selectedFile.Calculated.ElapsedTimeSeconds.Last(),
                        LapCount = selectedContent.GetNumberOfLaps(),
                        BestLapTime = selectedContent.GetFastestLapLength(),
                        CountryName = appFileData.CountryName,
                        CircuitName = appFileData.CircuitName
                    };

                    // Get the session section from the file so we pre-populate some values
                    MelmevoDataFile.ReadFileSection(fileInfo.FullName, "[session data]", fsargs =>
                    {
                        // A missing section, or a null section list, leaves the values built above
                        // unchanged.
                        MelmevoDataFile.File.Section sessionSection = fsargs.FileSections?.FirstOrDefault();
                        if (sessionSection != null)
                        {
                            Helper.ReadSessionData(data, sessionSection);
                        }

                        MelmevoDataFile.ReadFileSection(fileInfo.FullName, "[circuit details]", fsargs2 =>
                        {
                            MelmevoDataFile.File.Section circuitSection = fsargs2.FileSections?.FirstOrDefault();
                            if (circuitSection != null)
                            {
                                Helper.ReadCircuitDetails(data, circuitSection);
                            }

                            SessionInformationEditor sei = new SessionInformationEditor(data)
                            {
                                Owner = this
                            };
                            if (sei.ShowDialog() == true)
                            {
                                // The window stays disabled while the file is written, so no other
                                // command can act on it until the Dispatcher callback re-enables
                                // it.
                                Mouse.OverrideCursor = Cursors.Wait;
                                IsEnabled = false;
                                Task.Factory.StartNew(() =>
                                {
                                    Helper.SaveSessionData(fileInfo.FullName, data);
                                    Dispatcher.BeginInvoke(new Action(() =>
                                    {
                                        IsEnabled = true;
                                        Mouse.OverrideCursor = null;
                                    }));
                                });
                            }
                        }
                        );
                    }
                    );
                }
            }
        }

        private void OnRenameCurrentSession(object sender, ExecutedRoutedEventArgs e)
        {
            // Renames the file behind the selected tab, and only if that file still exists on
            // disk.
            int selectedTabIndex = sessionDataWindow.sessionDataControl.tabControl.SelectedIndex;
            if (selectedTabIndex >= 0)
            {
                FileInfo fileInfo = appFileData.FileData[selectedTabIndex].Data.Details.TheFile;
                if (fileInfo != null)
                {
                    string filePath = fileInfo.FullName;
                    if (File.Exists(filePath))
                    {
                        RenameFile(filePath);
                    }
                }
            }
        }

        /// <summary>
        /// Asks for a new name, offering the current name without its extension. The original
        /// extension is added unless the user typed it in any case. Nothing happens when the result
        /// equals the old path, ignoring case. For example, data\Lap.vbo renamed to Fast becomes
        /// data\Fast.vbo, while typing fast.VBO keeps that name. An existing file at the new path
        /// is replaced only after confirmation.
        /// </summary>
        void RenameFile(string filePath)
        {
            filePath = Path.GetFullPath(filePath);

            InputQuery iq = new InputQuery((string)Application.Current.Resources["RenameVboFile"], (string)Application.Current.Resources["EnterNewFilename"],
                Path.GetFileNameWithoutExtension(filePath))
            {
                Owner = this
            };
            if (iq.ShowDialog() == true)
            {
                string ext = Path.GetExtension(filePath);
                string newFilePath = Path.Combine(Path.GetDirectoryName(filePath), iq.UserText);
                if (Path.GetExtension(newFilePath).ToUpper() != ext.ToUpper())
                {
                    newFilePath += ext;
                }
                if (newFilePath.ToUpper() != filePath.ToUpper())
                {
                    if (!File.Exists(newFilePath) || MessageBox.Show((string)Application.Current.Resources["ReplaceFileQuery"], (string)Application.Current.Resources["Confirmation"],
                        MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        // The session is closed first so the file can be released. The rename is
                        // posted to the Dispatcher so it runs after the close handler has
                        // finished.
                        CloseCurrentSession();
                        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            bool isWritable = false;
                            var sw = Stopwatch.StartNew();
                            // Polls for up to 5 seconds, sleeping slowUpdateInterval between
                            // tries, until the file is writable. This runs inside the Dispatcher
                            // callback and so holds the UI thread while it waits. After the
                            // timeout one last check is made with the second argument set to true.
                            while (!(isWritable = Helper.CheckIfWritable(filePath, false)) && sw.ElapsedMilliseconds < 5000)
                            {
                                Thread.Sleep(slowUpdateInterval);
                            }
                            sw.Stop();
                            if (isWritable || Helper.CheckIfWritable(filePath, true))
                            {
                                // The file is moved to the new name, the stored session is updated
                                // from the old path to the new one, and the renamed file is then
                                // loaded.
                                Helper.RenameFile(new FileInfo(filePath), iq.UserText, string.Empty, Helper.TransferFileOptions.Move);
                                UpdateCurrentSession(filePath, newFilePath);
                                Load(newFilePath);
                            }
                            else
                            {
                                Load(filePath); // Something has gone wrong but always best to reload the old file
                            }
                        }), DispatcherPriority.Normal);
                    }
                }
            }
        }

        private void CloseCurrentSession()
        {
            // Closes the selected session tab by calling the close button's click handler
            // directly, so the same code runs as for a click. Nothing happens when no tab item is
            // selected.
            if (sessionDataWindow.sessionDataControl.tabControl.SelectedItem is TabItem tabItem)
            {
                sessionDataWindow.sessionDataControl.TabItemClosableCloseButton_Click(tabItem, new RoutedEventArgs());
            }
        }
        #endregion
    }
}
