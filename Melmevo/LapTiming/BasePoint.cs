using System;
using Melmevo.DataSource;
using Melmevo.Maths;

namespace Melmevo.LapTiming
{
    /// <summary>
    /// The local origin of lap timing. Positions are turned into metres East and North of it on the plane that touches
    /// the WGS84 ellipsoid at the base point, through their earth-centred positions.
    /// </summary>
    public static class BasePoint
    {
        private static EcefPoint origin;
        private static double sinLatitude;
        private static double cosLatitude;
        private static double sinLongitude;
        private static double cosLongitude;

        static BasePoint()
        {
            SetOrigin(0, 0, 0);
        }

        /// <summary>
        /// True once Calculate has set the origin, until Clear.
        /// </summary>
        public static bool Calculated { get; private set; }

        public static LatitudeMinutes Latitude { get; private set; }

        public static LongitudeMinutes Longitude { get; private set; }

        public static DistanceMetres Altitude { get; private set; }

        /// <summary>
        /// The length of a minute of longitude divided by the length of a minute of latitude at the base point.
        /// </summary>
        public static double Ratio { get; private set; }

        /// <summary>
        /// Sets the origin.
        /// </summary>
        /// <param name="latitude">The origin's latitude</param>
        /// <param name="longitude">The origin's longitude</param>
        /// <param name="altitude">The origin's altitude, also taken for every position converted</param>
        public static void Calculate(LatitudeMinutes latitude, LongitudeMinutes longitude, DistanceMetres altitude = default(DistanceMetres))
        {
            SetOrigin(latitude, longitude, altitude);
            Calculated = true;
        }

        /// <summary>
        /// Forgets the origin.
        /// </summary>
        public static void Clear()
        {
            SetOrigin(0, 0, 0);
            Calculated = false;
        }

        /// <summary>
        /// Forgets when each gate was last crossed, so that the next crossing of any gate counts.
        /// </summary>
        public static void ResetOldGateTimes()
        {
            LapTiming.ResetOldGateTimes();
        }

        /// <summary>
        /// A position in metres from the origin: X East, Y North.
        /// </summary>
        public static Point ConvertLatLongToMetres(double latitudeMinutes, double longitudeMinutes)
        {
            return ConvertEcefToMetres(EcefPoint.FromLatLong(latitudeMinutes, longitudeMinutes, Altitude));
        }

        /// <summary>
        /// A position in feet from the origin: X East, Y North.
        /// </summary>
        public static Point ConvertLatLongToFeet(double latitudeMinutes, double longitudeMinutes)
        {
            Point metres = ConvertLatLongToMetres(latitudeMinutes, longitudeMinutes);
            return new Point(metres.X * DistanceConstants.MetresToFeet, metres.Y * DistanceConstants.MetresToFeet);
        }

        /// <summary>
        /// An earth-centred position in metres East and North of the origin.
        /// </summary>
        internal static Point ConvertEcefToMetres(EcefPoint position)
        {
            double dx = position.X - origin.X;
            double dy = position.Y - origin.Y;
            double dz = position.Z - origin.Z;

            return new Point(
                -sinLongitude * dx + cosLongitude * dy,
                -sinLatitude * cosLongitude * dx - sinLatitude * sinLongitude * dy + cosLatitude * dz);
        }

        private static void SetOrigin(double latitudeMinutes, double longitudeMinutes, double altitude)
        {
            Latitude = latitudeMinutes;
            Longitude = longitudeMinutes;
            Altitude = altitude;
            origin = EcefPoint.FromLatLong(latitudeMinutes, longitudeMinutes, altitude);

            double latitude = latitudeMinutes * Math.PI / 10800;
            double longitude = longitudeMinutes * Math.PI / 10800;
            sinLatitude = Math.Sin(latitude);
            cosLatitude = Math.Cos(latitude);
            sinLongitude = Math.Sin(longitude);
            cosLongitude = Math.Cos(longitude);

            // Prime vertical radius times cos(latitude) over the meridian radius.
            Ratio = cosLatitude * (1 - EcefPoint.EccentricitySquared * sinLatitude * sinLatitude) / (1 - EcefPoint.EccentricitySquared);
        }
    }
}
