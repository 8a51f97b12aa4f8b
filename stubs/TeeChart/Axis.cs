// Stand-in for Steema TeeChart for .NET, not served by any package registry; computes axis ranges, zoom/pan,
// pixel/value conversion, series statistics, cursor and export; drawing is plain.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using Steema.TeeChart.Styles;

namespace Steema.TeeChart
{
    /// <summary>
    /// The axes of a chart: left, bottom and the custom ones.
    /// </summary>
    public class Axes
    {
        internal Axes(TChart chart)
        {
            this.Left = new Axis(chart, false);
            this.Bottom = new Axis(chart, true);
        }

        /// <summary>
        /// The left (vertical) axis.
        /// </summary>
        public Axis Left { get; }

        /// <summary>
        /// The bottom (horizontal) axis.
        /// </summary>
        public Axis Bottom { get; }

        /// <summary>
        /// Custom axes; series are bound to a vertical one through Series.CustomVertAxis.
        /// </summary>
        public List<Axis> Custom { get; } = new List<Axis>();

        internal IEnumerable<Axis> All => new[] { this.Left, this.Bottom }.Concat(this.Custom);
    }

    /// <summary>
    /// A chart axis: its range (automatic from the series drawn against it, or set), its place in the chart
    /// (StartPosition/EndPosition in percent of the chart rectangle, so that custom axes stack in bands) and the
    /// conversion between pixels and values.
    /// </summary>
    public class Axis
    {
        private double minimum;
        private double maximum;

        /// <summary>
        /// Creates a vertical custom axis; add it to Axes.Custom.
        /// </summary>
        public Axis(Chart chart)
            : this(chart.Parent, false)
        {
        }

        internal Axis(TChart parent, bool horizontal)
        {
            this.Parent = parent;
            this.Horizontal = horizontal;
        }

        /// <summary>
        /// Whether the range comes from the series; setting a range turns it off.
        /// </summary>
        public bool Automatic { get; set; } = true;

        /// <summary>
        /// Lowest value shown.
        /// </summary>
        public double Minimum
        {
            get => this.Automatic ? this.Limit(true) : this.minimum;
            set
            {
                this.Fix();
                this.minimum = value;
                this.Parent.Changed();
            }
        }

        /// <summary>
        /// Highest value shown.
        /// </summary>
        public double Maximum
        {
            get => this.Automatic ? this.Limit(false) : this.maximum;
            set
            {
                this.Fix();
                this.maximum = value;
                this.Parent.Changed();
            }
        }

        /// <summary>
        /// Largest X value of the series drawn against this axis (0 when none has points).
        /// </summary>
        public double MaxXValue => this.OwnSeries.Select(s => s.XValues.Maximum).DefaultIfEmpty().Max();

        /// <summary>
        /// Where the axis begins, in percent of the chart rectangle (from the top or the left).
        /// </summary>
        public double StartPosition { get; set; }

        /// <summary>
        /// Where the axis ends, in percent of the chart rectangle.
        /// </summary>
        public double EndPosition { get; set; } = 100;

        /// <summary>
        /// Offset of the axis line from its side (bottom, or left; top or right when OtherSide), in percent.
        /// </summary>
        public double RelativePosition { get; set; }

        /// <summary>
        /// Whether the axis is horizontal.
        /// </summary>
        public bool Horizontal { get; set; }

        /// <summary>
        /// Whether the axis sits on the right (vertical) or top (horizontal).
        /// </summary>
        public bool OtherSide { get; set; }

        /// <summary>
        /// Whether the axis is drawn.
        /// </summary>
        public bool Visible { get; set; } = true;

        /// <summary>
        /// Least step between labels (0: chosen from the room).
        /// </summary>
        public double Increment { get; set; }

        /// <summary>
        /// Title.
        /// </summary>
        public AxisTitle Title { get; } = new AxisTitle();

        /// <summary>
        /// Labels.
        /// </summary>
        public AxisLabels Labels { get; } = new AxisLabels();

        /// <summary>
        /// Minor ticks (not drawn).
        /// </summary>
        public ChartPart MinorTicks { get; } = new ChartPart();

        /// <summary>
        /// Number of minor ticks (kept).
        /// </summary>
        public int MinorTickCount { get; set; } = 3;

        /// <summary>
        /// Pen of the axis line.
        /// </summary>
        public ChartPen AxisPen { get; } = new ChartPen();

        /// <summary>
        /// Grid lines at the labels.
        /// </summary>
        public ChartPart Grid { get; } = new ChartPart();

        /// <summary>
        /// Whether ticks are only drawn at labels (kept; they always are).
        /// </summary>
        public bool TickOnLabelsOnly { get; set; } = true;

