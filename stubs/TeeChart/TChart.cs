// Stand-in for Steema TeeChart for .NET, not served by any package registry; computes axis ranges, zoom/pan,
// pixel/value conversion, series statistics, cursor and export; drawing is plain.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;
using System.Linq;
using System.Windows.Forms;
using Steema.TeeChart.Drawing;
using Steema.TeeChart.Styles;
using Steema.TeeChart.Tools;

namespace Steema.TeeChart
{
    /// <summary>
    /// Handles the painting of a chart or of one of its series.
    /// </summary>
    public delegate void PaintChartEventHandler(object sender, Graphics3D g);

    /// <summary>
    /// The axes a mouse zoom changes.
    /// </summary>
    public enum ZoomDirections
    {
        Both,
        Horizontal
    }

    /// <summary>
    /// The axes a mouse pan moves.
    /// </summary>
    public enum ScrollModes
    {
        Both,
        Vertical
    }

    /// <summary>
    /// The unit of the panel margins.
    /// </summary>
    public enum PanelMarginUnits
    {
        Pixels
    }

    /// <summary>
    /// A Windows Forms chart: holds series, axes and tools, draws them, and zooms and pans with the mouse
    /// (rubber band with the left button, pan with the right one; a band drawn right to left undoes the zoom).
    /// </summary>
    public class TChart : Control
    {
        /// <summary>
        /// Length of the axis tick marks in pixels.
        /// </summary>
        internal const int TickLength = 4;

        // Where the mouse button went down, and where a pan last moved the axes to
        private Point pressed;
        private Point panned;

        // The zoom rubber band while the left button is held, the cursor being dragged, and whether a pan is on
        private Rectangle? band;
        private CursorTool grabbed;
        private bool panning;

        // The chart rectangle while a drawing is in progress
        private Rectangle? drawing;

        /// <summary>
        /// Creates an empty chart with a left and a bottom axis.
        /// </summary>
        public TChart()
        {
            this.SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
            this.Chart = new Chart(this);
            this.Axes = new Axes(this);
            this.Series = new ChartCollection<Series>(this);
            this.Tools = new ChartCollection<Tool>(this);
            this.Zoom = new Zoom(this);
            this.Printer = new Printer(this);
        }

        /// <summary>
        /// Raised at the start of each drawing of the chart.
        /// </summary>
        public event PaintChartEventHandler BeforeDraw;

        /// <summary>
        /// Raised after the user zoomed with the mouse, and after ZoomPercent.
        /// </summary>
        public event EventHandler Zoomed;

        /// <summary>
        /// Raised while the user pans with the mouse.
        /// </summary>
        public event EventHandler Scroll;

        /// <summary>
        /// Raised after a zoom was undone.
        /// </summary>
        public event EventHandler UndoneZoom;

        /// <summary>
        /// The axes.
        /// </summary>
        public Axes Axes { get; }

        /// <summary>
        /// The chart itself, handed to the tools and export formats.
        /// </summary>
        public Chart Chart { get; }

        /// <summary>
        /// The series, drawn in order.
        /// </summary>
        public ChartCollection<Series> Series { get; }

        /// <summary>
        /// The tools (cursors, annotations, lines).
        /// </summary>
        public ChartCollection<Tool> Tools { get; }

        /// <summary>
        /// Whether changes of data, ranges and tools repaint the chart.
        /// </summary>
        public bool AutoRepaint { get; set; } = true;

        /// <summary>
        /// Mouse zoom settings.
        /// </summary>
        public Zoom Zoom { get; }

        /// <summary>
        /// Mouse pan settings.
        /// </summary>
        public Panning Panning { get; } = new Panning();

        /// <summary>
        /// Background and margins.
        /// </summary>
        public ChartPanel Panel { get; } = new ChartPanel();

        /// <summary>
        /// The back wall behind the series.
        /// </summary>
        public Walls Walls { get; } = new Walls();

