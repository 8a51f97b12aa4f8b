using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Melmevo.WPF.Utilities;

namespace CircuitTools
{
    /// <summary>
    /// One printed page of a table of string rows: columns are sized to the widest cell of the full
    /// rows, the font shrinks until they fit, and the page number goes at the foot.
    /// </summary>
    public class PageElement : UserControl
    {
        #region Static Variables

        /// <summary>
        /// Shared settings: OnRender lowers FontSize on this object, so a shrink persists for later
        /// pages and for everything else that reads these settings.
        /// </summary>
        private static readonly ApplicationSettings appSettings = (ApplicationSettings)Application.Current.Resources["ApplicationSettings"];
        #endregion

        #region Constants

        private const int pageMargin = 50;
        private const int footerHeight = 50;
        private const double minColumnSpacing = 8.0; // Minimum spacing between columns to be used when resizing the page to accommodate over-wide content
        private const double maxColumnSpacing = 50.0; // Spacing between columns when there is plenty of space
        #endregion

        #region Variables
        private readonly int pageNumber;
        private readonly int pageCount;
        private readonly int currentRow;
        private readonly int rowsPerPage;
        private readonly List<string[]> data;
        private readonly double lineHeight;
        private readonly bool alignText;
        #endregion

        #region Constructors
        /// <summary>
        /// Initialises a new instance of the <see cref="PageElement"/> class.
        /// </summary>
        /// <param name="pageSize">The page size.</param>
        /// <param name="pageNumber">The page number.</param>
        /// <param name="pageCount">The total number of pages required.</param>
        /// <param name="currentRow">The current row.</param>
        /// <param name="rowsPerPage">The number of rows per page.</param>
        /// <param name="data">The data to be printed.</param>
        /// <param name="alignText">Whether text should be aligned to make it easier to read, or left-aligned.</param>
        public PageElement(Size pageSize, int pageNumber, int pageCount, int currentRow, int rowsPerPage, List<string[]> data, bool alignText)
        {
            this.pageNumber = pageNumber;
            this.pageCount = pageCount;
            Width = pageSize.Width;
            Height = pageSize.Height;
            this.Margin = new Thickness(pageMargin);
            this.rowsPerPage = rowsPerPage;
            this.currentRow = currentRow;
            this.data = data;

            // Row pitch is the font size plus 6, taken at construction, matching RowsPerPage.
            lineHeight = appSettings.FontSize + 6;

            this.alignText = alignText;
        }
        #endregion

        #region Methods

        #region Public Methods

        /// <summary>
        /// Calculates the number of rows that will fit on a page of given height.
        /// </summary>
        /// <param name="height">The page height.</param>
        /// <returns>The number of rows per page in the default font and font size.</returns>
        public static int RowsPerPage(double height)
        {
            // Example: height 1123 and font size 14 give (1123 - 100 - 50) / 20 = 48.65, so 48
            // rows.
            return (int)Math.Floor((height - (2 * pageMargin) - footerHeight) / (((ApplicationSettings)Application.Current.Resources["ApplicationSettings"]).FontSize + 6));
        }
        #endregion

        #region Private Methods