        /// <summary>
        /// First pixel of the axis (left or top).
        /// </summary>
        public int IStartPos => this.PixelAt(this.StartPosition);

        /// <summary>
        /// Last pixel of the axis (right or bottom).
        /// </summary>
        public int IEndPos => this.PixelAt(this.EndPosition);

        internal TChart Parent { get; }

        /// <summary>
        /// Whether the axis is drawn: visible, and a custom axis or one that a series is drawn against.
        /// </summary>
        internal bool IsShown => this.Visible && (this.Parent.Axes.Custom.Contains(this) || this.Parent.Series.Any(s => s.GetHorizAxis == this || s.GetVertAxis == this));

        /// <summary>
        /// Room the labels and title of a shown left or bottom axis take beside the chart rectangle.
        /// </summary>
        internal int LabelSpace => this.IsShown ? this.LabelWidth + (string.IsNullOrEmpty(this.Title.Text) ? 0 : this.Parent.Font.Height) : 0;

        private int LabelWidth => this.Labels.Visible ? TChart.TickLength + 2 + (this.Horizontal ? this.Parent.Font.Height : TextRenderer.MeasureText("-0000.00", this.Parent.Font).Width) : 0;

        private IEnumerable<Series> OwnSeries => this.Parent.Series.Where(s => s.Count > 0 && (this.Horizontal ? s.GetHorizAxis : s.GetVertAxis) == this);

        /// <summary>
        /// Sets the range (the lower of the two values is the minimum) and turns Automatic off.
        /// </summary>
        public void SetMinMax(double min, double max)
        {
            this.Automatic = false;
            this.minimum = Math.Min(min, max);
            this.maximum = Math.Max(min, max);
            this.Parent.Changed();
        }

        /// <summary>
        /// The value at a pixel (x for a horizontal axis, y for a vertical one).
        /// </summary>
        public double CalcPosPoint(int pixel)
        {
            return this.Scale().ToValue(pixel);
        }

        /// <summary>
        /// The part of the chart rectangle the axis spans.
        /// </summary>
        public Rectangle AxisRect()
        {
            Rectangle rect = this.Parent.ChartRect;
            return this.Horizontal
                ? Rectangle.FromLTRB(this.IStartPos, rect.Top, this.IEndPos, rect.Bottom)
                : Rectangle.FromLTRB(rect.Left, this.IStartPos, rect.Right, this.IEndPos);
        }

        internal AxisScale Scale()
        {
            return new AxisScale(this.Minimum, this.Maximum, this.IStartPos, this.IEndPos, this.Horizontal);
        }

        internal double ValueAt(Point point)
        {
            return this.CalcPosPoint(this.Horizontal ? point.X : point.Y);
        }

        /// <summary>
        /// Whether a point lies within the extent of the axis.
        /// </summary>
        internal bool Holds(Point point)
        {
            int pixel = this.Horizontal ? point.X : point.Y;
            return pixel >= this.IStartPos && pixel <= this.IEndPos;
        }

        /// <summary>
        /// Draws the axis line, the ticks, grid lines and labels at each step, and the title.
        /// </summary>
        internal void Draw(Graphics g, Rectangle rect)
        {
            AxisScale scale = this.Scale();
            int start = this.IStartPos;
            int end = this.IEndPos;
            float across = this.Horizontal
                ? (this.OtherSide ? rect.Top + (float)(rect.Height * this.RelativePosition / 100) : rect.Bottom - (float)(rect.Height * this.RelativePosition / 100))
                : (this.OtherSide ? rect.Right - (float)(rect.Width * this.RelativePosition / 100) : rect.Left + (float)(rect.Width * this.RelativePosition / 100));
            int outward = this.Horizontal != this.OtherSide ? 1 : -1;
            var format = new StringFormat
            {
                Alignment = this.Horizontal ? StringAlignment.Center : (outward < 0 ? StringAlignment.Far : StringAlignment.Near),
                LineAlignment = this.Horizontal ? (outward < 0 ? StringAlignment.Far : StringAlignment.Near) : StringAlignment.Center
            };

            using (format)
            using (Pen pen = this.AxisPen.Create())
            using (var gridPen = new Pen(Color.LightGray))
            using (var brush = new SolidBrush(this.Parent.ForeColor))
            {
                if (this.AxisPen.Visible)
                {
                    g.DrawLine(pen, this.Along(start, across), this.Along(end, across));
                }

                foreach (double value in this.Steps(Math.Abs(end - start)))
                {
                    float at = (float)scale.ToPixel(value);
                    if (this.Grid.Visible)
                    {
                        g.DrawLine(gridPen, this.Along(at, this.Horizontal ? rect.Top : rect.Left), this.Along(at, this.Horizontal ? rect.Bottom : rect.Right));
                    }

                    g.DrawLine(pen, this.Along(at, across), this.Along(at, across + outward * TChart.TickLength));
                    if (this.Labels.Visible)
                    {
                        g.DrawString(value.ToString("0.###", CultureInfo.CurrentCulture), this.Parent.Font, brush, this.Along(at, across + outward * (TChart.TickLength + 2)), format);
                    }
                }

                if (!string.IsNullOrEmpty(this.Title.Text))
                {
                    format.Alignment = StringAlignment.Center;
                    format.LineAlignment = outward < 0 ? StringAlignment.Far : StringAlignment.Near;
                    format.FormatFlags = this.Horizontal ? 0 : StringFormatFlags.DirectionVertical;
                    g.DrawString(this.Title.Text, this.Parent.Font, brush, this.Along(0.5f * (start + end), across + outward * this.LabelWidth), format);
                }
            }
        }