        /// <summary>
        /// The legend (not drawn).
        /// </summary>
        public ChartPart Legend { get; } = new ChartPart();

        /// <summary>
        /// The header (not drawn).
        /// </summary>
        public ChartPart Header { get; } = new ChartPart();

        /// <summary>
        /// 2D/3D setting (drawing is always 2D).
        /// </summary>
        public Aspect Aspect { get; } = new Aspect();

        /// <summary>
        /// The surface of the drawing in progress.
        /// </summary>
        public Graphics3D Graphics3D { get; private set; }

        /// <summary>
        /// Prints the chart.
        /// </summary>
        public Printer Printer { get; }

        /// <summary>
        /// The rectangle the series are drawn in: the control less the panel margins and the room for the
        /// labels and title of the left and bottom axes.
        /// </summary>
        internal Rectangle ChartRect
        {
            get
            {
                if (this.drawing.HasValue)
                {
                    return this.drawing.Value;
                }

                int left = (int)this.Panel.MarginLeft + this.Axes.Left.LabelSpace;
                int top = (int)this.Panel.MarginTop;
                int right = this.Width - (int)this.Panel.MarginRight;
                int bottom = this.Height - (int)this.Panel.MarginBottom - this.Axes.Bottom.LabelSpace;
                return Rectangle.FromLTRB(left, top, Math.Max(left, right), Math.Max(top, bottom));
            }
        }

        /// <summary>
        /// Repaints after a change, unless AutoRepaint is off.
        /// </summary>
        internal void Changed()
        {
            if (this.AutoRepaint)
            {
                this.Invalidate();
            }
        }

        internal void OnZoomed()
        {
            this.Zoomed?.Invoke(this, EventArgs.Empty);
        }

        internal void OnUndoneZoom()
        {
            this.UndoneZoom?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Draws the chart: background, back wall, axes, series, tools and the zoom band.
        /// </summary>
        internal void Draw(Graphics g)
        {
            this.Graphics3D = new Graphics3D(g);
            using (var brush = new SolidBrush(this.Panel.Color))
            {
                g.FillRectangle(brush, 0, 0, this.Width, this.Height);
            }

            this.BeforeDraw?.Invoke(this, this.Graphics3D);
            Rectangle rect = this.ChartRect;
            this.drawing = rect;
            try
            {
                using (var brush = new SolidBrush(this.Walls.Back.Color))
                {
                    g.FillRectangle(brush, rect);
                }

                foreach (Axis axis in this.Axes.All.Where(a => a.IsShown))
                {
                    axis.Draw(g, rect);
                }

                foreach (Series series in this.Series)
                {
                    series.Draw(this.Graphics3D);
                }

                foreach (Tool tool in this.Tools.Where(t => t.Active))
                {
                    tool.Draw(g, rect);
                }

                if (this.band.HasValue)
                {
                    using (Pen pen = this.Zoom.Pen.Create())
                    {
                        g.DrawRectangle(pen, this.band.Value);
                    }
                }
            }
            finally
            {
                this.drawing = null;
            }
        }

        /// <summary>
        /// Gives the chart 800 x 600 pixels while it has no size (never laid out), to draw it; returns the size to put back.
        /// </summary>
        internal Size SizeForDrawing()
        {
            Size size = this.Size;
            if (this.Width == 0 || this.Height == 0)
            {
                this.Size = new Size(800, 600);
            }

            return size;
        }

        /// <summary>
        /// Draws the chart into a bitmap of its size, or of 800 x 600 pixels while it has no size (never laid out).
        /// </summary>
        internal Bitmap ToBitmap()
        {
            Size size = this.SizeForDrawing();
            var bitmap = new Bitmap(this.Width, this.Height);
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                this.Draw(g);
            }

            this.Size = size;
            return bitmap;
        }

        /// <inheritdoc/>
        protected override void OnPaint(PaintEventArgs e)
        {
            this.Draw(e.Graphics);
            base.OnPaint(e);
        }

