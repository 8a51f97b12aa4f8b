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
    }
}
