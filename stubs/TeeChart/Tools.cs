// Stand-in for Steema TeeChart for .NET, not served by any package registry; computes axis ranges, zoom/pan,
// pixel/value conversion, series statistics, cursor and export; drawing is plain.
using System;
using System.Drawing;
using Steema.TeeChart.Styles;

namespace Steema.TeeChart.Tools
{
    /// <summary>
    /// Lines of a cursor.
    /// </summary>
    public enum CursorToolStyles
    {
        Both,
        Vertical
    }

    /// <summary>
    /// A tool drawn over the series.
    /// </summary>
    public abstract class Tool : ChartItem
    {
        private bool active = true;

        /// <summary>
        /// Whether the tool is drawn and works.
        /// </summary>
        public bool Active
        {
            get => this.active;
            set
            {
                this.active = value;
                this.Parent?.Changed();
            }
        }

        internal virtual void Draw(Graphics g, Rectangle rect)
        {
        }
    }

    /// <summary>
    /// A cursor at (XValue, YValue): a vertical line, or a cross. It can follow the mouse (snapping to the
    /// nearest point of its series) or be dragged with the left button; both raise Change.
    /// </summary>
    public class CursorTool : Tool
    {
        private double xValue;
        private double yValue;

        /// <summary>
        /// Raised when the mouse moves the cursor; the handler may change XValue.
        /// </summary>
        public event EventHandler<CursorChangeEventArgs> Change;

        /// <summary>
        /// Lines drawn.
        /// </summary>
        public CursorToolStyles Style { get; set; }

        /// <summary>
        /// Pen of the lines.
        /// </summary>
        public ChartPen Pen { get; } = new ChartPen();

        /// <summary>
        /// Whether the cursor follows the mouse.
        /// </summary>
        public bool FollowMouse { get; set; }

        /// <summary>
        /// Whether the cursor, when it follows the mouse, jumps to the nearest point of Series.
        /// </summary>
        public bool Snap { get; set; }

        /// <summary>
        /// Fast drawing (kept).
        /// </summary>
        public bool FastCursor { get; set; }

        /// <summary>
        /// Distance in pixels within which a press grabs the cursor (negative: never).
        /// </summary>
        public int CursorClickTolerance { get; set; } = 3;

        /// <summary>
        /// Half length of the vertical line in pixels (0: the chart's height).
        /// </summary>
        public int VertSize { get; set; }

        /// <summary>
        /// Half length of the horizontal line in pixels (0: the chart's width).
        /// </summary>
        public int HorizSize { get; set; }

        /// <summary>
        /// The series the cursor snaps to, and whose axes it uses.
        /// </summary>
        public Series Series { get; set; }

        /// <summary>
        /// Horizontal position (value).
        /// </summary>
        public double XValue
        {
            get => this.xValue;
            set
            {
                this.xValue = value;
                this.Parent?.Changed();
            }
        }

        /// <summary>
        /// Vertical position (value).
        /// </summary>
        public double YValue
        {
            get => this.yValue;
            set
            {
                this.yValue = value;
                this.Parent?.Changed();
            }
        }

        private Axis HorizAxis => this.Series?.GetHorizAxis ?? this.Parent.Axes.Bottom;

        private Axis VertAxis => this.Series?.GetVertAxis ?? this.Parent.Axes.Left;

        /// <summary>
        /// Repaints the chart.
        /// </summary>
        public void Invalidate()
        {
            this.Parent.Invalidate();
        }

        /// <summary>
        /// Index of the point of Series nearest the cursor, in pixels (across both axes for Both, along X for
        /// Vertical), or -1 when the series is empty; difference is that distance in pixels.
        /// </summary>
        public int NearestPoint(CursorToolStyles style, out double difference)
        {
            AxisScale horizontal = this.HorizAxis.Scale();
            AxisScale vertical = this.VertAxis.Scale();
            double x = horizontal.ToPixel(this.xValue);
            double y = vertical.ToPixel(this.yValue);
            int nearest = -1;
            difference = double.MaxValue;
            for (int i = 0; i < this.Series.Count; i++)
            {
                double dx = horizontal.ToPixel(this.Series.XValues[i]) - x;
                double dy = style == CursorToolStyles.Both ? vertical.ToPixel(this.Series.YValues[i]) - y : 0;
                double distance = Math.Sqrt(dx * dx + dy * dy);
                if (distance < difference)
                {
                    nearest = i;
                    difference = distance;
                }
            }

            return nearest;
        }

        /// <summary>
        /// Whether a press at a point grabs the cursor.
        /// </summary>
        internal bool Grabs(Point point)
        {
            PointF at = this.Pixel();
            int tolerance = this.CursorClickTolerance;
            return tolerance >= 0 && (Math.Abs(at.X - point.X) <= tolerance || (this.Style == CursorToolStyles.Both && Math.Abs(at.Y - point.Y) <= tolerance));
        }

