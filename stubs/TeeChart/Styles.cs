// Stand-in for Steema TeeChart for .NET, not served by any package registry; computes axis ranges, zoom/pan,
// pixel/value conversion, series statistics, cursor and export; drawing is plain.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Steema.TeeChart.Drawing;

namespace Steema.TeeChart.Styles
{
    /// <summary>
    /// Shape of the points of a <see cref="Points"/> series.
    /// </summary>
    public enum PointerStyles
    {
        Circle,
        SmallDot
    }

    /// <summary>
    /// Order of a value list (values are kept in the order added).
    /// </summary>
    public enum ValueListOrder
    {
        None
    }

    /// <summary>
    /// A series: X and Y values (and an optional colour for each point), drawn against the bottom axis and the
    /// left or a custom vertical axis. Drawn as a line through the points in the order added.
    /// </summary>
    public abstract class Series : ChartItem
    {
        private readonly List<Color> colors = new List<Color>();

        /// <summary>
        /// Raised before the points are drawn.
        /// </summary>
        public event PaintChartEventHandler BeforeDrawValues;

        /// <summary>
        /// Raised after the points are drawn.
        /// </summary>
        public event PaintChartEventHandler AfterDrawValues;

        /// <summary>
        /// Colour of the series.
        /// </summary>
        public Color Color { get; set; } = Color.Red;

        /// <summary>
        /// Number of points.
        /// </summary>
        public int Count => this.XValues.Count;

        /// <summary>
        /// X values.
        /// </summary>
        public ValueList XValues { get; } = new ValueList();

        /// <summary>
        /// Y values.
        /// </summary>
        public ValueList YValues { get; } = new ValueList();

        /// <summary>
        /// Custom vertical axis the series is drawn against, instead of the left axis.
        /// </summary>
        public Axis CustomVertAxis { get; set; }

        /// <summary>
        /// The horizontal axis the series is drawn against.
        /// </summary>
        public Axis GetHorizAxis => this.Parent.Axes.Bottom;

        /// <summary>
        /// The vertical axis the series is drawn against.
        /// </summary>
        public Axis GetVertAxis => this.CustomVertAxis ?? this.Parent.Axes.Left;

        /// <summary>
        /// A point.
        /// </summary>
        public SeriesXYPoint this[int index] => new SeriesXYPoint(this.XValues[index], this.YValues[index]);

        /// <summary>
        /// Adds a point; returns its index.
        /// </summary>
        public int Add(double x, double y)
        {
            return this.Add(x, y, Color.Empty);
        }

        /// <summary>
        /// Adds a point of its own colour; returns its index.
        /// </summary>
        public int Add(double x, double y, Color color)
        {
            this.XValues.Edit(values => values.Add(x));
            this.YValues.Edit(values => values.Add(y));
            this.colors.Add(color);
            this.Parent?.Changed();
            return this.Count - 1;
        }

        /// <summary>
        /// Adds points.
        /// </summary>
        public void Add(double[] xs, double[] ys)
        {
            this.XValues.Edit(values => values.AddRange(xs));
            this.YValues.Edit(values => values.AddRange(ys));
            this.colors.AddRange(Enumerable.Repeat(Color.Empty, xs.Length));
            this.Parent?.Changed();
        }

        /// <summary>
        /// Removes every point.
        /// </summary>
        public void Clear()
        {
            this.XValues.Edit(values => values.Clear());
            this.YValues.Edit(values => values.Clear());
            this.colors.Clear();
            this.Parent?.Changed();
        }

        /// <summary>
        /// Removes a point.
        /// </summary>
        public void Delete(int index)
        {
            this.XValues.Edit(values => values.RemoveAt(index));
            this.YValues.Edit(values => values.RemoveAt(index));
            this.colors.RemoveAt(index);
            this.Parent?.Changed();
        }

        /// <summary>
        /// Lowest X value (0 when empty).
        /// </summary>
        public double MinXValue()
        {
            return this.XValues.Minimum;
        }

        /// <summary>
        /// Highest X value (0 when empty).
        /// </summary>
        public double MaxXValue()
        {
            return this.XValues.Maximum;
        }

        /// <summary>
        /// Lowest Y value (0 when empty).
        /// </summary>
        public double MinYValue()
        {
            return this.YValues.Minimum;
        }

        /// <summary>
        /// Highest Y value (0 when empty).
        /// </summary>
        public double MaxYValue()
        {
            return this.YValues.Maximum;
        }

