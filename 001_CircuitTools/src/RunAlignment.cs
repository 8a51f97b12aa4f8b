/*
 * Aligns one or more compare laps to a datum lap by position and writes, for each compare sample,
 * the matched datum index and a time difference into that lap's position channels.
 * GetAlignmentIndices is the only public method and is reached through the lazily created
 * Instance. It resets the channels, derives the datum and compare sample windows from the chosen
 * split range and forward-fills datum samples without a fix in place. It then walks each compare
 * window sample by sample, widening a search forwards and backwards from the previous match and
 * using GetMinimum to tell when the closest point has been passed. Progress is reported through
 * one status that is pushed before the laps are processed and popped at the end.
 */
namespace CircuitTools
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;

    using Melmevo.DataTypes;
    using Melmevo.DataSource;
    using Melmevo.Maths;
    using Melmevo.Core;
    using static Melmevo.FileRoutines.MelmevoDataFile.File;
    using Melmevo.Utilities;
    using Point = Melmevo.Maths.Point;
    using Range = Melmevo.DataTypes.Range<int>;
    
    /// <summary>
    /// Class for Scientific run alignment of two runs.
    /// </summary>
    public class RunAlignment
    {
        #region Fields

        /// <summary>Indicates how many items of ProgressBar to be increased</summary>
        private const int SegmentsPerRun = 10;

        #endregion

        #region Properties

        /// <summary>
        /// Singleton instance
        /// </summary>
        private static RunAlignment _instance;

        /// <summary>
        /// Run Alignment singleton instance
        /// </summary>
        public static RunAlignment Instance
        {
            get
            {
                // The instance is created on the first access and never replaced afterwards; the
                // private constructor makes this the only way to get one.
                return _instance ?? (_instance = new RunAlignment());
            }
        }

        #endregion

        #region Constructor

        private RunAlignment() { }

        #endregion

        #region Private Methods

        /// <summary>
        /// Clears the alignment channels so that they are completely correct.
        /// </summary>
        /// <param name="laps">The laps.</param>
        private void ClearRunAlignment(IEnumerable<Lap> laps)
        {
            // SelectMany flattens the channel data of every lap, so the channels of all laps are
            // cleared, not only the channel at each lap's Index.
            foreach (var channels in laps.SelectMany(l => l.FileData.ChannelSpecificData))
            {
                channels.ClearLatLongPositionChannels();
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Aligns the comparelap to the datumlap using the scientific method, and updates the comparelaps on success
        /// </summary>
        /// <param name="compareLaps">The compareLaps.</param>
        /// <param name="datumLap">The datum lap.</param>
        /// <param name="showSplitIndexRange"></param>
        public void GetAlignmentIndices(ref List<LapOnGraph> compareLaps, Lap datumLap, Range showSplitIndexRange)
        {          
            // Clear all alignment channels
            this.ClearRunAlignment(compareLaps);

            // Initialise this Laps alignment channels
            foreach (LapOnGraph compareLap in compareLaps)
            {
                // Clearing and re-initialising both happen before the validation below, so even
                // when the method returns early every compare lap is left with freshly initialised
                // alignment channels.
                foreach (ChannelSpecificData channel in compareLap.FileData.ChannelSpecificData)
                {
                    channel.InitialiseLatLongPositionChannels();
                }
            }

            // Validation of datumLap and compareLaps
            if (compareLaps.Count == 0 || datumLap == null)
            {
                // Returning here also skips PushStatus, so there is no status left to pop.
                return;
            }

            // Convert splitIndex into correct start and end positions
            int datumFilterStart = showSplitIndexRange.Min;
            // The range holds 1-based split numbers, with 0 meaning no selection, and both ends
            // become 0-based indices into Splits. Example: 2..4 becomes 1..3, while 0..0 and 1..1
            // both end as 0..0 and so take the whole-lap path below.
            if (datumFilterStart > 0)
            {
                datumFilterStart--;
            }

            int datumFilterEnd = showSplitIndexRange.Max;
            if (datumFilterEnd > 0)
            {
                datumFilterEnd--;
            }

            // SegmentsPerRun ticks are pushed per compare lap, e.g. 3 laps give 30. The status is
            // popped once at the end, whichever branch runs.
            Progress.PushStatus((string)Application.Current.Resources["UpdatingTimeDifferenceChannels"], compareLaps.Count * SegmentsPerRun);
            // These lists are reused for every compare sample. They are cleared at the start of
            // each sample and get one squared distance per search step.
            List<double> distanceForward = new List<double>();
            List<double> distanceBackward = new List<double>();

            // The same unit is passed to every Helper point and heading call, so datum and compare
            // positions are built in the same units.
            DistanceUnit distanceUnit = ((ApplicationSettings)Application.Current.Resources["ApplicationSettings"]).DistanceUnits;

            int datumStart;
            int datumEnd;
            // This is set only when a selected split is missing on the datum lap. It skips all
            // alignment and leaves the channels as they were initialised above.
            bool useDefaultDatumValues = false;
            if (datumLap.Splits != null)
            {
                // Both indices at 0 mean that the whole lap is aligned. The start is moved one
                // sample earlier, but not below 0, so there is data just before the lap start:
                // StartTime 120 gives datumStart 119.
                if (datumFilterStart == 0 && datumFilterEnd == 0)
                {
                    datumStart = datumLap.StartTime.Value > 0 ? datumLap.StartTime.Value - 1 : 0;
                    datumEnd = datumLap.EndTime.Value;
                }
                else if (datumLap.Splits[datumFilterStart] == null || datumLap.Splits[datumFilterEnd] == null)
                {
                    useDefaultDatumValues = true;
                    datumStart = 0;
                    datumEnd = 0;
                }
                else
                {
                    // decrement start time to be safe
                    datumStart = datumLap.Splits[datumFilterStart].StartTime.Value > 0 ? datumLap.Splits[datumFilterStart].StartTime.Value - 1 : 0;
                    datumEnd = datumLap.Splits[datumFilterEnd].EndTime.Value;
                }
            }
            else
            {
                // Without datum splits the window is 0..0. Every compare lap is then skipped by
                // the Splits check inside the loop, so no channel values are written.
                datumStart = 0;
                datumEnd = 0;
            }

            if (!useDefaultDatumValues)
            {
                Data datumData = datumLap.FileData.Data.Data;

                // Is is better to avoid a constant slew of -1 index to items in the lat long
                if (datumLap.FileData.Data.Data.Satellites.Count > 1)
                {
                    // Each sample from index 1 on whose Satellites value equals the default takes
                    // the Satellites value and latitude/longitude minutes of the sample before it,
                    // so a run of gaps repeats the last sample that had a fix. Example: 7,0,0,6
                    // becomes 7,7,7,6. This changes the datum lap's data in place, and a default
                    // first sample stays default.
                    if (datumLap.FileData.Data.Data.Satellites.Any(x => x != default(Satellites)))
                    {
                        for (int i = 1; i < datumLap.FileData.Data.Data.Satellites.Count; i++)
                        {
                            if (datumLap.FileData.Data.Data.Satellites[i] == default(Satellites))
                            {
                                datumLap.FileData.Data.Data.Satellites[i] = datumLap.FileData.Data.Data.Satellites[i - 1];
                                datumLap.FileData.Data.Data.LatitudeMinutes[i] = datumLap.FileData.Data.Data.LatitudeMinutes[i - 1];
                                datumLap.FileData.Data.Data.LongitudeMinutes[i] = datumLap.FileData.Data.Data.LongitudeMinutes[i - 1];
                            }
                        }
                    }
                }

                // Its LineCount bounds the neighbour lookups in the heading refinement below.
                Details datumDetails = datumLap.FileData.Data.Details;

                // Go through each compareLap and update alignment channels
                foreach (LapOnGraph compareLap in compareLaps)
                {
                    // Counts how often each stored compare index has been chosen for this lap. The
                    // capacity is only a size hint.
                    Dictionary<int, int> usageDictionary = new Dictionary<int, int>(compareLap.EndTime.Value - compareLap.StartTime.Value);
                    // The tail loop at the end resets samples from compareDataEnd + 1 up to
                    // lastIndex - 1.
                    int lastIndex = compareLap.EndTime.Value;
                    int progress = 0;
                    
                    // decreased start value by 1 because in the reduced data stream, there needs to be some data before
                    // and some data after the expected beginning and end.
                    int compareStart = compareLap.StartTime.Value - 1;
                    
                    // negativeIndex holds the chosen search step relative to compareStart,
                    // positive forward and negative backward, and after a match it holds the
                    // absolute index. compareStart moves to each match, so the next sample
                    // searches from the previous match rather than from the lap start.
                    int negativeIndex = 0;
                    // A pair is aligned only when both laps have splits. A skipped lap keeps its
                    // initialised channels and gives no progress ticks.
                    if (datumLap.Splits == null || !datumLap.Splits.Any() ||
                        compareLap.Splits == null || !compareLap.Splits.Any())
                    {
                        continue;
                    }

                    if (datumFilterStart != 0 || datumFilterEnd != 0)
                    {
                        // With a split range, the compare lap must hold the same split indices as
                        // the datum lap, or it is left unaligned.
                        if (compareLap.Splits[datumFilterStart] == null || compareLap.Splits[datumFilterEnd] == null)
                        {
                            continue;
                        }
                    }

                    FileData compareFileData = compareLap.FileData;
                    Data compareData = compareFileData.Data.Data;
                    ChannelSpecificData[] compareChannels = compareFileData.ChannelSpecificData;
                    int compareDataStart;
                    int compareDataEnd;
                    // The compare window follows the same rules as the datum window: the whole
                    // lap, or the selected splits, with the start moved back one sample but not
                    // below 0.
                    if (datumFilterStart == 0 && datumFilterEnd == 0)
                    {
                        // decrement start time to be safe
                        compareDataStart = compareLap.StartTime.Value > 0 ? compareLap.StartTime.Value - 1 : 0;
                        compareDataEnd = compareLap.EndTime.Value;
                    }
                    else
                    {
                        // decrement start time to be safe
                        compareDataStart = compareLap.Splits[datumFilterStart].StartTime.Value > 0 ? compareLap.Splits[datumFilterStart].StartTime.Value - 1 : 0;
                        compareDataEnd = compareLap.Splits[datumFilterEnd].EndTime.Value;
                    }

                    // offset maps a compare index onto the datum index at the same position within
                    // its window. Example: datumStart 99 and compareDataStart 49 give offset 50,
                    // so compare index 60 lines up with datum index 110.
                    int offset = datumStart - compareDataStart;
                    // Separately evaluate all comparelap channels
                    // itterate forwards through all channels
                    for (int index = compareDataStart; index <= compareDataEnd; index++)
                    {
                        // The lists are reset here so that list position i always means search
                        // step i for this sample.
                        distanceForward.Clear();
                        distanceBackward.Clear();
                        bool itemFound = false;
                        // A compare sample gets a point only when its Satellites value is above
                        // the default. Samples without a fix skip the search and copy the previous
                        // sample's result further down.
                        Point? comparePoint = compareData.Satellites != null
                                && compareData.Satellites[index] > default(Satellites)
                            ? Helper.GetLatLongPoint(
                                compareData.LatitudeMinutes[index],
                                compareData.LongitudeMinutes[index],
                                distanceUnit)
                            : null;
                        if (comparePoint != null)
                        {
                            // The search runs at most half the datum window's length in steps.
                            // Step i looks at datum indices compareStart + offset + i and
                            // compareStart + offset - i, so both lists grow by one entry per step
                            // while they are in range.
                            for (int i = 0; i < ((datumEnd - datumStart) / 2); i++)
                            {
                                // A direction that has run past its bound counts as having passed
                                // its minimum in the acceptance test below, and its list stops
                                // growing.
                                bool forwardOutOfRange = false;
                                bool backwardOutOfRange = false;

                                // Forward
                                if (compareStart + i + offset < datumEnd + 1)
                                {
                                    Point? forwardDatum =
                                        datumData.Satellites[compareStart + i + offset]
                                        > default(Satellites)
                                            ? Helper.GetLatLongPoint(
                                                datumData.LatitudeMinutes[compareStart + i + offset],
                                                datumData.LongitudeMinutes[compareStart + i + offset],
                                                distanceUnit)
                                            : null;
                                    if (forwardDatum != null && comparePoint != null)
                                    {
                                        distanceForward.Add(
                                            Math.Pow(comparePoint.Value.X - forwardDatum.Value.X, 2)
                                            + Math.Pow(comparePoint.Value.Y - forwardDatum.Value.Y, 2));
                                    }
                                    else
                                    {
                                        // A datum sample without a fix repeats the last distance,
                                        // or MaxValue if there is none yet. This keeps list
                                        // positions equal to step numbers, so the index from
                                        // GetMinimum is still a step count.
                                        distanceForward.Add(distanceForward.Any() ? distanceForward[distanceForward.Count - 1] : double.MaxValue);
                                    }
                                }
                                else
                                {
                                    forwardOutOfRange = true;
                                }

                                // Backward
                                if (compareStart - i + offset >= 0)
                                {
                                    // Backward candidates are bounded only by the start of the
                                    // datum data, index 0, not by datumStart.
                                    Point? backwardDatum =
                                        datumData.Satellites[compareStart - i + offset]
                                        > default(Satellites)
                                            ? Helper.GetLatLongPoint(
                                                datumData.LatitudeMinutes[compareStart - i + offset],
                                                datumData.LongitudeMinutes[compareStart - i + offset],
                                                distanceUnit)
                                            : null;
                                    if (backwardDatum != null && comparePoint != null)
                                    {
                                        distanceBackward.Add(
                                            Math.Pow(comparePoint.Value.X - backwardDatum.Value.X, 2)
                                            + Math.Pow(comparePoint.Value.Y - backwardDatum.Value.Y, 2));
                                    }
                                    else
                                    {
                                        distanceBackward.Add(distanceBackward.Any() ? distanceBackward[distanceBackward.Count - 1] : double.MaxValue);
                                    }
                                }
                                else
                                {
                                    backwardOutOfRange = true;
                                }

                                // GetMinimum leaves these at -1 and MaxValue when a list is empty,
                                // for example when that direction has been out of range from the
                                // first step.
                                int indexForward = -1;
                                int indexBackward = -1;
                                int lastIndexForward = -1;
                                int lastIndexBackward = -1;
                                double valueForward = double.MaxValue;
                                double valueBackward = double.MaxValue;

                                GetMinimum(distanceForward, ref valueForward, ref indexForward, ref lastIndexForward);
                                GetMinimum(distanceBackward, ref valueBackward, ref indexBackward, ref lastIndexBackward);

                                // Nothing is decided while both minima are still MaxValue, that is
                                // while no datum sample with a fix has been reached in either
                                // direction.
                                if (Maths.Compare(valueForward, double.MaxValue, 1e-11) != ValueIs.Equal
                                    || Maths.Compare(valueBackward, double.MaxValue, 1e-11) != ValueIs.Equal)
                                {
                                    // A match is accepted only when both lists are non-empty and,
                                    // in each direction, the minimum is smaller than the latest
                                    // entry (the distance has started to rise again) or that
                                    // direction is out of range. Example: forward 4,1,3 and
                                    // backward 4,5,6 have both passed their minimum. At step 0
                                    // each list holds a single entry, so a match needs at least
                                    // two steps unless a direction is out of range.
                                    if (indexForward > -1 && lastIndexForward > -1 && indexBackward > -1 && lastIndexBackward > -1
                                        && (distanceForward[indexForward] < distanceForward[lastIndexForward] || forwardOutOfRange)
                                        && (distanceBackward[indexBackward] < distanceBackward[lastIndexBackward] || backwardOutOfRange))
                                    {
                                        // The closer direction wins. With forward minimum 1 at
                                        // step 1 and backward minimum 4, negativeIndex becomes 1;
                                        // a tie goes backward.
                                        if (valueForward < valueBackward)
                                        {
                                            negativeIndex = indexForward;
                                        }
                                        else
                                        {
                                            negativeIndex = -indexBackward;
                                        }

                                        // Handles over use of time serieses generated
                                        bool dictionaryFind = false;
                                        while (!dictionaryFind)
                                        {
                                            // key equals the compare index that will be stored for
                                            // this match. The first use stores 0 and each later
                                            // use adds 1, so one key is accepted five times. On
                                            // the sixth use the step moves one forward and the
                                            // next key is tried, until a key with fewer uses is
                                            // found.
                                            int key = negativeIndex + compareStart - compareDataStart - 1;
                                            if (!usageDictionary.ContainsKey(key))
                                            {
                                                usageDictionary.Add(key, 0);
                                            }
                                            else
                                            {
                                                usageDictionary[key]++;
                                            }

                                            if (usageDictionary[key] > 4)
                                            {
                                                negativeIndex++;
                                            }
                                            else
                                            {
                                                dictionaryFind = true;
                                            }
                                        }

                                        itemFound = true;
                                    }
                                }

                                if (itemFound)
                                {
                                    // The first accepted step ends the search for this sample.
                                    break;
                                }
                            }
                        }

                        if (itemFound)
                        {
                            // Turns the relative step into an absolute compare-frame index; adding
                            // offset gives the matched datum sample.
                            negativeIndex += compareStart;
                            // The base correction is the compare lap's elapsed time since its
                            // window start minus the datum lap's elapsed time since datumStart at
                            // the matched sample. Example: compare 12.0 s and datum 11.5 s give
                            // 0.5.
                            double correction = (double)compareFileData.Calculated.ElapsedTimeSeconds[index]
                                                    - (double)compareFileData.Calculated.ElapsedTimeSeconds[compareDataStart]
                                                    - ((double)datumLap.FileData.Calculated.ElapsedTimeSeconds[negativeIndex + offset]
                                                      - (double)datumLap.FileData.Calculated.ElapsedTimeSeconds[datumStart]);

                            // Stored relative to compareDataStart + 1, which is the same value
                            // used as the usage key above.
                            compareChannels[compareLap.Index].LatLongPositionCompareIndex[index] = negativeIndex - compareDataStart - 1;
                            // The next compare sample searches outward from this match.
                            compareStart = negativeIndex;
                            // These stay null, and the base correction is stored unchanged, unless
                            // every heading and position needed for the refinement can be found.
                            double? headingMiddle = null;
                            double? headingAfter = null;
                            int? indexKeyFound = null;
                            int? indexAfter = null;
                            Point? positionP = null;
                            Point? positionAfterP = null;
                            bool angleNextSampleBigger = false;

                            // Headings are taken from this compare sample to the matched datum
                            // sample and to its two neighbours. A neighbour is used only when its
                            // index lies inside the datum window and below datumDetails.LineCount.
                            double? headingTargetedIndex = Helper.GetHeadingBetweenSamples(compareData, index, datumData, negativeIndex + offset, distanceUnit);

                            if (negativeIndex + offset - 1 >= datumStart - 1 && negativeIndex + offset - 1 <= datumEnd && negativeIndex + offset - 1 >= 0 && negativeIndex + offset - 1 <= datumDetails.LineCount - 1)
                            {
                                headingMiddle = Helper.GetHeadingBetweenSamples(compareData, index, datumData, negativeIndex + offset - 1, distanceUnit);
                            }

                            if (negativeIndex + offset + 1 >= datumStart && negativeIndex + offset + 1 <= datumEnd + 1 && negativeIndex + offset + 1 >= 0 && negativeIndex + offset + 1 <= datumDetails.LineCount - 1)
                            {
                                headingAfter = Helper.GetHeadingBetweenSamples(compareData, index, datumData, negativeIndex + offset + 1, distanceUnit);
                            }

                            double? headingTargetedMiddle = null;
                            double? headingTargetedAfter = null;
                            if (headingTargetedIndex != null && headingMiddle != null && headingAfter != null)
                            {
                                headingTargetedMiddle = Helper.GetAngleBetweenHeadings(
                                    headingTargetedIndex,
                                    headingMiddle);
                                headingTargetedAfter = Helper.GetAngleBetweenHeadings(
                                    headingTargetedIndex,
                                    headingAfter);
                            }

                            if (headingTargetedMiddle != null && headingTargetedAfter != null)
                            {
                                headingTargetedMiddle = Math.Abs(headingTargetedMiddle.Value);
                                headingTargetedAfter = Math.Abs(headingTargetedAfter.Value);

                                // When the angle to the previous neighbour's heading is larger
                                // than the angle to the next one, the previous and matched samples
                                // form the pair; otherwise the matched and next samples do.
                                // indexKeyFound is always the earlier sample of the pair.
                                angleNextSampleBigger = headingTargetedMiddle.Value > headingTargetedAfter.Value;

                                if (angleNextSampleBigger)
                                {
                                    indexKeyFound = negativeIndex + offset - 1;
                                    indexAfter = negativeIndex + offset;
                                }
                                else
                                {
                                    indexKeyFound = negativeIndex + offset;
                                    indexAfter = negativeIndex + offset + 1;
                                }

                                positionP = Helper.GetLatLongPoint(
                                    datumData.LatitudeMinutes[indexKeyFound.Value],
                                    datumData.LongitudeMinutes[indexKeyFound.Value],
                                    distanceUnit);
                               
                                positionAfterP = Helper.GetLatLongPoint(
                                    datumData.LatitudeMinutes[indexAfter.Value],
                                    datumData.LongitudeMinutes[indexAfter.Value],
                                    distanceUnit);
                            }

                            if (indexKeyFound != null && indexAfter != null && positionP != null && positionAfterP != null
                                && comparePoint != null)
                            {
                                double distanceBetweenPAndPAfterP = Math.Sqrt(
                                        Math.Pow(positionAfterP.Value.X - positionP.Value.X, 2)
                                        + Math.Pow(positionAfterP.Value.Y - positionP.Value.Y, 2));
                                double distanceBetweenPAndIndex = Math.Sqrt(
                                        Math.Pow(comparePoint.Value.X - positionP.Value.X, 2)
                                        + Math.Pow(comparePoint.Value.Y - positionP.Value.Y, 2));
                                // This is the angle at P between the direction to the later datum
                                // sample and the direction to the compare point.
                                double? angleBetweenBestInIndexSampleHeading = Helper.GetAngleBetweenHeadings(
                                        Helper.GetHeading(positionP, positionAfterP),
                                        Helper.GetHeading(positionP, comparePoint));
                                // Only a compare point within 90 degrees of that direction is
                                // projected onto the segment. The projected length divided by the
                                // segment length is the share of the datum time step to subtract.
                                // Example: a projected length of 2, a segment of 8 and a 0.1 s
                                // step give 0.25 × 0.1 = 0.025 s.
                                if (angleBetweenBestInIndexSampleHeading != null
                                    && angleBetweenBestInIndexSampleHeading <= 90
                                    && angleBetweenBestInIndexSampleHeading >= -90)
                                {
                                    double triTimeCorrection =
                                        (distanceBetweenPAndIndex * Math.Cos(Math.Abs(angleBetweenBestInIndexSampleHeading.Value) * (Math.PI / 180))
                                        / distanceBetweenPAndPAfterP)
                                        * ((double)datumLap.FileData.Calculated.ElapsedTimeSeconds[indexAfter.Value]
                                        - (double)datumLap.FileData.Calculated.ElapsedTimeSeconds[indexKeyFound.Value]);
                                    correction -= triTimeCorrection;
                                    // add back a whole dataupdaterate if the next sample is bigger
                                    if (angleNextSampleBigger)
                                    {
                                        // When the pair starts one sample before the match, the
                                        // base correction was taken at the later sample, so one
                                        // whole datum step is added back. The result is then
                                        // measured from the earlier sample plus the projected
                                        // share.
                                        correction += (double)datumLap.FileData.Calculated.ElapsedTimeSeconds[indexAfter.Value]
                                        - (double)datumLap.FileData.Calculated.ElapsedTimeSeconds[indexKeyFound.Value];
                                    }
                                }
                            }

                            // Stored as float; it holds the base correction whenever the
                            // refinement was skipped.
                            compareChannels[compareLap.Index].LatLongPositionTimeOffset[index] = (float)correction;
                        }
                        else // not item found
                        {
                            // Added to prevent infinite difference lines
                            if (index > 0)
                            {
                                // An unmatched sample copies the previous sample's index and
                                // offset. At index 0 nothing is written and the initialised value
                                // stays.
                                compareChannels[compareLap.Index].LatLongPositionCompareIndex[index] = compareChannels[compareLap.Index].LatLongPositionCompareIndex[index - 1];
                                compareChannels[compareLap.Index].LatLongPositionTimeOffset[index] = compareChannels[compareLap.Index].LatLongPositionTimeOffset[index - 1];
                            }
                        }

                        // Ticks once each time the share of the lap passed crosses the next tenth,
                        // at most once per sample: a 200-sample lap ticks just after every 20
                        // samples. The share is measured against the whole lap, so a split range
                        // that covers only part of it gives fewer ticks.
                        if ((double)(index - compareLap.StartTime.Value) / (compareLap.EndTime.Value - compareLap.StartTime.Value) > (double)progress / SegmentsPerRun)
                        {
                            progress++;
                            Progress.Tick();
                        }
                    }

                    for (int index = compareDataEnd + 1; index < lastIndex; index++)
                    {
                        // Samples after the window are marked unmatched with index -1 and a zero
                        // offset. Samples before compareDataStart are not touched here.
                        compareChannels[compareLap.Index].LatLongPositionCompareIndex[index] = -1;
                        compareChannels[compareLap.Index].LatLongPositionTimeOffset[index] = 0;
                    }
                }
            }

            // reduce bottom bar
            Progress.PopStatus((string)Application.Current.Resources["UpdatingTimeDifferenceChannels"]);
        }

        /// <summary>
        /// Reports the smallest value, the index of its first occurrence and the index of the last
        /// entry. The caller compares the entries at those two indices to see whether the minimum
        /// has been passed. Example: 5,2,2,7 gives value 2, index 1, lastIndex 3. A null or empty
        /// list leaves all three refs as they were passed in.
        /// </summary>
        internal static void GetMinimum(IList<double> list, ref double value, ref int index, ref int lastIndex)
        {
            if (list == null || !list.Any())
            {
                return;
            }

            value = list.Min();
            index = list.IndexOf(value);
            lastIndex = list.Count - 1;
        }

        #endregion
    }
}
