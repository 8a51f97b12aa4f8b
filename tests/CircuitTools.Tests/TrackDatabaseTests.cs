using System.Collections.Generic;
using System.Linq;
using Melmevo.DataSource;
using Melmevo.TrackDatabaseControls;
using Xunit;

namespace CircuitTools.Tests
{
    public class TrackDatabaseTests
    {
        [Fact]
        public void GetCircuitsNearFindsTheDatabaseCircuitsAroundAPointWithTheirGates()
        {
            // Near the Brands Hatch start line: both of its layouts (same pit lane), nothing else.
            List<Circuit> circuits = TrackUtilities.GetCircuitsNear(3081.6, 15.6, false);
            // Sorting by name descending puts "Indy" before "GP", so the check does not depend on
            // the order in which the database lists circuits.
            Assert.Equal(new[] { "Brands Hatch Indy", "Brands Hatch GP" }, circuits.Select(c => c.Name).OrderByDescending(n => n));
            Circuit gp = circuits.Single(c => c.Name == "Brands Hatch GP");
            Assert.Equal("United Kingdom", gp.Country);
            Assert.Equal(3908, gp.Length);
            Assert.Equal(new[] { SplitType.StartFinish, SplitType.Sector, SplitType.Sector }, gp.Splits.Select(s => s.Type));
            Assert.Equal(15.639, gp.Splits[0].LongitudeMinutes, 6);
            // Both coordinates must match to six decimal places.
            Assert.Equal(3081.58462, gp.Splits[0].LatitudeMinutesMinus10, 6);

            // The far end of a long lap is still near its circuit; a town 20 km away is near none.
            Assert.Equal("Spa-Francorchamps", TrackUtilities.GetCircuitsNear(3025.536, 357.102, false).Single().Name);
            // The two calls differ only in the flag: false finds nothing at this point, true finds
            // four circuits.
            Assert.Empty(TrackUtilities.GetCircuitsNear(3026.6, 350.0, false));
            Assert.Equal(4, TrackUtilities.GetCircuitsNear(3026.6, 350.0, true).Count);
        }
    }
}
