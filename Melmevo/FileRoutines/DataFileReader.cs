/*
 * Turns a data file's text into ParsedData in one pass over its lines. ReadSections splits the
 * file into bracketed sections. Parse takes the creation date from the lines before the first
 * section, the video naming from [avi], the column names from [header] and the units from [channel
 * units], and gets one sink per column from Sink before it reads [data]. Each accepted row's
 * values go to the sinks, which append to Data's lists. After the rows come the video padding, the
 * log rate and, for a full load, the calculated channels and Samples.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Melmevo.DataSource;
using static Melmevo.FileRoutines.MelmevoDataFile;
using File = Melmevo.FileRoutines.MelmevoDataFile.File;

namespace Melmevo.FileRoutines
{
    /// <summary>
    /// Reads the sections and channels of a data file.
    /// </summary>
    internal static class DataFileReader
    {
        private const string CreatedPrefix = "File created on ";

        /// <summary>
        /// The sections of a file in file order. Without a name: every section, led by one named "" holding the lines
        /// before the first [section]; with a name: only the sections of that name, matched without regard to case.
        /// </summary>
        public static List<File.Section> ReadSections(string path, string sectionName = null)
        {
            List<File.Section> sections = new List<File.Section>();
            // Only a full read gets a leading unnamed section for the preamble; for a named read,
            // current stays null until a matching header, so lines outside the wanted sections are
            // dropped.
            File.Section current = sectionName == null ? new File.Section(string.Empty) : null;
            if (current != null)
            {
                sections.Add(current);
            }

            foreach (string line in System.IO.File.ReadLines(path))
            {
                string trimmed = line.Trim();
                // A header is any trimmed line of two or more characters in brackets, and its name
                // keeps the brackets, so callers pass names such as "[data]".
                if (trimmed.Length > 1 && trimmed[0] == '[' && trimmed[trimmed.Length - 1] == ']')
                {
                    bool wanted = sectionName == null || string.Equals(trimmed, sectionName.Trim(), StringComparison.OrdinalIgnoreCase);
                    current = wanted ? new File.Section(trimmed) : null;
                    if (wanted)
                    {
                        sections.Add(current);
                    }
                }
                else
                {
                    current?.Lines.Add(line);
                }
            }

            return sections;
        }

        /// <summary>
        /// Reads a data file. Always: its details and the time channel (for the log rate); with allChannels, every
        /// channel, the calculated channels and the samples; with aviFiles, the [avi] details and video channels.
        /// </summary>
        public static ParsedData Parse(string path, bool allChannels, bool aviFiles, CancellationToken token)
        {
            // Cancellation is checked here, every 1000 accepted rows and before the calculations;
            // the exception is left for the caller.
            token.ThrowIfCancellationRequested();
            List<File.Section> sections = ReadSections(path);
            ParsedData parsedData = new ParsedData();
            File.Data data = parsedData.Data;
            File.Details details = parsedData.Details;
            details.TheFile = new FileInfo(path);
            // sections[0] is always the preamble because ReadSections was called without a name;
            // without a matching line the date is null.
            details.CreationDateTime = sections[0].Lines.FirstOrDefault(l => l.StartsWith(CreatedPrefix, StringComparison.OrdinalIgnoreCase))?.Substring(CreatedPrefix.Length).Trim();

            List<string> avi = Lines(sections, "[avi]");
            // This has to run before the sinks are built, because Sink only wires the video
            // columns when AviFiles is already set.
            if (aviFiles && avi.Any())
            {
                // The first [avi] line is the base name, and the second, if it is not blank, is
                // the extension; otherwise AVI is used.
                string extension = avi.Count > 1 && avi[1].Trim().Length > 0 ? avi[1].Trim() : "AVI";
                data.AviFiles = new File.AviDetails { BaseName = avi[0].Trim(), FileExtension = "." + extension };
            }

            // Column names end at the first blank [header] line; units pair with names by
            // position, and a name beyond the last unit gets an empty unit.
            List<string> names = Lines(sections, "[header]").Select(l => l.Trim()).TakeWhile(l => l.Length > 0).ToList();
            List<string> units = Lines(sections, "[channel units]").Select(l => l.Trim()).ToList();
            // Building the sinks assigns new lists to Data, so a repeated column name replaces the
            // earlier list and Data keeps only the last such column.
            Action<double>[] sinks = names.Select((name, c) => Sink(data, name, c < units.Count ? units[c] : string.Empty, allChannels)).ToArray();
            List<double[]> rows = allChannels ? new List<double[]>() : null;
            foreach (string line in Lines(sections, "[data]"))
            {
                string[] fields = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                // Rows whose field count differs from the header count are skipped and not
                // counted, blank rows included; with no header names, every row is skipped. Fields
                // are split on spaces only.
                if (fields.Length == 0 || fields.Length != sinks.Length)
                {
                    continue;
                }

                double[] values = new double[fields.Length];
                for (int c = 0; c < fields.Length; c++)
                {
                    // An unparseable field becomes NaN and is still passed on, so each channel
                    // keeps one value per counted row, and LineCount is the sample count.
                    values[c] = double.TryParse(fields[c], NumberStyles.Float, CultureInfo.InvariantCulture, out double value) ? value : double.NaN;
                    sinks[c]?.Invoke(values[c]);
                }

                rows?.Add(values);
                if (++details.LineCount % 1000 == 0)
                {
                    token.ThrowIfCancellationRequested();
                }
            }

            if (data.AviFiles != null)
            {
                File.AviDetails aviDetails = data.AviFiles;
                // Pads both lists with -1 to one entry per sample, which fills a list entirely
                // when its channel is absent.
                aviDetails.FileIndex.AddRange(Enumerable.Repeat(new AviData(-1), details.LineCount - aviDetails.FileIndex.Count));
                aviDetails.SyncTime.AddRange(Enumerable.Repeat(new AviData(-1), details.LineCount - aviDetails.SyncTime.Count));
                // Distinct positive indices, in the order they first appear, each written with
                // four digits: base "clip", index 3 and ".AVI" give "clip0003.AVI".
                aviDetails.Files = aviDetails.FileIndex.Select(i => (int)i).Where(i => i > 0).Distinct()
                    .Select(i => aviDetails.BaseName + i.ToString("0000", CultureInfo.InvariantCulture) + aviDetails.FileExtension).ToList();
            }

            List<TimeSeconds> utc = data.UtcTime ?? new List<TimeSeconds>();
            // The first positive step between times sets the rate: a step of 0.1 s gives 10 Hz.
            // With fewer than two samples or no forward step, the rate is 0.
            double interval = Enumerable.Range(1, Math.Max(utc.Count - 1, 0)).Select(i => utc[i] - utc[i - 1]).FirstOrDefault(t => t > 0);
            details.LogRateHz = interval > 0 ? Math.Round(1 / interval, 1) : 0;

            if (allChannels)
            {
                token.ThrowIfCancellationRequested();
                // Passing LineCount gives each calculated list one entry per row, which Samples
                // relies on when it indexes the lists by row.
                parsedData.CalculatedData = DataCalculations.Calculate(data, details.LineCount);
                parsedData.Samples = Samples(names, units, rows, parsedData.CalculatedData);
            }

            return parsedData;
        }

        /// <summary>
        /// The lines of the first section of that name; none when there is no such section.
        /// </summary>
        private static List<string> Lines(List<File.Section> sections, string name)
        {
            return sections.FirstOrDefault(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase))?.Lines ?? new List<string>();
        }

        /// <summary>
        /// Where the values of a [data] column go: the channel list of Data that its name stands for, or a new CAN
        /// channel; null for a column not wanted.
        /// </summary>
        private static Action<double> Sink(File.Data data, string name, string units, bool allChannels)
        {
            // Spaces and hyphens are dropped and case is folded, so "Velocity kmh" and
            // "velocity-kmh" both match velocitykmh.
            string key = name.Replace(" ", string.Empty).Replace("-", string.Empty).ToLowerInvariant();
            switch (key)
            {
                case "time":
                    // Time is written hhmmss.ss: 123456.78 gives 12*3600 + 34*60 + 56.78 =
                    // 45296.78 s. These columns are wired even without allChannels.
                    return Add(data.UtcTime = new List<TimeSeconds>(), v => Math.Floor(v / 10000) * 3600 + Math.Floor(v % 10000 / 100) * 60 + v % 100);
                case "avifileindex":
                    // Without [avi] details, whether the section is empty or avi files were not
                    // asked for, the video columns are dropped.
                    return data.AviFiles == null ? null : Add(data.AviFiles.FileIndex, v => (int)v);
                case "avisynctime":
                case "avitime":
                    return data.AviFiles == null ? null : Add(data.AviFiles.SyncTime, v => (int)v);
            }

            if (!allChannels)
            {
                return null;
            }

            switch (key)
            {
                case "satellites":
                case "sats":
                    return Add(data.Satellites = new List<Satellites>(), v => v);
                case "latitude":
                case "lat":
                    return Add(data.LatitudeMinutes = new List<LatitudeMinutes>(), v => v);
                case "longitude":
                case "long":
                    // The file holds longitude West positive and Data holds it East positive,
                    // hence the negation.
                    return Add(data.LongitudeMinutes = new List<LongitudeMinutes>(), v => -v);
                case "velocitykmh":
                case "velocity":
                    return Add(data.SpeedKilometresPerHour = new List<SpeedKilometresPerHour>(), v => v);
                case "heading":
                    return Add(data.Heading = new List<double>(), v => v);
                case "height":
                    return Add(data.HeightMetres = new List<DistanceMetres>(), v => v);
                case "triggereventtime":
                case "event1time":
                    return Add(data.TriggerEventTimeSeconds = new List<TimeSeconds>(), v => v);
                case "verticalvelocitykmh":
                case "vertvel":
                    return Add(data.VerticalVelocityKilometresPerHour = new List<SpeedKilometresPerHour>(), v => v);
                case "speedqualitykmh":
                case "speedquality":
                    return Add(data.SpeedQualityKilometresPerHour = new List<SpeedKilometresPerHour>(), v => v);
                case "gpslatacc":
                case "latacc":
                    return Add(data.GpsLateralAcceleration = new List<AccelerationG>(), v => v);
                case "gpslongacc":
                case "longacc":
                    return Add(data.GpsLongitudinalAcceleration = new List<AccelerationG>(), v => v);
                case "glonasssats":
                    return Add(data.GlonassSatellites = new List<Satellites>(), v => v);
                case "gpssats":
                    return Add(data.GpsSatellites = new List<Satellites>(), v => v);
            }

            // Any other name becomes a CAN channel with the column's own name and units; the Can
            // list is created on first use.
            File.CanData can = new File.CanData { Name = name, Units = units };
            (data.Can ?? (data.Can = new List<File.CanData>())).Add(can);
            return Add(can.Data, v => v);
        }

        private static Action<double> Add<T>(List<T> list, Func<double, T> convert)
        {
            return v => list.Add(convert(v));
        }

        /// <summary>
        /// One sample a [data] row: its values as written, then the calculated channels.
        /// </summary>
        private static List<Sample> Samples(List<string> names, List<string> units, List<double[]> rows, File.CalculatedData calculated)
        {
            List<KeyValuePair<string, Func<int, double>>> calculatedColumns = new List<KeyValuePair<string, Func<int, double>>>
            {
                new KeyValuePair<string, Func<int, double>>("elapsed time (s)", i => calculated.ElapsedTimeSeconds[i]),
                new KeyValuePair<string, Func<int, double>>("distance (m)", i => calculated.DistanceMetres[i]),
                new KeyValuePair<string, Func<int, double>>("lateral acceleration (g)", i => calculated.LateralAcceleration[i]),
                new KeyValuePair<string, Func<int, double>>("longitudinal acceleration (g)", i => calculated.LongitudinalAcceleration[i]),
                new KeyValuePair<string, Func<int, double>>("combined acceleration (g)", i => calculated.CombinedAcceleration[i]),
            };
            if (calculated.VerticalAcceleration != null)
            {
                calculatedColumns.Add(new KeyValuePair<string, Func<int, double>>("vertical acceleration (g)", i => calculated.VerticalAcceleration[i]));
            }

            // A column with a unit is named "name (unit)"; the calculated names follow, and the
            // vertical one appears only when that channel exists.
            List<string> columns = names.Select((n, c) => c < units.Count && units[c].Length > 0 ? n + " (" + units[c] + ")" : n)
                .Concat(calculatedColumns.Select(k => k.Key)).ToList();
            return rows.Select((row, i) => new Sample(columns, row.Concat(calculatedColumns.Select(k => k.Value(i))).ToArray())).ToList();
        }
    }
}
