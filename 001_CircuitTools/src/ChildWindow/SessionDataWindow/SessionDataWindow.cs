using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Melmevo.DataTypes;

namespace CircuitTools
{
    /// <summary>
    /// The session window: a tab of laps for each loaded session.
    /// </summary>
    public class SessionDataWindow : ChildWindow
    {
        public SessionDataControl sessionDataControl;

        public SessionDataWindow(Fluent.RibbonTabItem ribbon)
            : base(ribbon)
        {
            Title = (string)Application.Current.Resources["Session"];
            sessionDataControl = new SessionDataControl();
            theContent.Children.Add(sessionDataControl);
            ChildContent = sessionDataControl;
        }

        /// <summary>
        /// Subscribes the main window to the session events.
        /// </summary>
        public void AddEvents(EventHandler<SessionDataChangedEventArgs> sessionDataChanged, EventHandler<RunsUpdatedEventArgs> runsUpdated, EventHandler<ChannelsDataChangedExtraEventArgs> channelsDataChanged, EventHandler loadingFinished)
        {
            sessionDataControl.AddEvents(sessionDataChanged, runsUpdated, channelsDataChanged, loadingFinished);
        }

        /// <summary>
        /// Finds the laps of the newly loaded files and adds a session tab for each.
        /// </summary>
        /// <returns>True when every new file could be analysed.</returns>
        public bool NewFileLoaded()
        {
            return sessionDataControl.UpdateLapInformation();
        }

        /// <summary>
        /// Redraws the displayed laps, e.g. after the graph's X axis has changed.
        /// </summary>
        public void UpdateShowRuns()
        {
            sessionDataControl.OnRunsUpdated(this, new UpdateShowRunsEventArgs(true));
        }

        /// <summary>
        /// Shows or hides channels on the displayed laps.
        /// </summary>
        public void UpdateShowChannels(ChannelsDataChangedEventArgs e)
        {
            sessionDataControl.UpdateShowChannels(e);
        }

        /// <summary>
        /// Closes every session.
        /// </summary>
        public void ClearData()
        {
            sessionDataControl.ClearSessionTabs(true);
        }

        /// <summary>
        /// Intentionally empty: this window takes its session changes through the handlers wired in
        /// AddEvents, not through this override.
        /// </summary>
        public override void SessionDataChanged(List<SessionDataInformation> newSessionInfos, bool updateAll, Range<int> showSplitIndexRange)
        {
        }

        public override void NoRunsDisplaying()
        {
        }

        public override void FileNameChanged(FileNameChangedEventArgs e)
        {
            sessionDataControl.FileNameChanged(e);
        }

        public override void GraphCursorChanged(DataInUse data, bool scrubbing)
        {
        }

        #region Print export handler
        /// <summary>
        /// Copies the laps tables to the clipboard for printing: the selected session's, or every session's.
        /// </summary>
        public override void Print(bool current)
        {
            // When current is false, every session tab is sent. When it is true and no session is
            // selected, nothing is sent.
            if (!current)
            {
                DataGridPrintAndExport.Print(sessionDataControl.tabControl.Items);
            }
            else if (SelectedGrid() is DataGrid grid)
            {
                DataGridPrintAndExport.Print(grid);
            }
        }

        /// <summary>
        /// Copies the laps tables to the clipboard for exporting: the selected session's, or every session's.
        /// </summary>
        public override void Export(bool current)
        {
            if (!current)
            {
                DataGridPrintAndExport.Export(sessionDataControl.tabControl.Items);
            }
            else if (SelectedGrid() is DataGrid grid)
            {
                DataGridPrintAndExport.Export(grid);
            }
        }

        private DataGrid SelectedGrid()
        {
            // SelectedItem is null when no tab exists, and the cast gives null for anything but a
            // SessionTab. Either way the result is a null grid.
            Session session = (sessionDataControl.tabControl.SelectedItem as SessionTab)?.Session;
            // This follows AppSettings.ShowWholeSessions, so the grid sent matches the table the
            // user is looking at.
            return AppSettings.ShowWholeSessions ? session?.summaryDataGrid : session?.mainDataGrid;
        }
        #endregion
    }
}
