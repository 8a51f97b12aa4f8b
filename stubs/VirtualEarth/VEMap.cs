// Stand-in for WpfVirtualEarthControl (not served by any package registry): a map element that stores the style,
// centre, zoom level and shapes it is given and draws nothing. No job reaches it: the start/finish wizard never
// creates its map and draws the track with a chart instead.
using System.Collections.Generic;
using System.Windows;

namespace WpfVirtualEarthControl
{
    /// <summary>
    /// The map styles.
    /// </summary>
    public enum VEMapStyle
    {
        /// <summary>Road map.</summary>
        Road
    }

    /// <summary>
    /// The kinds of shape on a map.
    /// </summary>
    public enum VEShapeType
    {
        /// <summary>A pin at one point.</summary>
        Pushpin,

        /// <summary>A line through points.</summary>
        Polyline
    }

    /// <summary>
    /// A point on the map, in degrees.
    /// </summary>
    public class VELatLong
    {
        /// <summary>
        /// Creates a point.
        /// </summary>
        /// <param name="latitude">The latitude, in degrees (North positive).</param>
        /// <param name="longitude">The longitude, in degrees (East positive).</param>
        public VELatLong(double latitude, double longitude)
        {
            this.Latitude = latitude;
            this.Longitude = longitude;
        }

        /// <summary>Gets the latitude, in degrees.</summary>
        public double Latitude { get; }

        /// <summary>Gets the longitude, in degrees.</summary>
        public double Longitude { get; }
    }

    /// <summary>
    /// A shape on the map: a pin or a line.
    /// </summary>
    public class VEShape
    {
        /// <summary>
        /// Creates a shape at one point.
        /// </summary>
        /// <param name="type">The kind of shape.</param>
        /// <param name="point">The point.</param>
        public VEShape(VEShapeType type, VELatLong point)
            : this(type, new List<VELatLong> { point })
        {
        }

        /// <summary>
        /// Creates a shape through points.
        /// </summary>
        /// <param name="type">The kind of shape.</param>
        /// <param name="points">The points.</param>
        public VEShape(VEShapeType type, List<VELatLong> points)
        {
            this.ShapeType = type;
            this.Points = points;
        }

        /// <summary>Gets the kind of shape.</summary>
        public VEShapeType ShapeType { get; }

        /// <summary>Gets the points.</summary>
        public List<VELatLong> Points { get; }

        /// <summary>Gets or sets data attached to the shape (e.g. a pin's description).</summary>
        public object Tag { get; set; }
    }

    /// <summary>
    /// The map element.
    /// </summary>
    public class VEMap : FrameworkElement
    {
        /// <summary>Gets the map style.</summary>
        public VEMapStyle MapStyle { get; private set; }

        /// <summary>Gets the centre of the view.</summary>
        public VELatLong Center { get; private set; }

        /// <summary>Gets the zoom level.</summary>
        public int ZoomLevel { get; private set; }

        /// <summary>Gets the shapes on the map.</summary>
        public List<VEShape> Shapes { get; } = new List<VEShape>();

        /// <summary>
        /// Sets the map style.
        /// </summary>
        /// <param name="style">The style.</param>
        public void SetMapStyle(VEMapStyle style)
        {
            this.MapStyle = style;
        }

        /// <summary>
        /// Loads the map (there are no tiles to load here).
        /// </summary>
        public void LoadMap()
        {
        }

        /// <summary>
        /// Centres the view on a point.
        /// </summary>
        /// <param name="center">The point.</param>
        public void SetCenter(VELatLong center)
        {
            this.Center = center;
        }

        /// <summary>
        /// Sets the zoom level.
        /// </summary>
        /// <param name="level">The level (higher is closer).</param>
        public void SetZoomLevel(int level)
        {
            this.ZoomLevel = level;
        }

        /// <summary>
        /// Takes all shapes off the map.
        /// </summary>
        public void Clear()
        {
            this.Shapes.Clear();
        }

        /// <summary>
        /// Puts a shape on the map.
        /// </summary>
        /// <param name="shape">The shape.</param>
        public void AddShape(VEShape shape)
        {
            this.Shapes.Add(shape);
        }
    }
}
