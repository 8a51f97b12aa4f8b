/*
 * Builds a copy of calculated session data in which lateral, longitudinal and vertical
 * acceleration are smoothed by a centred moving average. Combined acceleration is recomputed from
 * the smoothed lateral and longitudinal values. The copying constructor keeps the raw lists,
 * copies distance and elapsed time, and smooths at once using the AccelerationSmoothValue setting.
 * SmoothAccelerationData can be called again to re-smooth from the same raw lists with another
 * window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Melmevo.DataSource;
using static Melmevo.FileRoutines.MelmevoDataFile.File;

namespace CircuitTools
{
    public class ExtraCalculatedData : CalculatedData
    {
        private List<Melmevo.DataSource.AccelerationG> latAccRaw { get; set; }
        private List<Melmevo.DataSource.AccelerationG> longAccRaw { get; set; }
        private List<Melmevo.DataSource.AccelerationG> combinedGRaw { get; set; }
        private List<Melmevo.DataSource.AccelerationG> vertAccRaw { get; set; }

        public ExtraCalculatedData() : base() { }

        public ExtraCalculatedData(CalculatedData data) : base()
        {
            // With null data nothing is copied and the raw lists stay null, so
            // SmoothAccelerationData must not be called on such an instance.
            if (data != null)
            {
                combinedGRaw = data.CombinedAcceleration;
                latAccRaw = data.LateralAcceleration;
                longAccRaw = data.LongitudinalAcceleration;
                vertAccRaw = data.VerticalAcceleration;
                DistanceMetres = data.DistanceMetres;
                ElapsedTimeSeconds = data.ElapsedTimeSeconds;
                // Application resources must hold an ApplicationSettings under the key
                // ApplicationSettings, or the cast fails.
                SmoothAccelerationData(((ApplicationSettings)Application.Current.Resources["ApplicationSettings"]).AccelerationSmoothValue);
            }
        }

        public void SmoothAccelerationData(int smoothValue)
        {
            // Output length follows the lateral list; the longitudinal list is read in step with
            // it and must be at least as long.
            var length = latAccRaw.Count; 
            CombinedAcceleration = new List<AccelerationG>(length);
            LateralAcceleration = new List<AccelerationG>(length);
            LongitudinalAcceleration = new List<AccelerationG>(length);
            VerticalAcceleration = new List<AccelerationG>(length);

            var latAccCurrent = WindowSmoothLazy(latAccRaw, smoothValue).GetEnumerator();
            var longAccCurrent = WindowSmoothLazy(longAccRaw, smoothValue).GetEnumerator();
            var vertAccCurrent = vertAccRaw == null ? null : WindowSmoothLazy(vertAccRaw, smoothValue).GetEnumerator();

            for (var i = 0; i < length; i++)
            {
                latAccCurrent.MoveNext();
                var acceleration = latAccCurrent.Current;
                LateralAcceleration.Add(new AccelerationG(acceleration));

                longAccCurrent.MoveNext();
                var accelerationLong = longAccCurrent.Current;
                LongitudinalAcceleration.Add(new AccelerationG(accelerationLong));
                // For example, a smoothed lateral value of 0.3 and a longitudinal value of 0.4
                // give a combined 0.5.
                var ac = Math.Sqrt(acceleration * acceleration + accelerationLong * accelerationLong);
                CombinedAcceleration.Add(new AccelerationG(ac));

                // Vertical data is optional: null leaves VerticalAcceleration empty, and a shorter
                // list stops adding values once it runs out.
                if (vertAccCurrent != null && vertAccCurrent.MoveNext())
                {
                    var accelerationVert = vertAccCurrent.Current;
                    VerticalAcceleration.Add(new AccelerationG(accelerationVert));
                }
            }
        }

        /// <summary>
        /// Computes a centred moving average over 2*smoothBy+1 samples, repeating the first or last
        /// sample past the ends. With smoothBy 1 and input 3, 6, 9 it yields 4, 6, 8; smoothBy 0
        /// returns the input unchanged. Values are computed one at a time as the enumerator
        /// advances.
        /// </summary>
        static IEnumerable<double> WindowSmoothLazy(IEnumerable<AccelerationG> data, int smoothBy)
        {
            var count = data.Count();
            var factor = 1.0 / (2 * smoothBy + 1);
            for (var i = 0; i < count; ++i)
            {
                double total = 0;
                for (var j = -smoothBy; j <= smoothBy; ++j)
                {
                    var index = i + j;
                    if (index < 0)
                        index = 0;
                    if (index >= count)
                        index = count - 1;
                    total += data.ElementAt(index);
                }

                yield return total * factor;
            }
        }
    }
}