        /// <inheritdoc/>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            this.pressed = this.panned = e.Location;
            if (e.Button == MouseButtons.Left)
            {
                this.grabbed = this.Tools.OfType<CursorTool>().FirstOrDefault(c => c.Active && !c.FollowMouse && c.Grabs(e.Location));
                this.band = this.grabbed == null ? new Rectangle(e.Location, Size.Empty) : (Rectangle?)null;
            }
            else if (e.Button == MouseButtons.Right)
            {
                this.panning = true;
            }

            base.OnMouseDown(e);
        }

        /// <inheritdoc/>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            foreach (CursorTool cursor in this.Tools.OfType<CursorTool>().Where(c => c.Active && (c.FollowMouse || c == this.grabbed)).ToArray())
            {
                cursor.MoveTo(e.Location);
            }

            if (this.band.HasValue)
            {
                Rectangle rect = this.ChartRect;
                Point a = this.Clamp(this.pressed);
                Point b = this.Clamp(e.Location);
                bool both = this.Zoom.Direction == ZoomDirections.Both;
                this.band = Rectangle.FromLTRB(Math.Min(a.X, b.X), both ? Math.Min(a.Y, b.Y) : rect.Top, Math.Max(a.X, b.X), both ? Math.Max(a.Y, b.Y) : rect.Bottom);
                this.Invalidate();
            }
            else if (this.panning && e.Location != this.panned)
            {
                this.Pan(e.Location);
            }