        /// <summary>
        /// Draws the points in pixels, raising BeforeDrawValues and AfterDrawValues around.
        /// </summary>
        internal void Draw(Graphics3D g)
        {
            this.BeforeDrawValues?.Invoke(this, g);
            AxisScale horizontal = this.GetHorizAxis.Scale();
            AxisScale vertical = this.GetVertAxis.Scale();
            var points = new PointF[this.Count];
            for (int i = 0; i < points.Length; i++)
            {
                points[i] = new PointF((float)horizontal.ToPixel(this.XValues[i]), (float)vertical.ToPixel(this.YValues[i]));
            }

            this.DrawValues(g.Graphics, points);
            this.AfterDrawValues?.Invoke(this, g);
        }

        internal virtual void DrawValues(Graphics g, PointF[] points)
        {
            if (points.Length > 1)
            {
                using (var pen = new Pen(this.Color))
                {
                    g.DrawLines(pen, points);
                }
            }
        }

        /// <summary>
        /// Colour of a point: its own, or the series colour.
        /// </summary>
        private protected Color PointColor(int index)
        {
            return this.colors[index].IsEmpty ? this.Color : this.colors[index];
        }
    }

    /// <summary>
    /// A line series (the graph channels).
    /// </summary>
    public class FastLine : Series
    {
    }

    /// <summary>
    /// A line series joining the points in the order added (track outlines).
    /// </summary>
    public class HorizLine : Series
    {
    }

    /// <summary>
    /// A series drawn as separate points.
    /// </summary>
    public class Points : Series
    {
        /// <summary>
        /// Shape of the points.
        /// </summary>
        public SeriesPointer Pointer { get; } = new SeriesPointer();

        internal override void DrawValues(Graphics g, PointF[] points)
        {
            SeriesPointer p = this.Pointer;
            using (Pen pen = p.Pen.Create())
            using (var brush = new SolidBrush(this.Color))
            {
                for (int i = 0; i < points.Length; i++)
                {
                    brush.Color = this.PointColor(i);
                    if (p.Style == PointerStyles.SmallDot)
                    {
                        float size = Math.Max(1, p.Pen.Width);
                        g.FillRectangle(brush, points[i].X - 0.5f * size, points[i].Y - 0.5f * size, size, size);
                    }
                    else
                    {
                        var circle = new RectangleF(points[i].X - p.HorizSize, points[i].Y - p.VertSize, 2 * p.HorizSize, 2 * p.VertSize);
                        g.FillEllipse(brush, circle);
                        if (p.Pen.Visible)
                        {
                            g.DrawEllipse(pen, circle);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Shape of the points of a <see cref="Points"/> series.
    /// </summary>
    public class SeriesPointer
    {
        /// <summary>
        /// Shape.
        /// </summary>
        public PointerStyles Style { get; set; }

        /// <summary>
        /// Half width of a circle, in pixels.
        /// </summary>
        public int HorizSize { get; set; } = 4;

        /// <summary>
        /// Half height of a circle, in pixels.
        /// </summary>
        public int VertSize { get; set; } = 4;

        /// <summary>
        /// Outline of a circle; its width is the size of a small dot.
        /// </summary>
        public ChartPen Pen { get; } = new ChartPen();
    }

    /// <summary>
    /// The X or Y values of a series; its minimum and maximum are kept until the values change.
    /// </summary>
    public class ValueList
    {
        private readonly List<double> values = new List<double>();
        private double[] range;

        /// <summary>
        /// Number of values.
        /// </summary>
        public int Count => this.values.Count;

        /// <summary>
        /// A copy of the values.
        /// </summary>
        public double[] Value => this.values.ToArray();

        /// <summary>
        /// Lowest value (0 when empty).
        /// </summary>
        public double Minimum => this.Range[0];

        /// <summary>
        /// Highest value (0 when empty).
        /// </summary>
        public double Maximum => this.Range[1];

        /// <summary>
        /// Order (kept; values stay in the order added).
        /// </summary>
        public ValueListOrder Order { get; set; }

        private double[] Range => this.range ??= this.values.Count == 0 ? new double[2] : new[] { this.values.Min(), this.values.Max() };

        /// <summary>
        /// A value, to read or change in place.
        /// </summary>
        public double this[int index]
        {
            get => this.values[index];
            set
            {
                this.values[index] = value;
                this.range = null;
            }
        }

        internal void Edit(Action<List<double>> edit)
        {
            edit(this.values);
            this.range = null;
        }
    }

    /// <summary>
    /// A point of a series.
    /// </summary>
    public class SeriesXYPoint
    {
        internal SeriesXYPoint(double x, double y)
        {
            this.X = x;
            this.Y = y;
        }

        /// <summary>
        /// X value.
        /// </summary>
        public double X { get; }

        /// <summary>
        /// Y value.
        /// </summary>
        public double Y { get; }
    }
}
