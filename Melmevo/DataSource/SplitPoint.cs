using System;
using Melmevo.LapTiming;

namespace Melmevo.DataSource
{
    /// <summary>
    /// A timing gate: a point on the track and the point ten samples before it, which gives the direction of travel.
    /// </summary>
    public class SplitPoint
    {
        /// <summary>
        /// A gate from the positions of its point and of the point ten samples before it.
        /// </summary>
        /// <param name="type">The kind of gate</param>
        /// <param name="name">The gate's name</param>
        /// <param name="longitude">The longitude of the gate's point</param>
        /// <param name="latitude">The latitude of the gate's point</param>
        /// <param name="longitudeMinus10">The longitude ten samples before</param>
        /// <param name="latitudeMinus10">The latitude ten samples before</param>
        /// <param name="referenceEcef">The earth-centred position of the gate's point, or null</param>
        public SplitPoint(SplitType type, string name, LongitudeMinutes longitude, LatitudeMinutes latitude, LongitudeMinutes longitudeMinus10, LatitudeMinutes latitudeMinus10, EcefPoint referenceEcef)
        {
            this.Type = type;
            this.Name = name;
            this.LongitudeMinutes = longitude;
            this.LatitudeMinutes = latitude;
            this.LongitudeMinutesMinus10 = longitudeMinus10;
            this.LatitudeMinutesMinus10 = latitudeMinus10;
            this.ReferenceEcef = referenceEcef;
        }

        /// <summary>
        /// A gate located by its earth-centred position (taken at the base point's altitude).
        /// </summary>
        /// <param name="latitude">The latitude of the gate's point</param>
        /// <param name="longitude">The longitude of the gate's point</param>
        /// <param name="latitudeMinus10">The latitude ten samples before</param>
        /// <param name="longitudeMinus10">The longitude ten samples before</param>
        /// <param name="gateWidthMetres">Not kept: lap timing makes every gate twice Global.Instance.GateWidthMetres wide as it is when the gates are built</param>
        /// <param name="type">The kind of gate</param>
        /// <param name="name">The gate's name</param>
        public static SplitPoint GetEcefSplitPoint(LatitudeMinutes latitude, LongitudeMinutes longitude, LatitudeMinutes latitudeMinus10, LongitudeMinutes longitudeMinus10, double gateWidthMetres, SplitType type, string name)
        {
            return new SplitPoint(type, name, longitude, latitude, longitudeMinus10, latitudeMinus10, EcefPoint.FromLatLong(latitude, longitude, BasePoint.Altitude));
        }

        public SplitType Type { get; }

        public string Name { get; }

        public LatitudeMinutes LatitudeMinutes { get; }

        public LongitudeMinutes LongitudeMinutes { get; }

        public LatitudeMinutes LatitudeMinutesMinus10 { get; }

        public LongitudeMinutes LongitudeMinutesMinus10 { get; }

        /// <summary>
        /// The earth-centred position of the gate's point; null for a gate made from its positions alone.
        /// </summary>
        public EcefPoint ReferenceEcef { get; }

        /// <summary>
        /// The left-hand end of the gate (looking in the direction of travel) in metres East and North of the base point,
        /// set by LapTiming.CalculateVirtualGateInformation.
        /// </summary>
        public EastNorthPoint GateStartPoint { get; internal set; }

        public override string ToString()
        {
            return string.Format("{0} {1}", this.Type, this.Name);
        }
    }

    /// <summary>
    /// An earth-centred, earth-fixed position in metres.
    /// </summary>
    public class EcefPoint
    {
        public EcefPoint(double x, double y, double z)
        {
            this.X = x;
            this.Y = y;
            this.Z = z;
        }

        public double X { get; }

        public double Y { get; }

        public double Z { get; }

        /// <summary>
        /// The square of the WGS84 ellipsoid's eccentricity.
        /// </summary>
        internal const double EccentricitySquared = Flattening * (2 - Flattening);

        private const double SemiMajorAxis = 6378137.0;

        private const double Flattening = 1 / 298.257223563;

        /// <summary>
        /// The earth-centred position of a latitude and longitude (in minutes) and altitude on the WGS84 ellipsoid.
        /// </summary>
        internal static EcefPoint FromLatLong(double latitudeMinutes, double longitudeMinutes, double altitudeMetres)
        {
            double latitude = latitudeMinutes * Math.PI / 10800;
            double longitude = longitudeMinutes * Math.PI / 10800;
            double primeVerticalRadius = SemiMajorAxis / Math.Sqrt(1 - EccentricitySquared * Math.Sin(latitude) * Math.Sin(latitude));
            double radius = (primeVerticalRadius + altitudeMetres) * Math.Cos(latitude);

            return new EcefPoint(
                radius * Math.Cos(longitude),
                radius * Math.Sin(longitude),
                (primeVerticalRadius * (1 - EccentricitySquared) + altitudeMetres) * Math.Sin(latitude));
        }
    }

    /// <summary>
    /// A position on the local flat grid, in metres East and North.
    /// </summary>
    public struct EastNorthPoint
    {
        public EastNorthPoint(double east, double north)
        {
            this.East = east;
            this.North = north;
        }

        public double East { get; }

        public double North { get; }
    }
}
