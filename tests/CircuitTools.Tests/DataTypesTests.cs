using System;
using System.Threading;
using System.Threading.Tasks;
using Melmevo.Core;
using Melmevo.DataTypes;
using Melmevo.Utilities;
using Xunit;

namespace CircuitTools.Tests
{
    public class DataTypesTests
    {
        [Fact]
        public void RangeContainsBothEnds()
        {
            Range<double> range = new Range<double>(100, 200);
            Assert.True(range.Contains(100));
            Assert.True(range.Contains(200));
            Assert.False(range.Contains(200.0001));
            Assert.False(range.Contains(99.9));
        }

        [Fact]
        public void RangeIsNaNWhenUnsetOrNotANumber()
        {
            Assert.True(default(Range<double>).IsNaN);
            Assert.True(Range<int>.Empty.IsNaN);
            Assert.True(new Range<double>(double.NaN, 1).IsNaN);
            Assert.False(new Range<double>(0, 0).IsNaN);
            // Empty reads as NaN while (0, 0) does not, so the two compare unequal.
            Assert.True(Range<int>.Empty != new Range<int>(0, 0));
            Assert.True(new Range<int>(1, 2) != new Range<int>(1, 3));
        }

        [Fact]
        public void MedianOfOddAndEvenCounts()
        {
            Assert.Equal(3, new double[] { 5, 1, 3 }.Median());
            // An even count averages the middle pair: sorted 1, 2, 3, 4 gives (2 + 3) / 2 = 2.5.
            Assert.Equal(2.5, new double[] { 4, 1, 3, 2 }.Median());
            Assert.True(double.IsNaN(new double[0].Median()));
        }

        [Fact]
        public void CompareSaysHowTheSecondValueStandsToTheFirst()
        {
            Assert.Equal(ValueIs.Greater, Maths.Compare(1, 2, 1e-11));
            Assert.Equal(ValueIs.Smaller, Maths.Compare(2, 1, 1e-11));
            // The values differ by 1e-12, inside the 1e-11 tolerance, so they count as equal.
            Assert.Equal(ValueIs.Equal, Maths.Compare(1, 1 + 1e-12, 1e-11));
        }

        [Fact]
        public void SyncedLockTimesOutWhileHeldByAnotherThread()
        {
            SyncedLock syncedLock = new SyncedLock("test", 100);
            using (ManualResetEventSlim taken = new ManualResetEventSlim())
            using (ManualResetEventSlim release = new ManualResetEventSlim())
            {
                // The holder keeps the lock until release is set, so the Lock below meets a lock
                // held elsewhere and must throw rather than wait on.
                Task holder = Task.Run(() =>
                {
                    using (syncedLock.Lock())
                    {
                        taken.Set();
                        release.Wait();
                    }
                });
                taken.Wait();
                Assert.Throws<LockTimeoutException>(() => syncedLock.Lock());
                // Set only after the assertion, or the second Lock could succeed.
                release.Set();
                holder.Wait();
            }

            using (syncedLock.Lock())
            using (syncedLock.Lock())
            {
                // The holding thread may take the lock again.
            }
        }
    }
}