        private static FormattedText MakeText(string text)
        {
            // Text is measured at the main window's DPI.
            double pixelsPerDip = VisualTreeHelper.GetDpi(Application.Current.MainWindow).PixelsPerDip;

            return new FormattedText(
                text, 
                CultureInfo.CurrentCulture, 
                FlowDirection.LeftToRight, 
                new Typeface(appSettings.Font), 
                appSettings.FontSize, 
                Brushes.Black, 
                pixelsPerDip);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            var pageTextBlockPosition = new Point(0, 0);

            double columnSpacing = double.NegativeInfinity;
            // Data must hold at least one row, since Max on an empty sequence throws.
            int maxColumnCount = data.Select(rd => rd.Count()).Max();
            double availableWidth = this.Width - (2 * pageMargin);

            double columnSum = 0.0;

            double[] maxColumnWidths;
            // Repeat until the columns all fit on the page
            do
            {
                // If the column spacing has become less than the specified minimum, resize the font to enable the columns to fit
                if (!double.IsNegativeInfinity(columnSpacing) && columnSpacing < minColumnSpacing)
                {
                    // Example: available 700, 5 columns and column sum 800 give (700 - 4 * 9) /
                    // 800 = 0.83.
                    double shrinkFactor = (availableWidth - ((maxColumnCount - 1) * (minColumnSpacing + 1.0))) / columnSum;

                    //Limit each recursion to 0.98 of the previous attempt to shrink the font to fit
                    if (shrinkFactor >= 0.98)
                    {
                        // No factor above 0.98 is used, so each pass shrinks the font by at least
                        // 2% and the loop keeps making progress.
                        shrinkFactor = 0.98;
                    }

                    appSettings.FontSize *= shrinkFactor;
                    columnSpacing = double.NegativeInfinity;
                }

                maxColumnWidths = new double[maxColumnCount];

                // First, analyse the data to fit the widest items into the pages whilst maintaining spacing between columns
                foreach (string[] rowData in data.Where(rd => rd.Count() == maxColumnCount))
                {
                    for (int columnIndex = 0; columnIndex < rowData.Length; columnIndex++)
                    {
                        double width = MakeText(rowData[columnIndex]).Width;
                        if (width > maxColumnWidths[columnIndex])
                        {
                            maxColumnWidths[columnIndex] = Math.Ceiling(width);
                        }
                    }
                }

                columnSum = maxColumnWidths.Sum();
                // Example: available 700, column sum 600 and 5 columns give floor(100 / 4) - 1 =
                // 24.
                columnSpacing = Math.Floor((availableWidth - columnSum) / (maxColumnCount - 1)) - 1; // -1 to make sure it's slightly less than maths says
            }
            while (columnSpacing < minColumnSpacing);

            // If the space between columns is more than the maximum allowed value, increase the margin near the edge of the page
            if (columnSpacing > maxColumnSpacing)
            {
                // Example: spacing 80 becomes 50, and availableWidth loses 5 * 30 = 150; after
                // this, availableWidth is used only for partial rows.
                double widthDeltaPerColumn = columnSpacing - maxColumnSpacing;
                columnSpacing = maxColumnSpacing;
                availableWidth -= (maxColumnCount * widthDeltaPerColumn);
            }

            // Next, draw the data
            for (int rowIndex = currentRow; rowIndex < Math.Min(currentRow + rowsPerPage, data.Count); ++rowIndex)
            {
                string[] rowData = data[rowIndex];
                pageTextBlockPosition.X = 0;

                // Position each column on the page by adding lengths to the point on the page
                double desiredWidth = (availableWidth + columnSpacing) / rowData.Length;
                for (int columnIndex = 0; columnIndex < rowData.Length; ++columnIndex)
                {
                    string s = rowData[columnIndex];

                    FormattedText fText = MakeText(s);
    
                    //If this isn't a partial row
                    if (rowData.Count() == maxColumnCount)
                    {
                        Point position = pageTextBlockPosition;
                        double currentCellWidth = maxColumnWidths[columnIndex] + columnSpacing;
                        if (alignText)
                        {
                            double number;
                            // With alignment on, cells that parse as numbers in the current
                            // culture are right-aligned within their column and other text is
                            // centred.
                            if (double.TryParse(s, out number))
                            {
                                position = new Point(pageTextBlockPosition.X + currentCellWidth - columnSpacing - fText.Width, pageTextBlockPosition.Y);
                            }
                            else
                            {
                                position = new Point(pageTextBlockPosition.X + ((currentCellWidth - columnSpacing - fText.Width) * 0.5), pageTextBlockPosition.Y);
                            }
                        }

                        drawingContext.DrawText(fText, position);
                        // The pen advances by the full column width whatever the text alignment.
                        pageTextBlockPosition.X += maxColumnWidths[columnIndex] + columnSpacing;
                    }
                    else
                    {
                        drawingContext.DrawText(fText, pageTextBlockPosition);
                        pageTextBlockPosition.X += desiredWidth;
                    }
                }

                pageTextBlockPosition.Y += lineHeight;
            }

            // Finally, draw the page number at the bottom
            FormattedText pageNumberText = MakeText((pageNumber + 1).ToString() + " / " + pageCount.ToString());

            drawingContext.DrawText(pageNumberText, new Point((this.Width - pageNumberText.Width) / 2.0 - pageMargin, this.Height - pageNumberText.Height - (2 * pageMargin)));
        }
        #endregion
        #endregion
    }
}
