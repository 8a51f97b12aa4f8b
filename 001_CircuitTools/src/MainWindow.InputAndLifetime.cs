/*
 * Handles the main window's input and lifetime: clicks in child windows, keyboard shortcuts,
 * dropped files, pane maximising, settings changes, and saving state on close. Clicks in a child
 * window select that window's ribbon tab and focus it. Key presses go first to the playback
 * shortcut handlers, then to the layout and command shortcuts, and a Shift+layout key shows a
 * layout only until the key is released. The key handlers share previousLayout, oldTimeStamp and
 * isEnterDown, and the pane toggle keeps its saved sizes in paneSizes and splitterSizes between
 * clicks. Closing saves settings only while Content is enabled, and otherwise cancels the close.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.Licensing;
using Melmevo.Utilities;
using Melmevo.Utilities.Win;
using Melmevo.WPF.Controls;
using Melmevo.WPF.Utilities;
using Fluent;
using Melmevo.WPF.Video;

namespace CircuitTools
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : RibbonWindow, INotifyPropertyChanged, IDisposable
    {
        #region Events

        /// <summary>
        /// Removes each handler before adding it again, so every child window holds one
        /// subscription per event even though this runs on every click. Removing a handler that was
        /// never added does nothing. The loop covers all of appSettings.ChildWindows, not only the
        /// window passed in.
        /// </summary>
        private void AutoSelectRibbonTabOnMouseEnter(ChildWindow selectedWindow)
        {
            foreach (var cw in appSettings.ChildWindows)
            {
                cw.MouseLeftButtonUp -= Cw_AutoSelectRibbonTab;

                // Graph, track and G-plot windows raise their own chart release event, and video
                // windows use MouseUp, so these are hooked as well as the window's
                // MouseLeftButtonUp.
                switch (cw)
                {
                    case GraphWindow graph:
                        graph.MouseLeftButtonUpChart -= CwGraph_AutoSelectRibbonTab;
                        break;
                    case TrackWindow track:
                        track.MouseLeftButtonUpChart -= CwGraph_AutoSelectRibbonTab;
                        break;
                    case GPlotWindow gPlot:
                        gPlot.MouseLeftButtonUpChart -= CwGraph_AutoSelectRibbonTab;
                        break;
                    case VideoWindow video:
                        video.MouseUp -= CwGraph_AutoSelectRibbonTab;
                        break;
                }
            }

            foreach (var cw in appSettings.ChildWindows)
            {
                cw.MouseLeftButtonUp += Cw_AutoSelectRibbonTab;

                switch (cw)
                {
                    case GraphWindow graph:
                        graph.MouseLeftButtonUpChart += CwGraph_AutoSelectRibbonTab;
                        break;
                    case TrackWindow track:
                        track.MouseLeftButtonUpChart += CwGraph_AutoSelectRibbonTab;
                        break;
                    case GPlotWindow gPlot:
                        gPlot.MouseLeftButtonUpChart += CwGraph_AutoSelectRibbonTab;
                        break;
                    case VideoWindow video:
                        video.MouseUp += CwGraph_AutoSelectRibbonTab;
                        break;
                }
            }
        }

        /// <summary>
        /// The sender is either the ChildWindow itself or an element inside it, such as a chart.
        /// The visual tree is walked upward to the enclosing ChildWindow, and clicks that have none
        /// are ignored.
        /// </summary>
        private void CwGraph_AutoSelectRibbonTab(object sender, EventArgs e)
        {
            var childWindow = sender as ChildWindow ?? (sender as DependencyObject)?.FindVisualParent<ChildWindow>();
            if (childWindow == null)
            {
                return;
            }

            SelectRibbonTabItem(childWindow.Ribbon);
            // Handlers are re-attached after the tab changes, and focus then moves to the clicked
            // window.
            AutoSelectRibbonTabOnMouseEnter(childWindow);
            childWindow.Focus();
        }

        private void Cw_AutoSelectRibbonTab(object sender, MouseEventArgs e)
        {
            // The cast holds because AutoSelectRibbonTabOnMouseEnter attaches this handler only to
            // MouseLeftButtonUp of ChildWindow instances.
            SelectRibbonTabItem(((ChildWindow)sender).Ribbon);
            AutoSelectRibbonTabOnMouseEnter((ChildWindow)sender);
        }

        #endregion

        private void UpdateCANChannels()
        {
            rawDataWindow.rawDataControl.UpdateCANChannelList();
        }

        private void OnLayoutIsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            QueueFocusGraphWindow();
        }

        private void QueueFocusGraphWindow()
        {
            // ContextIdle is lower than the render and loaded priorities, so FocusGraphWindow runs
            // after pending layout work and reads each window's settled IsVisible.
            Dispatcher.BeginInvoke(new Action(FocusGraphWindow), System.Windows.Threading.DispatcherPriority.ContextIdle);
        }

        private void FocusGraphWindow()
        {
            // The graph window is preferred. Otherwise the first visible window in ChildWindows
            // order gets focus, and nothing is focused when none is visible.
            ChildWindow window;
            if (graphWindow != null && graphWindow.IsVisible)
            {
                window = graphWindow;
            }
            else
            {
                window = appSettings.ChildWindows.FirstOrDefault(w => w.IsVisible);
            }

            window?.Focus();
        }

        private void OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Runs in the tunnelling preview phase, so focus moves to the control under the
            // pointer before the wheel event reaches it. Focus changes only when the hit visual is
            // itself a Control, not when an inner element such as text is hit.
            Point point = e.GetPosition(this);

            if (VisualTreeHelper.HitTest(this, point).VisualHit is Control control)
            {
                control.Focus();
            }
        }

        #region Drag & Drop

        private void OnDragOver(object sender, DragEventArgs e)
        {
            // The drag is accepted when at least one dropped path is VBO or DBN by
            // Helper.GetFileFormat. Otherwise the drop is refused. The event is marked handled
            // either way.
            if (e.Data != null && e.Data.GetData(DataFormats.FileDrop) is IEnumerable<string> data)
            {
                if (data.Any(f =>
                {
                    var fileFormat = Helper.GetFileFormat(f);
                    return fileFormat == FileFormat.VBO || fileFormat == FileFormat.DBN;
                }))
                {
                    e.Effects = DragDropEffects.Move;
                    e.Handled = true;
                    return;
                }
            }

            e.Effects = DragDropEffects.None;
            e.Handled = true;
        }

        private void OnDrop(object sender, DragEventArgs e)
        {
            var files = (IEnumerable<string>)e.Data.GetData(DataFormats.FileDrop);
            // Only VBO and DBN paths join the filesToLoad queue, in drop order. For example,
            // dropping a.vbo, b.txt and c.dbn queues a.vbo then c.dbn before LoadNextFile starts
            // loading.
            filesToLoad.AddRange(files.Where(f =>
            {
                var fileFormat = Helper.GetFileFormat(f);
                return fileFormat == FileFormat.VBO || fileFormat == FileFormat.DBN;
            }).ToArray());
            LoadNextFile();

            e.Handled = true;
        }

        #endregion

        #region Key Presses

        private void OnContentKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Recorded so that OnContentKeyUp can swallow a Return release whose press this
                // window never saw.
                isEnterDown = true;
            }

            // Playback shortcuts get the first chance. When one of them handles the key, the
            // layout preview below is skipped.
            ProcessKeyDownPlaybackShortcuts(e);
            if (!e.Handled && ((UIElement)Content).IsEnabled)
            {
                // Auto-repeat is throttled through oldTimeStamp, which
                // ProcessKeyDownPlaybackShortcuts also sets. One tick is 100 ns, so a repeat
                // passes only when more than 2,000,000 ticks (0.2 s) have passed since the last
                // accepted key.
                if (!e.IsRepeat || TimeSpan.FromTicks(DateTime.Now.Ticks - oldTimeStamp) > TimeSpan.FromSeconds(0.2))
                {
                    // Shift with a layout key previews that layout. A new preview starts only when
                    // none is active, so the layout saved to return to is never overwritten by a
                    // second preview.
                    if (!previousLayout.HasValue)
                    {
                        if (e.KeyboardDevice.Modifiers.HasFlag(ModifierKeys.Shift))
                        {
                            var layout = GetWindowLayout(e.Key, e.SystemKey);
                            if (layout.HasValue)
                            {
                                // Example: the current layout is Default and Shift+F6 is pressed.
                                // previousLayout becomes Default, CurrentLayout becomes Graph and
                                // the windows are rearranged. Releasing F6 or Shift later restores
                                // Default.
                                previousLayout = appSettings.CurrentLayout;
                                appSettings.CurrentLayout = layout.Value;
                                OnArrangeWindows(this, null);
                                e.Handled = true;
                            }
                        }
                    }
                    oldTimeStamp = DateTime.Now.Ticks;
                }
            }
        }

        private void ProcessKeyDownPlaybackShortcuts(KeyEventArgs e)
        {
            // Handled is set true up front and reset only when no shortcut matches. Arrow keys are
            // also tested on SystemKey, because with Alt held WPF reports Key.System and puts the
            // real key in SystemKey.
            if (((UIElement)Content).IsEnabled)
            {
                if (!e.IsRepeat || TimeSpan.FromTicks(DateTime.Now.Ticks - oldTimeStamp) > TimeSpan.FromSeconds(0.2))
                {
                    e.Handled = true;
                    if (e.Key == Key.Left || e.SystemKey == Key.Left)
                    {
                        // These calls expect graphWindow and videoWindow to exist whenever Content
                        // is enabled. Key.Next and Key.Prior are Page Down and Page Up.
                        graphWindow.ChartScroll(ChartScrollDirections.Left, e.KeyboardDevice.Modifiers);
                    }
                    else if (e.Key == Key.Right || e.SystemKey == Key.Right)
                    {
                        graphWindow.ChartScroll(ChartScrollDirections.Right, e.KeyboardDevice.Modifiers);
                    }
                    else if (e.Key == Key.Home)
                    {
                        graphWindow.ChartScroll(ChartScrollDirections.Home, e.KeyboardDevice.Modifiers);
                    }
                    else if (e.Key == Key.End)
                    {
                        graphWindow.ChartScroll(ChartScrollDirections.End, e.KeyboardDevice.Modifiers);
                    }
                    else if (e.Key == Key.Next)
                    {
                        graphWindow.ChartScroll(ChartScrollDirections.PageDown, e.KeyboardDevice.Modifiers);
                    }
                    else if (e.Key == Key.Prior)
                    {
                        graphWindow.ChartScroll(ChartScrollDirections.PageUp, e.KeyboardDevice.Modifiers);
                    }
                    else if (e.Key == Key.OemPlus)
                    {
                        videoWindow.IncreasePlaybackSpeed();
                    }
                    else if (e.Key == Key.OemMinus)
                    {
                        videoWindow.DecreasePlaybackSpeed();
                    }
                    else if (e.Key != Key.System || e.Key != Key.LeftAlt)
                    {
                        e.Handled = false;
                    }

                    oldTimeStamp = DateTime.Now.Ticks;
                }
            }
        }

        private void OnContentKeyUp(object sender, KeyEventArgs e)
        {
            // A Return release with no matching press in this window is consumed and goes no
            // further. Otherwise the flag is cleared for the next press.
            if (e.Key == Key.Return)
            {
                if (!isEnterDown)
                {
                    e.Handled = true;
                    return;
                }
                isEnterDown = false;
            }

            // Play, pause and stop run on key release, before the command and layout shortcuts
            // below.
            ProcessKeyUpPlaybackShortcuts(e);
            if (!e.Handled && ((UIElement)Content).IsEnabled)
            {
                // Handled is preset true. Only the fall-through branches reset it, so every
                // matched shortcut stops routing.
                e.Handled = true;
                if (e.Key == Key.H)
                {
                    SelectRibbonTabItem(HomeTab);
                }
                else if (e.Key == Key.F1 && (e.KeyboardDevice.Modifiers == ModifierKeys.None))
                {
                    OpenSoftwareGuide();
                }
                else if (e.Key == Key.F2)
                {
                    TransferFiles();
                }
                else if (e.Key == Key.F3 || (e.Key == Key.O && e.KeyboardDevice.Modifiers == ModifierKeys.Control))
                {
                    Load();
                }
                else if (e.Key == Key.N && e.KeyboardDevice.Modifiers == ModifierKeys.Control)
                {
                    OnClearAll(null, null);
                }
                else if (e.Key == Key.G && e.KeyboardDevice.Modifiers == ModifierKeys.Control)
                {
                    ShowStartFinishWizard();
                }
                else if (e.Key == Key.T && e.KeyboardDevice.Modifiers == ModifierKeys.Control)
                {
                    appSettings.IsHDSpeedOverlayDisplayed = !appSettings.IsHDSpeedOverlayDisplayed;
                }
                else if (e.Key == Key.R)
                {
                    ShowRibbonBar();
                }
                else if (e.Key == Key.Tab)
                {
                    // Cycles the ribbon tabs and wraps around. With four tabs, index 3 goes to 0.
                    // If the selected tab is not in Tabs, IndexOf gives -1 and the next index is
                    // 0.
                    var currentIndex = ribbon.Tabs.IndexOf(ribbon.SelectedTabItem);
                    currentIndex = currentIndex < ribbon.Tabs.Count - 1 ? currentIndex + 1 : 0;
                    SelectRibbonTabItem(ribbon.Tabs[currentIndex]);
                }
                else if (previousLayout.HasValue && (GetWindowLayout(e.Key, e.SystemKey).HasValue || e.Key == Key.LeftShift || e.Key == Key.RightShift))
                {
                    appSettings.CurrentLayout = previousLayout.Value;
                    OnArrangeWindows(this, null);
                    previousLayout = null;
                }
                else if (!e.KeyboardDevice.Modifiers.HasFlag(ModifierKeys.Shift))
                {
                    // Releasing a layout key without Shift switches layout for good and also
                    // selects the matching ribbon tab.
                    var layout = GetWindowLayout(e.Key, e.SystemKey);
                    if (layout.HasValue)
                    {
                        appSettings.CurrentLayout = layout.Value;
                        OnArrangeWindows(this, null);
                        SelectRibbonTabItem(GetRibbonTab(appSettings.CurrentLayout));
                    }
                    else if (e.Key != Key.System || e.Key != Key.LeftAlt)
                    {
                        e.Handled = false;
                    }
                }
                else if (e.Key != Key.System || e.Key != Key.LeftAlt)
                {
                    e.Handled = false;
                }

            }
        }

        private void ProcessKeyUpPlaybackShortcuts(KeyEventArgs e)
        {
            if (((UIElement)Content).IsEnabled)
            {
                e.Handled = true;
                // Space and Enter/Return toggle playback, and Backspace and NumPad0 stop it. The
                // graph's limits are refreshed after each, so the chart follows the playback
                // state.
                if (e.Key == Key.Space)
                {
                    videoWindow.PlayPause(true);
                    graphWindow.LimitsChanged();
                }
                else if (e.Key == Key.Enter || e.Key == Key.Return)
                {
                    videoWindow.PlayPause(true);
                    graphWindow.LimitsChanged();
                }
                else if (e.Key == Key.Back || e.Key == Key.NumPad0)
                {
                    videoWindow.Stop(true);
                    graphWindow.LimitsChanged();
                }
                else if (!(bool)typeof(KeyEventArgs).InvokeMember(
                    "IsExtendedKey",
                    BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.GetProperty,
                    null, e, null) //Insert "Zero" test. If the Insert key was pressed and ISN'T an extended key, then it must be "Zero" on the Numpad
                    && e.Key == Key.Insert) //Insert "Zero" test
                {
                    videoWindow.Stop(true);
                    graphWindow.LimitsChanged();
                }
                else if (e.Key != Key.System || e.Key != Key.LeftAlt)
                {
                    e.Handled = false;
                }
            }
        }

        /// <summary>
        /// Maps F4–F12 to layouts and returns null for any other key. Windows delivers F10 as a
        /// system key, so WPF reports Key.System and the F10 arrives in systemKey.
        /// </summary>
        private static WindowLayouts? GetWindowLayout(Key key, Key systemKey)
        {
            switch (key)
            {
                case Key.F4: return WindowLayouts.Default;
                case Key.F5: return WindowLayouts.Video;
                case Key.F6: return WindowLayouts.Graph;
                case Key.F7: return WindowLayouts.GraphMapSessionVideo;
                case Key.F8: return WindowLayouts.VidGraph;
                case Key.F9: return WindowLayouts.GraphOnly;
                case Key.System:
                    if (systemKey == Key.F10)
                    {
                        return WindowLayouts.Session;
                    }
                    break;
                case Key.F11: return WindowLayouts.Track;
                case Key.F12: return WindowLayouts.TrackVid;
            }

            return null;
        }

        /// <summary>
        /// Layouts without a tab of their own fall back to Home, for example GraphMapSessionVideo
        /// (F7) and VidGraph (F8).
        /// </summary>
        private RibbonTabItem GetRibbonTab(WindowLayouts layout)
        {
            switch (layout)
            {
                case WindowLayouts.Video:
                    return VideoTab;
                case WindowLayouts.GraphOnly:
                    return GraphTab;
                case WindowLayouts.Session:
                    return SessionDataTab;
                case WindowLayouts.Track:
                    return TrackTab;
                default:
                    return HomeTab;
            }
        }

        private void OnMainWindowContentRendered(object sender, EventArgs e)
        {
            // Until the video player's channels are initialised, the saved layout is kept in
            // initialLayout and the Default layout is used for now.
            if (!VideoPlayer.AreChannelsInitialized)
            {
                initialLayout = appSettings.CurrentLayout;
                appSettings.CurrentLayout = WindowLayouts.Default;
            }

            // The window becomes fully opaque only after its content has rendered, and then the
            // child windows are arranged.
            Opacity = 1;
            OnArrangeWindows(this, null);
        }
        #endregion

        #region CAN

        private void RawDataControl_ChannelsUpdated(object sender, ChannelsDataChangedEventArgs e)
        {
            sessionDataWindow.UpdateShowChannels(e);
        }

        private void SessionDataWindow_ChannelsDataChanged(object sender, ChannelsDataChangedExtraEventArgs e)
        {
            // PushStatus and PopStatus are paired with the same resource string around both
            // updates. The graph is updated before the raw data view.
            Progress.PushStatus(Application.Current.Resources["UpdatingRuns"] as string);
            graphWindow.ChannelsDataChanged(e);
            rawDataWindow.ChannelsDataChanged();
            Progress.PopStatus(Application.Current.Resources["UpdatingRuns"] as string);
        }

        #endregion

        private void TransferFiles()
        {
            // The dialog appears in the taskbar only when the main window itself is not visible.
            // Files are loaded only when the dialog closes with a true result.
            FileTransferDialogBox window = new FileTransferDialogBox { Owner = this, ShowInTaskbar = !IsVisible };
            window.ShowDialog();

            if (window.DialogResult.Value)
            {
                Load();
            }
        }

        private void OnReadComments(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog { Filter = (string)Application.Current.Resources["VBOFileFilter"] };
            if (openFileDialog.ShowDialog().Value)
            {
                // Only the [Comments] section of the chosen file is read. The result arrives
                // through the static ReadFileSectionComplete event in
                // File_MelmevoDataFileSectionLoaded.
                Melmevo.FileRoutines.MelmevoDataFile.ReadFileSectionComplete += new EventHandler<Melmevo.FileRoutines.MelmevoDataFile.ReadFileSectionCompleteEventArgs>(File_MelmevoDataFileSectionLoaded);
                Melmevo.FileRoutines.MelmevoDataFile.ReadFileSection(openFileDialog.FileName, "[Comments]");
            }
        }

        private void OpenSoftwareGuide()
        {
            // The guide is looked for in a Documentation folder next to the executing assembly. If
            // the file is missing, the F1 shortcut does nothing.
            string softwareGuidePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Documentation", "Circuit Tools Software Guide - English.pdf");
            if (File.Exists(softwareGuidePath))
            {
                // UseShellExecute lets the shell open the PDF with whatever program is associated
                // with that file type.
                Process.Start(new ProcessStartInfo(softwareGuidePath) { UseShellExecute = true });
            }
        }

        private void CheckForUpdates()
        {
            try
            {
                // The update check runs on a thread-pool thread, off the UI thread. The usage
                // logger push is handed to GetUpdates as a callback.
                ThreadPool.QueueUserWorkItem(x =>
                {
                    Updater updater = new Updater(this, true);
                    updater.GetUpdates(() => SoftwareUsageLogger.Instance.Push(null, null));
                });
            }
            catch (Exception exception)
            {
                Logger.LogException(exception);
            }
        }

        private void OpenQuickStartVideo()
        {
            new QuickStart().ShowDialog();
        }

        #region Fluent Ribbon

        private void SelectRibbonTabItem(RibbonTabItem tabItem)
        {
            // Relies on the Fluent ribbon template parts PART_RibbonTabControl and PART_Popup. If
            // either is missing, no tab is selected.
            if (ribbon.Template.FindName("PART_RibbonTabControl", ribbon) is RibbonTabControl ribbonTabControl)
            {
                if (ribbonTabControl.Template.FindName("PART_Popup", ribbonTabControl) is System.Windows.Controls.Primitives.Popup popup)
                {
                    // On a minimised ribbon, selecting a tab would open its drop-down. Hiding the
                    // popup and closing the drop-down switches the tab without showing it. The
                    // expanded branch makes the popup visible again in case it was hidden earlier.
                    if (ribbon.IsMinimized)
                    {
                        popup.Visibility = Visibility.Hidden;
                        ribbon.SelectedTabItem = tabItem;
                        ribbonTabControl.IsDropDownOpen = false;
                    }
                    else
                    {
                        popup.Visibility = Visibility.Visible;
                        ribbon.SelectedTabItem = tabItem;
                    }
                }
            }
        }

        #endregion

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name. The beginInvoke flag is passed to
        /// the Raise extension unchanged.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName]string propertyName = null, bool beginInvoke = false)
        {
            PropertyChanged.Raise(this, propertyName, beginInvoke);
        }

        protected void OnPropertyChangedUI([CallerMemberName]string propertyName = null, InvokeMode invokeMode = InvokeMode.BeginInvoke)
        {
            PropertyChanged.RaiseOnUI(this, propertyName, invokeMode);
        }

        protected void ClearPropertyChanged()
        {
            // Drops every subscriber at once.
            PropertyChanged = null;
        }

        #endregion

        #region Dispose

        private void OnMainWindowClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Closing goes ahead only while Content is enabled. Otherwise the close is cancelled
            // and nothing is saved.
            if (((UIElement)Content).IsEnabled)
            {
                if (appSettings.IsPlaying)
                {
                    videoWindow.Stop(true);
                }

                #region Save

                SaveGridSettings();

                // Writes one full path per line to Recent Files List.TXT under
                // LocalApplicationData, Company, Title and Recent Files, replacing the file's
                // contents. When the list is empty the file is not touched, so an earlier list
                // stays on disk.
                if (defaultFiles.RecentFilesList.Count > 0)
                {
                    AssemblyInfo info = new AssemblyInfo(Assembly.GetEntryAssembly());
                    string folder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                    folder = folder + $"\\{info.Company}\\{info.Title}\\Recent Files";
                    if (!Directory.Exists(folder))
                    {
                        Directory.CreateDirectory(folder);
                    }

                    using (TextWriter tw = new StreamWriter(folder + "\\Recent Files List.TXT"))
                    {
                        foreach (MostRecentFile m in defaultFiles.RecentFilesList)
                        {
                            tw.WriteLine(m.FullName);
                        }
                    }
                }

                defaultFiles.Save();
                // The ribbon state is copied into appSettings before Save so that it is stored
                // with the other settings.
                appSettings.RibbonIsMinimised = ribbon.IsMinimized;
                appSettings.RibbonShowQuickAccessToolbarOnTop = ribbon.ShowQuickAccessToolBarAboveRibbon;
                appSettings.Save();

                WindowSizeAndLocation windowSizesAndLocations = (WindowSizeAndLocation)Application.Current.Resources["WindowSizesAndLocations"];
                windowSizesAndLocations.ApplicationLocation = new Point(Left, Top);
                windowSizesAndLocations.ApplicationSize = new Size(Width, Height);
                windowSizesAndLocations.ApplicationState = WindowState;
                windowSizesAndLocations.ApplicationSaved = true;
                windowSizesAndLocations.Save();
                // The restart handler is attached to Application.Exit, so it runs only when the
                // application really exits. cmd runs ping four times, which takes about three
                // seconds, and then starts the same executable with restartArguments.
                if (restartRequired)
                {
                    Application.Current.Exit += (s, a) =>
                    {
                        ProcessStartInfo startInfo = new ProcessStartInfo()
                        {
                            Arguments = "/C ping 127.0.0.1 -n 4 && \"" + Environment.ProcessPath + "\" " + restartArguments,
                            WindowStyle = ProcessWindowStyle.Hidden,
                            CreateNoWindow = true,
                            FileName = "cmd.exe"
                        };

                        Process.Start(startInfo);
                    };
                }
                #endregion
            }
            else
            {
                e.Cancel = true;
            }
        }

        public void Dispose()
        {
            // Follows the standard dispose pattern. SuppressFinalize stops a finalizer from
            // running after an explicit dispose.
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                // Managed resources are released only on the explicit Dispose path: the wait
                // handles, then the G-plot, graph and track windows.
                if (disposing)
                {
                    this.videoPlayerInitializedEvent?.Dispose();
                    this.videoPlayerChannelsInitializedEvent?.Dispose();
                    this.loadFileWhenInitializedEvent?.Dispose();
                    this.loadNextFileEvent?.Dispose();
                    this.updateCursorPositionEvent?.Dispose();
                    this.updateRibbonVideoSliderEvent?.Dispose();
                    this.requestCursorPositionEvent?.Dispose();
                    this.stopRequestEvent?.Dispose();
                    this.gplotWindow?.Dispose();
                    this.graphWindow?.Dispose();
                    this.trackWindow?.Dispose();
                }
            }
        }

        #endregion

        /// <summary>
        /// Toggles maximising the pane that holds the clicked button. An empty paneSizes means
        /// expand, and a non-empty one means restore. The layout panel is taken from
        /// mainGrid.Children[0].
        /// </summary>
        public void ResizePaneButtonOnClick(object sender, RoutedEventArgs e)
        {
            if (!(sender is System.Windows.Controls.Button button))
            {
                return;
            }

            var window = FindParent<ChildWindow>(button);
            DependencyObject parent = FindParent<Grid>(window);

            // Gathers every Grid above the window's own grid, stopping at the template grid whose
            // Parent is an ILayout. These grids, together with the window's grid, make up the path
            // to the pane and are stretched rather than collapsed.
            List<Grid> parents = new List<Grid>();
            DependencyObject currentItem = parent;
            while (currentItem != null)
            {
                currentItem = FindParent<Grid>(currentItem);
                if (currentItem != null && currentItem is Grid item)
                {
                    parents.Add(item);
                    //Get template grid
                    if (item.Parent != null && item.Parent is CircuitTools.Layouts.ILayout)
                    {
                        break;
                    }
                }
            }

            BindingFlags flags = BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance;
            if (!(this.mainGrid.Children[0] is Control panel))
            {
                return;
            }

            bool isExpanded = paneSizes.Any();
            // Finds the Grid-typed instance fields declared on the panel's concrete type; elements
            // named in XAML become such fields. Grids with no such field are left alone.
            var panelChildren = panel.GetType().GetFields(flags).Where(f => f.FieldType == typeof(Grid)).ToList();

            double pWidth = panel.ActualWidth;
            double pHeight = panel.ActualHeight;

            foreach (var pChild in panelChildren)
            {
                if (!(pChild.GetValue(panel) is Grid pGrid))
                {
                    continue;
                }

                if (!isExpanded)
                {
                    // Every grid's size is saved by field name. Grids on the path take the panel's
                    // full size, and all other grids are collapsed.
                    paneSizes.Add(pChild.Name, new Size(pGrid.ActualWidth, pGrid.ActualHeight));
                    if (pGrid == parent || parents.Contains(pGrid))
                    {
                        pGrid.Height = pHeight;
                        pGrid.Width = pWidth;
                    }
                    else
                    {
                        pGrid.Visibility = Visibility.Collapsed;
                    }

                    var rows = pGrid.RowDefinitions.Select(x => x.Height).ToList();
                    var columns = pGrid.ColumnDefinitions.Select(x => x.Width).ToList();

                    // Row and column sizes are saved under the Grid's Name for the restore pass. A
                    // default GridLength has the unit type Auto, so sizes set by splitters stop
                    // limiting the stretched pane.
                    splitterSizes.Add(pGrid.Name, new Tuple<List<GridLength>, List<GridLength>>(rows, columns));
                    foreach (var row in pGrid.RowDefinitions)
                    {
                        row.Height = new GridLength();
                    }
                    foreach (var column in pGrid.ColumnDefinitions)
                    {
                        column.Width = new GridLength();
                    }
                    continue;
                }

                // The restore pass puts back the saved row heights and column widths. NaN returns
                // each grid to automatic sizing, and its visibility is restored.
                for (int r = 0; r < splitterSizes[pGrid.Name].Item1.Count; r++)
                {
                    pGrid.RowDefinitions[r].Height = splitterSizes[pGrid.Name].Item1[r];
                }

                for (int c = 0; c < splitterSizes[pGrid.Name].Item2.Count; c++)
                {
                    pGrid.ColumnDefinitions[c].Width = splitterSizes[pGrid.Name].Item2[c];
                }

                pGrid.Height = double.NaN;
                pGrid.Width = double.NaN;
                pGrid.Visibility = Visibility.Visible;
            }

            // The saved sizes are cleared only after a restore, so the next click expands again.
            if (!isExpanded)
            {
                return;
            }

            paneSizes.Clear();
            splitterSizes.Clear();
        }

        /// <summary>
        /// Returns the nearest visual ancestor of type T, or null when there is none. The search
        /// starts at the parent, so orphan itself is never returned even when it is a T.
        /// </summary>
        private static DependencyObject FindParent<T>(DependencyObject orphan) where T : DependencyObject
        {
            DependencyObject parent = VisualTreeHelper.GetParent(orphan);
            while (parent != null && !(parent is T))
            {
                parent = VisualTreeHelper.GetParent(parent);
            }

            return parent;
        }

        private void OnApplicationSettingsPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            List<string> unitPropertyNames = new List<string> { "AccelerationUnits", "DistanceUnits", "SpeedUnits" };
            // A change to the smoothing value re-smooths every loaded file's acceleration data.
            // The view is refreshed only when a smoothed channel is on display. For example, when
            // DisplayedChannels holds Speed and LatAcc, LatAcc overlaps the list and the views
            // refresh.
            if (e.PropertyName == "AccelerationSmoothValue")
            {
                foreach (FileData fileData in this.appFileData.FileData)
                {
                    fileData.Calculated.SmoothAccelerationData(this.appSettings.AccelerationSmoothValue);
                }

                var smoothingNeccessaryChannels = new List<string> { "LatAcc", "LongAcc", "Combined G", "VertAcc" };
                if (!appSettings.DisplayedChannels.Intersect(smoothingNeccessaryChannels).Any())
                {
                    return;
                }
            }
            else if (!unitPropertyNames.Contains(e.PropertyName))
            {
                return;
            }

            // The refresh reuses the channel-update path with all displayed channels, then redraws
            // the track chart.
            this.RawDataControl_ChannelsUpdated(this, new ChannelsDataChangedEventArgs(appSettings.DisplayedChannels.ToArray(), true));
            this.trackWindow.RefreshChart();
        }
    }
}
