using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Melmevo.WPF.Controls;
using Melmevo.WPF.Utilities;

namespace CircuitTools
{
    /// <summary>
    /// Splits the rows in data into pages. Each page is a PageElement that draws rowsPerPage rows,
    /// starting at its own first row.
    /// </summary>
    internal class PrintDataGridPaginator : DocumentPaginator
    {
        private readonly List<string[]> data;
        private int rowsPerPage;
        private Size pageSize;
        private readonly bool alignText;

        /// <summary>
        /// Initialises a new instance of the <see cref="PrintDataGridPaginator"/> class.
        /// </summary>
        /// <param name="data">The data that's being printed.</param>
        /// <param name="pageSize">The page size.</param>
        /// <param name="alignText">Whether numerical values are right-aligned in columns with other types to allow easier reading.</param>
        public PrintDataGridPaginator(List<string[]> data, Size pageSize, bool alignText = false)
        {
            this.data = data;
            // This goes through the property setter so that rowsPerPage is computed from the page
            // height.
            PageSize = pageSize;
            this.alignText = alignText;
        }

        public override DocumentPage GetPage(int pageNumber)
        {
            //logic to get the data to print
            var currentRow = this.rowsPerPage * pageNumber;

            // Only a negative pageNumber gets here. A blank page is returned instead of throwing.
            if (currentRow < 0)
            {
                return new DocumentPage(null);
            }

            var page = new PageElement(this.PageSize, pageNumber, this.PageCount, currentRow, this.rowsPerPage, data, alignText);

            // The page is measured and arranged by hand because it is never placed in a visual
            // tree that would lay it out.
            page.Measure(this.PageSize);
            page.Arrange(new Rect(new Point(0, 0), this.PageSize));

            return new DocumentPage(page);
        }

        public override bool IsPageCountValid => true;

        public override int PageCount
        {
            get
            {
                // A partial last page counts as a page: 85 rows at 40 per page gives 3.
                return (int)Math.Ceiling((double)this.data.Count / this.rowsPerPage);
            }
        }

        public override Size PageSize
        {
            get
            {
                return this.pageSize;
            }

            set
            {
                this.pageSize = value;
                this.rowsPerPage = PageElement.RowsPerPage(this.PageSize.Height);
            }
        }

        public override IDocumentPaginatorSource Source => null;
    }
}
