/*
 * Declares small carriers: a pushpin description, a chart point, the outcome of placing a
 * start/finish (a difference, a map location and a country) and the data for drawing a track on
 * the map.
 */
using WpfVirtualEarthControl;

namespace CircuitTools
{
    public class PushPinBinding
    {
        public string Description { get; set; }
    }
    
    class ChartPoint
    {
        /// <summary>
        /// Longitude is stored as the X axis and latitude as Y.
        /// </summary>
        internal double LongitudeX;
        internal double LatitudeY;

        internal ChartPoint(double LongitudeX, double LatitudeY)
        {
            this.LongitudeX = LongitudeX;
            this.LatitudeY = LatitudeY;
        }
    }

    class AddStartFinishResult
    {
        internal readonly double difference;
        internal readonly VELatLong latlong;
        internal readonly CountryInfo country;

        internal AddStartFinishResult(double difference, VELatLong latlong, CountryInfo country)
        {
            this.difference = difference;
            this.latlong = latlong;
            this.country = country;
        }
    }

    class veMapInfo
    {
        internal readonly VELatLong Centre;
        internal readonly VEShape Track;
        internal readonly System.Windows.Size TrackSize;

        internal veMapInfo(VELatLong Centre, System.Collections.Generic.List<VELatLong> TrackPoints, System.Windows.Size TrackSize)
        {
            // Builds a new VELatLong from the centre's coordinates rather than keeping the
            // caller's object, and turns the point list into one polyline shape.
            this.Centre = new VELatLong(Centre.Latitude, Centre.Longitude);
            Track = new VEShape(VEShapeType.Polyline, TrackPoints);
            this.TrackSize = new System.Windows.Size(TrackSize.Width, TrackSize.Height);
        }
    }
}
