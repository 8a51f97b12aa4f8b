using System.Collections.Generic;
using Melmevo.DataSource;

namespace Melmevo.TrackDatabaseControls
{
    /// <summary>
    /// A circuit of the circuit database: where it is, its lap length and its timing gates.
    /// </summary>
    public class Circuit
    {
        public Circuit(string country, string name, double length, LongitudeMinutes longitude, LatitudeMinutes latitude)
        {
            this.Country = country;
            this.Name = name;
            this.Length = length;
            this.LongitudeMinutes = longitude;
            this.LatitudeMinutes = latitude;
        }

        public string Country { get; }

        public string Name { get; }

        /// <summary>
        /// The lap length in metres.
        /// </summary>
        public double Length { get; }

        /// <summary>
        /// The latitude of the circuit (the middle of its pit lane).
        /// </summary>
        public LatitudeMinutes LatitudeMinutes { get; }

        /// <summary>
        /// The longitude of the circuit (the middle of its pit lane), East positive.
        /// </summary>
        public LongitudeMinutes LongitudeMinutes { get; }

        /// <summary>
        /// The timing gates: the start/finish gate first, then the sectors in lap order.
        /// </summary>
        public List<SplitPoint> Splits { get; } = new List<SplitPoint>();

        public override string ToString()
        {
            return string.Format("{0} ({1})", this.Name, this.Country);
        }
    }
}