        /// <summary>
        /// Moves the cursor to the mouse (snapping to Series if asked) and raises Change.
        /// </summary>
        internal void MoveTo(Point point)
        {
            this.xValue = this.HorizAxis.CalcPosPoint(point.X);
            if (this.Style == CursorToolStyles.Both)
            {
                this.yValue = this.VertAxis.CalcPosPoint(point.Y);
            }

            int index;
            if (this.Snap && this.Series != null && (index = this.NearestPoint(this.Style, out double _)) >= 0)
            {
                this.xValue = this.Series.XValues[index];
                this.yValue = this.Style == CursorToolStyles.Both ? this.Series.YValues[index] : this.yValue;
            }

            var e = new CursorChangeEventArgs(this.xValue);
            this.Change?.Invoke(this, e);
            this.XValue = e.XValue;
        }

        internal override void Draw(Graphics g, Rectangle rect)
        {
            PointF at = this.Pixel();
            using (System.Drawing.Pen pen = this.Pen.Create())
            {
                g.DrawLine(pen, at.X, this.VertSize > 0 ? at.Y - this.VertSize : rect.Top, at.X, this.VertSize > 0 ? at.Y + this.VertSize : rect.Bottom);
                if (this.Style == CursorToolStyles.Both)
                {
                    g.DrawLine(pen, this.HorizSize > 0 ? at.X - this.HorizSize : rect.Left, at.Y, this.HorizSize > 0 ? at.X + this.HorizSize : rect.Right, at.Y);
                }
            }
        }

        private PointF Pixel()
        {
            return new PointF((float)this.HorizAxis.Scale().ToPixel(this.xValue), (float)this.VertAxis.Scale().ToPixel(this.yValue));
        }
    }

    /// <summary>
    /// Data of the cursor Change event.
    /// </summary>
    public class CursorChangeEventArgs : EventArgs
    {
        internal CursorChangeEventArgs(double xValue)
        {
            this.XValue = xValue;
        }

        /// <summary>
        /// The new horizontal position; a handler may change it.
        /// </summary>
        public double XValue { get; set; }
    }

    /// <summary>
    /// A text at a pixel position.
    /// </summary>
    public class Annotation : Tool
    {
        /// <summary>
        /// Creates the annotation on a chart.
        /// </summary>
        public Annotation(Chart chart)
        {
            chart.Parent.Tools.Add(this);
        }

        /// <summary>
        /// Left edge in pixels.
        /// </summary>
        public int Left { get; set; }

        /// <summary>
        /// Top edge in pixels.
        /// </summary>
        public int Top { get; set; }

        /// <summary>
        /// Text.
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// Box and font.
        /// </summary>
        public AnnotationShape Shape { get; } = new AnnotationShape();

        internal override void Draw(Graphics g, Rectangle rect)
        {
            if (string.IsNullOrEmpty(this.Text))
            {
                return;
            }

            Font font = this.Parent.Font;
            SizeF size = g.MeasureString(this.Text, font);
            var box = new RectangleF(this.Left, this.Top, size.Width + 4, size.Height + 4);
            using (var fill = new SolidBrush(Color.FromArgb(255 * (100 - this.Shape.Transparency) / 100, Color.White)))
            using (var text = new SolidBrush(this.Shape.Font.Color))
            {
                g.FillRectangle(fill, box);
                g.DrawString(this.Text, font, text, this.Left + 2, this.Top + 2);
            }
        }
    }

    /// <summary>
    /// Box and font of an annotation.
    /// </summary>
    public class AnnotationShape
    {
        /// <summary>
        /// Transparency of the box, 0 (opaque) to 100 (not drawn).
        /// </summary>
        public int Transparency { get; set; }

        /// <summary>
        /// Shadow (not drawn).
        /// </summary>
        public ChartPart Shadow { get; } = new ChartPart();

        /// <summary>
        /// Font colour.
        /// </summary>
        public ChartFont Font { get; } = new ChartFont();
    }

    /// <summary>
    /// A text colour.
    /// </summary>
    public class ChartFont
    {
        /// <summary>
        /// Colour.
        /// </summary>
        public Color Color { get; set; } = Color.Black;
    }

    /// <summary>
    /// The tool with which the user draws lines; the program never lets it draw, so it holds no lines.
    /// </summary>
    public class DrawLine : Tool
    {
        /// <summary>
        /// Creates the tool on a chart.
        /// </summary>
        public DrawLine(Chart chart)
        {
            chart.Parent.Tools.Add(this);
        }

        /// <summary>
        /// Whether the user may draw lines.
        /// </summary>
        public bool EnableDraw { get; set; }

        /// <summary>
        /// Whether the user may select lines.
        /// </summary>
        public bool EnableSelect { get; set; }

        /// <summary>
        /// Pen of the lines.
        /// </summary>
        public ChartPen Pen { get; } = new ChartPen();
    }
}
