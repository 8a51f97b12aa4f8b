using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CircuitTools
{
    /// <summary>
    /// A static class with methods to Print and Export the content of a DataGrid
    /// </summary>
    public static class DataGridPrintAndExport
    {
        #region Public Methods

        /// <summary>
        /// Copies a all data from a tab collection to the clipboard and prepares it for printing (Pasting in an appropriate application)
        /// </summary>
        /// <param name="tabs"></param>
        public static void Print(ItemCollection tabs)
        {
            CopyAllDataToClipboard(tabs);
        }

        /// <summary>
        /// Copies a datagrid to the clipboard and prepares it for printing (Pasting in an appropriate application)
        /// </summary>
        /// <param name="grid"></param>
        public static void Print(DataGrid grid)
        {
            CopyDataToClipboard(grid);
        }


        /// <summary>
        /// Copies all data from a commection of TabItems to the clipboard and prepares it for exporting (Pasting in an appropriate application)
        /// </summary>
        /// <param name="tabs"></param>
        public static void Export(ItemCollection tabs)
        {
            CopyAllDataToClipboard(tabs);
        }

        /// <summary>
        /// Copies a datagrid to the clipboard and prepares it for exporting (Pasting in an appropriate application)
        /// </summary>
        /// <param name="grid"></param>
        public static void Export(DataGrid grid)
        {
            CopyDataToClipboard(grid);
        }
        #endregion
        #region Private Methods
        /// <summary>
        /// Switches the grid to Extended selection so every cell can be selected, copies with
        /// headers through the Copy command, then restores the previous selection mode. The
        /// returned text is this grid's copy, which stays on the clipboard until a caller
        /// overwrites it.
        /// </summary>
        private static string CopyDataToClipboard(DataGrid grid)
        {
            DataGridSelectionMode selMode = grid.SelectionMode;
            grid.SelectionMode = DataGridSelectionMode.Extended;
            grid.SelectAllCells();
            grid.ClipboardCopyMode = DataGridClipboardCopyMode.IncludeHeader;
            // Clearing first means the returned text holds only this grid's content.
            Clipboard.Clear();
            ApplicationCommands.Copy.Execute(null, grid);
            grid.UnselectAllCells();
            grid.SelectionMode = selMode;
            return Clipboard.GetText();
        }

        /// <summary>
        /// Every item in tabs must be a SessionTab whose Content is a Session, or the casts throw.
        /// With ShowWholeSessions only each summary grid is copied; otherwise the main grid and
        /// then the summary grid.
        /// </summary>
        private static void CopyAllDataToClipboard(ItemCollection tabs)
        {
            string text = string.Empty;
            foreach (SessionTab tab in tabs)
            {
                if (((ApplicationSettings)Application.Current.Resources["ApplicationSettings"]).ShowWholeSessions)
                    text += CopyDataToClipboard(((Session)tab.Content).summaryDataGrid);
                else
                {
                    text += CopyDataToClipboard(((Session)tab.Content).mainDataGrid);
                    text += CopyDataToClipboard(((Session)tab.Content).summaryDataGrid);
                }

            }
            // Replaces the single-grid text left by the last copy with the combined text of all
            // tabs.
            Clipboard.SetText(text);
        }
        #endregion
    }
}
