// Stand-in for Steema TeeChart for .NET, not served by any package registry; computes axis ranges, zoom/pan,
// pixel/value conversion, series statistics, cursor and export; drawing is plain.
using System.Drawing;
using System.Drawing.Imaging;

namespace Steema.TeeChart.Export
{
    /// <summary>
    /// Saves the chart, drawn at its size, as an image file.
    /// </summary>
    public abstract class ImageExportFormat
    {
        private readonly Chart chart;
        private readonly ImageFormat format;

        private protected ImageExportFormat(Chart chart, ImageFormat format)
        {
            this.chart = chart;
            this.format = format;
        }

        /// <summary>
        /// Draws the chart into a bitmap and saves it to a file.
        /// </summary>
        public void Save(string path)
        {
            using (Bitmap bitmap = this.chart.Parent.ToBitmap())
            {
                bitmap.Save(path, this.format);
            }
        }
    }

    /// <summary>
    /// Saves the chart as a .bmp file.
    /// </summary>
    public class BitmapFormat : ImageExportFormat
    {
        /// <summary>
        /// Creates the format for a chart.
        /// </summary>
        public BitmapFormat(Chart chart)
            : base(chart, ImageFormat.Bmp)
        {
        }
    }

    /// <summary>
    /// Saves the chart as a .jpg file.
    /// </summary>
    public class JPEGFormat : ImageExportFormat
    {
        /// <summary>
        /// Creates the format for a chart.
        /// </summary>
        public JPEGFormat(Chart chart)
            : base(chart, ImageFormat.Jpeg)
        {
        }
    }

    /// <summary>
    /// Saves the chart as a .gif file.
    /// </summary>
    public class GIFFormat : ImageExportFormat
    {
        /// <summary>
        /// Creates the format for a chart.
        /// </summary>
        public GIFFormat(Chart chart)
            : base(chart, ImageFormat.Gif)
        {
        }
    }
}
