using CircuitTools.Layouts;
using Fluent;
using Microsoft.Win32;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.DataTypes;
using Melmevo.Licensing;
using Melmevo.Maths;
using Melmevo.Utilities;
using Melmevo.Utilities.Win;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace CircuitTools
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : RibbonWindow
    {
        #region Event Handlers

        #region Session Commands

        /// <summary>
        /// This method handles updating the currently stored filepaths when another one of collections type (aviFiles, session, race)is updated (saved as, opened etc.)
        /// By not doing this, this opens up the possibility that an object is updated and then one tries to save the session, all the filepaths are different, causing this object to no longer exist Saving will overwrite.
        /// Replaces all instances of the original filepath with the new one in the session object.
        /// </summary>
        /// <param name="oldFilePath"></param>
        /// <param name="newFilePath"></param>
        private void UpdateCurrentSession(string oldFilePath, string newFilePath)
        {
            // fileToReplace and newBaseName keep the values from the last matching file that has
            // video. They stay empty if no file matched, and the event below is raised either way.
            string fileToReplace = String.Empty;
            string newBaseName = String.Empty;
            List<String> oldFiles = new List<string>();
            List<String> newFiles = new List<string>();
            bool firstPass = false;
            for (int s = 0; s < this.appFileData.FileData.Count; s++)
            {
                if (this.appFileData.FileData[s].Data.Details.TheFile.FullName == oldFilePath)
                {
                    // Every loaded file with the old path is renamed, not only the first.
                    this.appFileData.FileData[s].Data.Details.TheFile = new FileInfo(newFilePath);

                    // A file without video is renamed but adds nothing to the video lists or base
                    // names.
                    if (this.appFileData.FileData[s].Data.Data.AviFiles == null)
                    {
                        continue;
                    }

                    fileToReplace = this.appFileData.FileData[s].Data.Data.AviFiles.BaseName;
                    // The new base is the new file name without its extension, keeping a trailing
                    // "_" if the old base had one. "run2.xyz" with old base "run1_" gives "run2_".
                    newBaseName = this.appFileData.FileData[s].Data.Details.TheFile.Name.Remove(this.appFileData.FileData[s].Data.Details.TheFile.Name.IndexOf(this.appFileData.FileData[s].Data.Details.TheFile.Extension)) + (fileToReplace.EndsWith("_") ? "_" : String.Empty);
                    //// Update the base file name.
                    this.appFileData.FileData[s].Data.Data.AviFiles.BaseName = newBaseName;
                    if (this.appFileData.FileData[s].Data.Data.AviFiles != null && this.appFileData.FileData[s].Data.Data.AviFiles.Files != null && this.appFileData.FileData[s].Data.Data.AviFiles.Files.Count > 0)
                    {
                        for (int i = 0; i < this.appFileData.FileData[s].Data.Data.AviFiles.Files.Count; i++)
                        {
                            // Only the first matching file with video fills oldFiles and newFiles.
                            // Later matches are rewritten but not listed in the event.
                            if (!firstPass)
                            {
                                oldFiles.Add(this.appFileData.FileData[s].Data.Data.AviFiles.Files[i]);
                            }

                            // String.Replace swaps every occurrence of the old base in the path,
                            // including any in folder names.
                            this.appFileData.FileData[s].Data.Data.AviFiles.Files[i] = this.appFileData.FileData[s].Data.Data.AviFiles.Files[i].Replace(fileToReplace, this.appFileData.FileData[s].Data.Data.AviFiles.BaseName);
                            if (!firstPass)
                            {
                                newFiles.Add(this.appFileData.FileData[s].Data.Data.AviFiles.Files[i]);
                            }
                        }

                        //// Set the first pass flag because now we are updating the remaining video multiplexers.
                        //// Could be the LapVideo
                        firstPass = true;
                    }
                }
            }

            // Child windows get the old and new video names, so they can update whatever they hold
            // by those names.
            FileNameChangedEventArgs eArgs = new FileNameChangedEventArgs(oldFilePath, newFilePath, fileToReplace, newBaseName, oldFiles, newFiles);

            foreach (var window in this.appSettings.ChildWindows)
            {
                window.FileNameChanged(eArgs);
            }

            this.defaultFiles.AddNewRecentFile(newFilePath);
        }

        #endregion Session Commands

        #region Export Laps

        /// <summary>
        /// Method to determine if the export laps button can be pressed.
        /// </summary>
        /// <param name="sender">Sender object, this window</param>
        /// <param name="e">The CanExecuteRoutedEventArgs</param>
        private void OnExportLapsToCsvCurrentSession_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            //// Only allow this if we are on a lap tab.
            e.CanExecute = this.sessionDataWindow.sessionDataControl.tabControl.SelectedItem is SessionTab;
        }

        /// <summary>
        /// Called when exporting the current laps to a CSV file.
        /// </summary>
        /// <param name="sender">Sender object, this window</param>
        /// <param name="e">The ExecutedRoutedEventArgs</param>
        private void OnExportLapsToCsvCurrentSession(object sender, ExecutedRoutedEventArgs e)
        {
            this.sessionDataWindow.sessionDataControl.ExportLapsToCsv();
        }

        #endregion Export Laps

        #region Export Video

        /// <summary>
        /// Method to determine if the export video button can be pressed.
        /// </summary>
        /// <param name="sender">Sender object, this window</param>
        /// <param name="e">The CanExecuteRoutedEventArgs</param>
        private void OnExportVideoCurrentSession_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // When the selection is not a SessionTab, CanExecute keeps its default of false.
            if (this.sessionDataWindow.sessionDataControl.tabControl.SelectedItem is SessionTab)
            {
                e.CanExecute = true;
            }
        }

        /// <summary>
        /// Called when the export video button is pressed.
        /// </summary>
        /// <param name="sender">Sender object, this window.</param>
        /// <param name="e">The ExecutedRoutedEventArgs</param>
        private void OnExportVideoCurrentSession(object sender, ExecutedRoutedEventArgs e)
        {
            this.sessionDataWindow.sessionDataControl.ExportVideoTabItem((TabItem)this.sessionDataWindow.sessionDataControl.tabControl.SelectedItem);
        }

        #endregion Export Video

        /// <summary>
        /// Executed method for getting start finish waypoint from a Wizard.
        /// </summary>
        /// <param name="sender">Sender object, this window.</param>
        /// <param name="e">The ExecutedRoutedEventArgs</param>
        private void OnShowStartFinishWizard_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            this.ShowStartFinishWizard();
        }

        /// <summary>
        /// This method allows the user to logically define how a circuit is split (For example a Start Finish Line).
        /// </summary>
        private void ShowStartFinishWizard()
        {
            //// If 0 files loaded, no point showing wizard.
            if (this.appFileData.FileData.Count == 0)
            {
                return;
            }

            //// If splits are not available, just use the first 
            StartFinishWizard wizard;
            if (this.appFileData.Splits.Count == 0)
            {
                // No splits yet: the wizard sees only the first file and gets this window as its
                // owner.
                wizard = new StartFinishWizard(this.appFileData.FileData[0]);

                //// We don't want to pass in the sessions, therefore Start/Finish gate information won't be changed.
                wizard.StopInitialMouseMove = true;
                //// Set dialog parent.
                wizard.Owner = this;
            }
            else
            {
                //// We want to pass in the sessions so user can see the changes applied to sessions and analysis updates.
                wizard = new StartFinishWizard(this.appFileData.FileData[0], this.appFileData.Splits, true);
            }

            // The using block disposes the wizard after Close, whether or not the dialog was
            // accepted.
            using (StartFinishWizard dlg = wizard)
            {
                if (dlg.ShowDialog() == true)
                {
                    //// Add new splits.
                    this.NewSplitsLoaded(new List<SplitPoint>(dlg.NewSplits), dlg.GateWidthChanged);
                    //// Update circuit.
                    if (dlg.CircuitOverlay != null)
                    {
                        //// Reload circuit.
                        this.trackWindow.TrackMapLoaded(dlg.CircuitOverlay);
                    }
                }

                dlg.Close();
            }
        }

        #region Split Options
        private void OnSplitColumnVisibility(object sender, ExecutedRoutedEventArgs e)
        {
            this.sessionDataWindow.sessionDataControl.UpdateColumnVisibility(true);
        }

        #endregion Split Options
        #region Options Commands

        /// <summary>
        /// Determines if the Lap Options should be shown
        /// </summary>
        /// <param name="sender">Sender object, this window</param>
        /// <param name="e">The CanExecuteRoutedEventArgs</param>
        private void OnLapOptions_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Lap options are disabled while whole sessions are shown.
            if (!this.appSettings.ShowWholeSessions)
            {
                e.CanExecute = true;
            }
        }

        /// <summary>
        /// Updates the display based the new number of laps.
        /// </summary>
        /// <param name="sender">Sender object, this window</param>
        /// <param name="e">The ExecutedRoutedEventArgs</param>
        private void OnLapOptions(object sender, ExecutedRoutedEventArgs e)
        {
            // The tabs are cleared before the lap information is rebuilt, so no tab built from the
            // old lap count remains.
            this.sessionDataWindow.sessionDataControl.ClearSessionTabs(false);
            this.sessionDataWindow.sessionDataControl.UpdateLapInformation();
        }

        #endregion Options Commands

        #region View Commands

        /// <summary>
        /// Updated the ribbon based on the change from full session to laps detected only
        /// </summary>
        private void OnColumnVisibility(object sender, ExecutedRoutedEventArgs e)
        {
            this.sessionDataWindow.sessionDataControl.UpdateColumnVisibility();
        }

        /// <summary>
        ///  Executed method for <see cref="AppCommands.ShowWholeSessions"/>
        ///  When we only want to see the complete session.
        /// </summary>
        /// <param name="sender">Sender object, this window</param>
        /// <param name="e">The ExecutedRoutedEventArgs</param>
        private void OnShowWholeSessions(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            // The view switch sits between storing and restoring the video position. Keep that
            // order.
            this.StoreVideoPosition();
            this.ApplyShowWholeSession(true);
            this.RestoreVideoPosition();
        }

        /// <summary>
        ///  Executed method for <see cref="AppCommands.ShowLaps"/>
        ///  When we only want to see the complete session and change it back to show each lap.
        /// </summary>
        /// <param name="sender">Sender object, this window</param>
        /// <param name="e">The ExecutedRoutedEventArgs</param>
        private void OnShowLaps(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            this.StoreVideoPosition();
            this.ApplyShowWholeSession(false);
            this.RestoreVideoPosition();
        }

        /// <summary>
        /// CanExecute event handler for toggle ShowLap command.
        /// </summary>
        /// <param name="sender">Sender object, this window.</param>
        /// <param name="e">CanExecuteRoutedEventArgs</param>
        private void OnShowLaps_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Laps can only be shown when a Start split exists and at least one session has valid
            // laps.
            e.CanExecute = this.appFileData.Splits.Any(s => s.Type == SplitType.Start) && this.sessionDataWindow.sessionDataControl.Sessions.Any(s => s.HasValidLaps);
        }

        private void UpdateShowRuns()
        {
            this.sessionDataWindow.UpdateShowRuns();
        }

        #endregion View Commands
        /// <summary>
        /// Method handling when a split is changed between Split (i.e. Time) or Position.
        /// Currently just a place holder, no functionality.
        /// </summary>
        /// <param name="sender">Sender object, this window.</param>
        /// <param name="e">The ExecutedRoutedEventArgs</param>
        private void OnSplitToSplitTimeFormat(object sender, ExecutedRoutedEventArgs e)
        {
        }

        private void GraphXAxisDistance_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            this.StoreVideoPosition();

            if (this.appSettings.ShowWholeSessions)
            {
                // Each view mode keeps its own axis choice, so only the setting for the active
                // mode takes the current GraphXAxis.
                this.appSettings.WholeSessionGraphXAxis = this.appSettings.GraphXAxis;
            }
            else
            {
                this.appSettings.LapsGraphXAxis = this.appSettings.GraphXAxis;
            }

            this.UpdateShowRuns();

            this.RestoreVideoPosition();
        }

        private void GraphXAxisTime_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            this.StoreVideoPosition();

            if (this.appSettings.ShowWholeSessions)
            {
                this.appSettings.WholeSessionGraphXAxis = this.appSettings.GraphXAxis;
            }
            else
            {
                this.appSettings.LapsGraphXAxis = this.appSettings.GraphXAxis;
            }

            this.UpdateShowRuns();

            this.RestoreVideoPosition();
        }

        private void GraphXAxisPosition_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            // The position axis is offered only in the lap view, so the handler below writes only
            // LapsGraphXAxis.
            e.CanExecute = !this.appSettings.ShowWholeSessions;
        }

        private void GraphXAxisPosition_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            this.StoreVideoPosition();

            this.appSettings.LapsGraphXAxis = this.appSettings.GraphXAxis;

            this.UpdateShowRuns();

            this.RestoreVideoPosition();
        }

        /// <summary>
        /// This handler is required since single toggle buttons are not managed by the WPF group button manager,
        /// so we have to manage them ourselves.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RibbonMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Clicking an item that is already checked does nothing. Otherwise playing video is
            // stopped before the item is checked and the runs are redrawn.
            if (!((Fluent.MenuItem)e.OriginalSource).IsChecked)
            {
                if (this.videoWindow.PlaybackState == PlaybackStates.Playing)
                {
                    this.videoWindow.Stop(true);
                }

                ((Fluent.MenuItem)e.OriginalSource).IsChecked = true;

                this.UpdateShowRuns();
            }
        }

        private void RibbonLanguageMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Choosing a new language saves settings, flags a restart and closes the window.
            // Clicking the current language does nothing.
            if (!((Fluent.MenuItem)e.OriginalSource).IsChecked)
            {
                ((Fluent.MenuItem)e.OriginalSource).IsChecked = true;

                ((ApplicationSettings)Application.Current.Resources["ApplicationSettings"]).Save();

                this.restartRequired = true;

                this.Close();
            }
        }

        private void UnitsChange_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
        }
        #region Raw Data Commands
        private void OnRawDataViewFormat(object sender, ExecutedRoutedEventArgs e)
        {
            this.graphWindow.SendCursorPosition();
            this.graphWindow.SendGraphLimits();
            this.rawDataWindow.rawDataControl.OnViewFormat();
        }

        private void OnRawDataViewAll(object sender, ExecutedRoutedEventArgs e)
        {
        }
        #endregion Raw Data Commands

        #region Child Window Events

        /// <summary>
        /// Handles the export command.
        /// </summary>
        /// <param name="sender">Sender object, this window.</param>
        /// <param name="e">The ExecutedRoutedEventArgs</param>
        private void OnExport(object sender, ExecutedRoutedEventArgs e)
        {
            bool exportCurrent = false;

            // Only "Session" exports the current item. An unmatched parameter leaves
            // windowToDisplay as it was from the previous export or print.
            switch ((string)e.Parameter)
            {
                case "Session":
                    this.windowToDisplay = this.sessionDataWindow;
                    exportCurrent = true;
                    break;
                case "RawData":
                    this.windowToDisplay = this.rawDataWindow;
                    break;
                case "Graph":
                    this.windowToDisplay = this.graphWindow;
                    break;
                case "Track":
                    this.windowToDisplay = this.trackWindow;
                    break;
                case "GPlot":
                    this.windowToDisplay = this.gplotWindow;
                    break;
            }

            this.windowToDisplay.Export(exportCurrent);
        }

        /// <summary>
        /// Handles the print command.
        /// </summary>
        /// <param name="sender">Sender object, this window.</param>
        /// <param name="e">The ExecutedRoutedEventArgs</param>
        private void OnPrint(object sender, ExecutedRoutedEventArgs e)
        {
            bool printCurrent = false;

            // Only "Session" prints the current item. An unmatched parameter reuses
            // windowToDisplay from the previous export or print.
            switch ((string)e.Parameter)
            {
                case "Session":
                    this.windowToDisplay = this.sessionDataWindow;
                    printCurrent = true;
                    break;
                case "RawData":
                    this.windowToDisplay = this.rawDataWindow;
                    break;
                case "Graph":
                    this.windowToDisplay = this.graphWindow;
                    break;
                case "Track":
                    this.windowToDisplay = this.trackWindow;
                    break;
                case "GPlot":
                    this.windowToDisplay = this.gplotWindow;
                    break;
            }
            this.windowToDisplay.Print(printCurrent);
        }

        #endregion Child Window Events

        /// <summary>
        /// Method to handle auto coloring laps if the Auto Color option is selected
        /// </summary>
        /// <param name="sender">Sender object, this window.</param>
        /// <param name="e">The ExecutedRoutedEventArgs</param>
        private void OnAutoColor(object sender, ExecutedRoutedEventArgs e)
        {
            if (((ApplicationSettings)Application.Current.Resources["ApplicationSettings"]).AutoColor)
            {
                this.sessionDataWindow.sessionDataControl.AutoColorLaps();
            }
        }

        /// <summary>
        /// Handles the arrange windows commands - to change layouts
        /// </summary>
        /// <param name="sender">Sender object, this window.</param>
        /// <param name="e">The ExecutedRoutedEventArgs</param>
        private void OnArrangeWindows(object sender, ExecutedRoutedEventArgs e)
        {
            WindowLayouts layout;
            // A null e or a parameter that is not a WindowLayouts name keeps the current layout
            // and applies it again.
            if (e != null && Enum.TryParse(e.Parameter as string, out layout))
            {
                this.appSettings.CurrentLayout = layout;
            }

            //Save the current size of the mainGrid
            SaveGridSettings();

            // Full and TrackVid share SetTrackVidLayout, and GPlot and GPS use the default layout.
            // A layout with no case is saved but not rebuilt.
            switch (this.appSettings.CurrentLayout)
            {
                case WindowLayouts.Default:
                    SetDefaultLayout();
                    break;
                case WindowLayouts.Video:
                    SetVideoOnlyLayout();
                    break;
                case WindowLayouts.Graph:
                    SetGraphLayout();
                    break;
                case WindowLayouts.Full:
                    SetTrackVidLayout();
                    break;
                case WindowLayouts.VidGraph:
                    this.SetVidGraphLayout();
                    break;
                case WindowLayouts.GraphOnly:
                    this.SetGraphOnlyLayout();
                    break;
                case WindowLayouts.Session:
                    this.SetSessionOnlyLayout();
                    break;
                case WindowLayouts.Track:
                    this.SetTrackOnlyLayout();
                    break;
                case WindowLayouts.TrackVid:
                    this.SetTrackVidLayout();
                    break;
                case WindowLayouts.GPlot:
                    SetDefaultLayout();
                    break;
                case WindowLayouts.GPS:
                    SetDefaultLayout();
                    break;
                case WindowLayouts.GraphMapSessionVideo:
                    this.SetGraphMapSessionVideoLayout();
                    break;
            }
        }

        /// <summary>
        /// Handles restoring a layout back to its default.
        /// </summary>
        /// <param name="sender">Sender object, this window.</param>
        /// <param name="e">The MouseButtonEventArgs</param>
        private void RestoreLayout_Executed(object sender, MouseButtonEventArgs e)
        {
            // Acts only when the main grid holds a single ILayout child, and passes the grid's
            // current size as the canvas.
            if (this.mainGrid.Children.Count == 1 && this.mainGrid.Children[0] is ILayout)
            {
                ((ILayout)this.mainGrid.Children[0]).RestoreDefaultLayout(new Size(this.mainGrid.ActualWidth, this.mainGrid.ActualHeight));
            }
        }

        private void HDSpeedOverlay_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
        }
        #endregion Event Handlers
    }
}