            base.OnMouseMove(e);
        }

        /// <inheritdoc/>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            if (this.band.HasValue)
            {
                this.band = null;
                this.Invalidate();
                this.ZoomTo(e.Location);
            }

            this.panning = false;
            this.grabbed = null;
            base.OnMouseUp(e);
        }

        /// <summary>
        /// Ends a rubber band (within the chart rectangle): zooms the axes under it to its extent when it was drawn
        /// right (and down) by more than MinPixels, undoes the zoom when it was drawn left (or up).
        /// </summary>
        private void ZoomTo(Point mouse)
        {
            bool both = this.Zoom.Direction == ZoomDirections.Both;
            Point start = this.Clamp(this.pressed);
            Point end = this.Clamp(mouse);
            int dx = end.X - start.X;
            int dy = end.Y - start.Y;
            int min = this.Zoom.MinPixels;
            if (dx < -min || (both && dy < -min))
            {
                this.Zoom.Undo();
            }
            else if (dx > min && (!both || dy > min))
            {
                foreach (Axis axis in this.Axes.All.Where(a => (both || a.Horizontal) && a.Holds(start) && a.Holds(end)).ToArray())
                {
                    axis.SetMinMax(axis.ValueAt(start), axis.ValueAt(end));
                }

                this.Zoomed?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Moves the ranges of the axes under the point where the pan began so that the data follows the mouse.
        /// </summary>
        private void Pan(Point to)
        {
            bool both = this.Panning.Allow == ScrollModes.Both;
            foreach (Axis axis in this.Axes.All.Where(a => (both || !a.Horizontal) && a.Holds(this.pressed)).ToArray())
            {
                double shift = axis.ValueAt(this.panned) - axis.ValueAt(to);
                axis.SetMinMax(axis.Minimum + shift, axis.Maximum + shift);
            }

            this.panned = to;
            this.Scroll?.Invoke(this, EventArgs.Empty);
        }

        private Point Clamp(Point point)
        {
            Rectangle rect = this.ChartRect;
            return new Point(Math.Max(rect.Left, Math.Min(rect.Right, point.X)), Math.Max(rect.Top, Math.Min(rect.Bottom, point.Y)));
        }
    }

    /// <summary>
    /// The chart of a <see cref="TChart"/>, as handed to tools and export formats.
    /// </summary>
    public class Chart
    {
        internal Chart(TChart parent)
        {
            this.Parent = parent;
        }

        /// <summary>
        /// The axes.
        /// </summary>
        public Axes Axes => this.Parent.Axes;

        /// <summary>
        /// The back wall.
        /// </summary>
        public Walls Walls => this.Parent.Walls;

        /// <summary>
        /// Width of the chart in pixels.
        /// </summary>
        public int Width
        {
            get => this.Parent.Width;
            set => this.Parent.Width = value;
        }

        /// <summary>
        /// Height of the chart in pixels.
        /// </summary>
        public int Height
        {
            get => this.Parent.Height;
            set => this.Parent.Height = value;
        }

        internal TChart Parent { get; }
    }

    /// <summary>
    /// Base of the series and tools: something that belongs to one chart.
    /// </summary>
    public abstract class ChartItem : IDisposable
    {
        /// <summary>
        /// The chart this belongs to, null until added.
        /// </summary>
        internal TChart Parent { get; set; }

        /// <summary>
        /// The collection this was added to.
        /// </summary>
        internal IList Owner { get; set; }

        /// <summary>
        /// Removes this from its chart.
        /// </summary>
        public void Dispose()
        {
            this.Owner?.Remove(this);
        }
    }

    /// <summary>
    /// The series or the tools of a chart.
    /// </summary>
    public class ChartCollection<T> : Collection<T> where T : ChartItem
    {
        private readonly TChart chart;

        internal ChartCollection(TChart chart)
        {
            this.chart = chart;
        }

        /// <inheritdoc/>
        protected override void InsertItem(int index, T item)
        {
            item.Parent = this.chart;
            item.Owner = this;
            base.InsertItem(index, item);
            this.chart.Changed();
        }

        /// <inheritdoc/>
        protected override void RemoveItem(int index)
        {
            this[index].Parent = null;
            this[index].Owner = null;
            base.RemoveItem(index);
            this.chart.Changed();
        }
    }

    /// <summary>
    /// Mouse zoom settings, and zooming from code.
    /// </summary>
    public class Zoom
    {
        private readonly TChart chart;

        internal Zoom(TChart chart)
        {
            this.chart = chart;
        }

        /// <summary>
        /// The axes a mouse zoom (and ZoomPercent) changes.
        /// </summary>
        public ZoomDirections Direction { get; set; }

        /// <summary>
        /// Pen of the rubber band.
        /// </summary>
        public ChartPen Pen { get; } = new ChartPen();

        /// <summary>
        /// The least drag, in pixels, that zooms.
        /// </summary>
        public int MinPixels { get; set; } = 16;

        /// <summary>
        /// Returns every axis to its automatic range and raises UndoneZoom.
        /// </summary>
        public void Undo()
        {
            foreach (Axis axis in this.chart.Axes.All)
            {
                axis.Automatic = true;
            }

            this.chart.Invalidate();
            this.chart.OnUndoneZoom();
        }

        /// <summary>
        /// Zooms around the centre of the axes (100 keeps the range, above 100 zooms in, below zooms out) and raises Zoomed.
        /// </summary>
        public void ZoomPercent(double percent)
        {
            foreach (Axis axis in this.chart.Axes.All.Where(a => this.Direction == ZoomDirections.Both || a.Horizontal).ToArray())
            {
                double centre = 0.5 * (axis.Minimum + axis.Maximum);
                double half = 0.5 * (axis.Maximum - axis.Minimum) * 100 / percent;
                axis.SetMinMax(centre - half, centre + half);
            }

            this.chart.OnZoomed();
        }
    }

    /// <summary>
    /// Mouse pan settings.
    /// </summary>
    public class Panning
    {
        /// <summary>
        /// The axes a pan with the right button moves.
        /// </summary>
        public ScrollModes Allow { get; set; }
    }

    /// <summary>
    /// Prints the chart, scaled to fit the page (at 800 x 600 pixels while it has no size, as ToBitmap).
    /// </summary>
    public class Printer
    {
        internal Printer(TChart chart)
        {
            this.PrintDocument.PrintPage += (sender, e) =>
            {
                Rectangle page = e.MarginBounds;
                Size size = chart.SizeForDrawing();
                float scale = Math.Min(page.Width / (float)chart.Width, page.Height / (float)chart.Height);
                e.Graphics.TranslateTransform(page.Left, page.Top);
                e.Graphics.ScaleTransform(scale, scale);
                chart.Draw(e.Graphics);
                chart.Size = size;
            };
        }

        /// <summary>
        /// Whether to print in landscape.
        /// </summary>
        public bool Landscape { get; set; }

        /// <summary>
        /// The document printed (printer settings).
        /// </summary>
        public PrintDocument PrintDocument { get; } = new PrintDocument();

        /// <summary>
        /// Prints the chart on one page.
        /// </summary>
        public void Print()
        {
            this.PrintDocument.DefaultPageSettings.Landscape = this.Landscape;
            this.PrintDocument.Print();
        }
    }

    /// <summary>
    /// A line style.
    /// </summary>
    public class ChartPen
    {
        /// <summary>
        /// Colour.
        /// </summary>
        public Color Color { get; set; } = Color.Black;

        /// <summary>
        /// Dash style.
        /// </summary>
        public DashStyle Style { get; set; }

        /// <summary>
        /// Width in pixels.
        /// </summary>
        public int Width { get; set; } = 1;

        /// <summary>
        /// Whether the line is drawn.
        /// </summary>
        public bool Visible { get; set; } = true;

        internal Pen Create()
        {
            return new Pen(this.Color, this.Width) { DashStyle = this.Style };
        }
    }

    /// <summary>
    /// A part of the chart that can be hidden (the drawn ones: axis grid; the others are only kept).
    /// </summary>
    public class ChartPart
    {
        /// <summary>
        /// Whether it is shown.
        /// </summary>
        public bool Visible { get; set; } = true;
    }

    /// <summary>
    /// Background colour and margins of the chart.
    /// </summary>
    public class ChartPanel
    {
        /// <summary>
        /// Background colour.
        /// </summary>
        public Color Color { get; set; } = SystemColors.Control;

        /// <summary>
        /// Unit of the margins.
        /// </summary>
        public PanelMarginUnits MarginUnits { get; set; }

        /// <summary>
        /// Left margin.
        /// </summary>
        public double MarginLeft { get; set; } = 10;

        /// <summary>
        /// Right margin.
        /// </summary>
        public double MarginRight { get; set; } = 10;

        /// <summary>
        /// Top margin.
        /// </summary>
        public double MarginTop { get; set; } = 10;

        /// <summary>
        /// Bottom margin.
        /// </summary>
        public double MarginBottom { get; set; } = 10;

        /// <summary>
        /// Background gradient (not drawn).
        /// </summary>
        public ChartPart Gradient { get; } = new ChartPart();

        /// <summary>
        /// Border bevel (not drawn).
        /// </summary>
        public Bevel Bevel { get; } = new Bevel();
    }

    /// <summary>
    /// A border bevel.
    /// </summary>
    public class Bevel
    {
        /// <summary>
        /// Width in pixels.
        /// </summary>
        public int Width { get; set; }
    }

    /// <summary>
    /// The chart walls.
    /// </summary>
    public class Walls
    {
        /// <summary>
        /// The back wall, behind the series.
        /// </summary>
        public Wall Back { get; } = new Wall();
    }

    /// <summary>
    /// A chart wall.
    /// </summary>
    public class Wall
    {
        /// <summary>
        /// Colour.
        /// </summary>
        public Color Color { get; set; } = Color.White;

        /// <summary>
        /// Gradient (not drawn).
        /// </summary>
        public ChartPart Gradient { get; } = new ChartPart();
    }

    /// <summary>
    /// 2D/3D setting.
    /// </summary>
    public class Aspect
    {
        /// <summary>
        /// Whether the chart is 3D (kept; drawing is 2D).
        /// </summary>
        public bool View3D { get; set; }
    }
}