        /// <summary>
        /// Values of the labels: multiples of a round step (at least Increment) that leaves ~40 pixels between labels.
        /// </summary>
        private IEnumerable<double> Steps(int pixels)
        {
            double min = this.Minimum;
            double max = this.Maximum;
            if (!(max > min) || pixels <= 0)
            {
                yield break;
            }

            double rough = (max - min) * 40 / pixels;
            double power = Math.Pow(10, Math.Floor(Math.Log10(rough)));
            double mantissa = rough / power;
            double step = Math.Max(this.Increment, (mantissa <= 1 ? 1 : mantissa <= 2 ? 2 : mantissa <= 5 ? 5 : 10) * power);
            for (double k = Math.Ceiling(min / step); k * step <= max; k++)
            {
                yield return k == 0 ? 0 : k * step;
            }
        }

        private PointF Along(float along, float across)
        {
            return this.Horizontal ? new PointF(along, across) : new PointF(across, along);
        }

        private int PixelAt(double percent)
        {
            Rectangle rect = this.Parent.ChartRect;
            return this.Horizontal
                ? rect.Left + (int)Math.Round(rect.Width * percent / 100)
                : rect.Top + (int)Math.Round(rect.Height * percent / 100);
        }

        /// <summary>
        /// The automatic minimum or maximum: from the X (horizontal) or Y (vertical) values of the series drawn
        /// against this axis, 0 when none has points.
        /// </summary>
        private double Limit(bool lowest)
        {
            IEnumerable<ValueList> lists = this.OwnSeries.Select(s => this.Horizontal ? s.XValues : s.YValues);
            return lowest ? lists.Select(l => l.Minimum).DefaultIfEmpty().Min() : lists.Select(l => l.Maximum).DefaultIfEmpty().Max();
        }

        /// <summary>
        /// Keeps the current automatic range as a set one, before one end of it is changed.
        /// </summary>
        private void Fix()
        {
            if (this.Automatic)
            {
                this.minimum = this.Limit(true);
                this.maximum = this.Limit(false);
                this.Automatic = false;
            }
        }
    }

    /// <summary>
    /// Linear mapping between the values of an axis and pixels (vertical axes grow upwards).
    /// </summary>
    internal readonly struct AxisScale
    {
        private readonly double minimum;
        private readonly double origin;
        private readonly double factor;

        internal AxisScale(double minimum, double maximum, int start, int end, bool horizontal)
        {
            this.minimum = minimum;
            this.origin = horizontal ? start : end;
            double span = maximum - minimum;
            this.factor = span == 0 ? 0 : (horizontal ? end - start : start - end) / span;
        }

        internal double ToPixel(double value)
        {
            return this.origin + (value - this.minimum) * this.factor;
        }

        internal double ToValue(double pixel)
        {
            return this.factor == 0 ? this.minimum : this.minimum + (pixel - this.origin) / this.factor;
        }
    }

    /// <summary>
    /// An axis title.
    /// </summary>
    public class AxisTitle
    {
        /// <summary>
        /// Text drawn beside the labels.
        /// </summary>
        public string Text { get; set; }
    }

    /// <summary>
    /// Axis labels.
    /// </summary>
    public class AxisLabels
    {
        /// <summary>
        /// Whether the labels are drawn.
        /// </summary>
        public bool Visible { get; set; } = true;

        /// <summary>
        /// Angle (kept; labels are drawn level).
        /// </summary>
        public int Angle { get; set; }

        /// <summary>
        /// Whether labels at the ends stay on the axis (kept).
        /// </summary>
        public bool OnAxis { get; set; }

        /// <summary>
        /// Fixed room for the labels (kept).
        /// </summary>
        public int CustomSize { get; set; }
    }
}
