using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Xunit;

namespace CircuitTools.Tests
{
    public class FileRoutinesTests : IDisposable
    {
        /// <summary>
        /// Each [channel units] line matches the [header] channel in the same place, blank where
        /// there is no unit; [avi] gives the video base name and extension.
        /// </summary>
        private const string Header = "File created on 01/02/2020 at 23:59:59\r\n\r\n[header]\r\nsatellites\r\ntime\r\nlatitude\r\nlongitude\r\nvelocity kmh\r\nheading\r\navifileindex\r\navisynctime\r\nbrake pressure\r\n\r\n"
            + "[channel units]\r\n\r\n\r\nmin\r\nmin\r\nkmh\r\ndeg\r\n\r\nms\r\nbar\r\n\r\n[avi]\r\ncam_\r\nmp4\r\n\r\n";

        // 20 Hz across midnight, north along a meridian at 10, 20, 30 m/s, turning through north; the last line is cut short.
        private static readonly string[] Rows =
        {
            "008 235959.90 +03000.00000 +00060.00000 036.000 350.00 0001 00000000 1.5",
            "008 235959.95 +03000.50000 +00060.00000 072.000 000.00 0001 00000050 2.5",
            "009 000000.00 +03001.00000 +00060.00000 108.000 010.00 0002 00000000 3.5",
            "009 000000.05 +03001.0",
        };

        /// <summary>
        /// xUnit builds a new instance for each test, so every test writes into its own folder,
        /// which Dispose removes.
        /// </summary>
        private readonly string folder = Directory.CreateTempSubdirectory("fileroutines").FullName;

        public void Dispose()
        {
            Directory.Delete(this.folder, true);
        }

        [Fact]
        public void LoadReadsChannelsWithLongitudeEastPositive()
        {
            MelmevoDataFile.ParsedData parsed = Load(this.WriteVbo("a.vbo"));
            MelmevoDataFile.File.Data data = parsed.Data;
            // The cut-short fourth row is not counted.
            Assert.Equal(3, parsed.Details.LineCount);
            Assert.Equal(20, parsed.Details.LogRateHz);
            Assert.Equal("01/02/2020 at 23:59:59", parsed.Details.CreationDateTime);
            Assert.Equal(9, (double)data.Satellites[2]);
            // 235959.95 as hhmmss.ss is 23 * 3600 + 59 * 60 + 59.95 = 86399.95 s.
            Assert.Equal(86399.95, data.UtcTime[1], 6);
            Assert.Equal(3000.5, (double)data.LatitudeMinutes[1]);
            // The file's +60 comes back as -60, so longitude is east positive in the data.
            Assert.Equal(-60, (double)data.LongitudeMinutes[0]);
            Assert.Equal(72, (double)data.SpeedKilometresPerHour[1]);
            Assert.Equal(10, data.Heading[2]);
            Assert.Null(data.HeightMetres);
            // Brake pressure is the only column outside the known channels, so it is the single
            // CAN channel and keeps its unit.
            MelmevoDataFile.File.CanData brake = Assert.Single(data.Can);
            Assert.Equal("brake pressure", brake.Name);
            Assert.Equal("bar", brake.Units);
            Assert.Equal(new[] { 1.5, 2.5, 3.5 }, brake.Data.Select(v => (double)v));
        }

        [Fact]
        public void CalculatedDataRunsAcrossMidnightAlongThePath()
        {
            MelmevoDataFile.File.CalculatedData calculated = Load(this.WriteVbo("a.vbo")).CalculatedData;
            // Time runs on through midnight: 235959.90 to 000000.00 is 0.1 s, not a jump back.
            Assert.Equal(new[] { 0, 0.05, 0.1 }, calculated.ElapsedTimeSeconds.Select(t => (double)t));
            Assert.Equal(0, (double)calculated.DistanceMetres[0]);
            // Latitude rises one minute over the samples; a minute of arc on a 6371000 m sphere is
            // about 1853.2 m.
            Assert.Equal(6371000 * Math.PI / 180 / 60, calculated.DistanceMetres[2], 3);
            // 10 to 20 m/s in 0.05 s is 200 m/s², or about 20.4 g.
            Assert.Equal(200 / 9.80665, calculated.LongitudinalAcceleration[1], 6);
            // Heading 350 to 10 is taken as +20 degrees through north, not -340: 200 degrees/s, in
            // radians times 20 m/s, over g is about 7.1 g.
            Assert.Equal(200 * Math.PI / 180 * 20 / 9.80665, calculated.LateralAcceleration[1], 6);
            Assert.Equal(3, calculated.CombinedAcceleration.Count);
            Assert.Null(calculated.VerticalAcceleration);
        }

        [Fact]
        public void GetFileDetailsReadsCountAndRateWithoutChannelsOrVideo()
        {
            MelmevoDataFile.ParsedData details = null;
            // Only the line count and rate are filled; channel arrays stay null, and with
            // loadAviFiles false so does AviFiles.
            MelmevoDataFile.GetFileDetails(this.WriteVbo("a.vbo"), e => details = e.ParsedData, loadAviFiles: false);
            Assert.Equal(3, details.Details.LineCount);
            Assert.Equal(20, details.Details.LogRateHz);
            Assert.Null(details.Data.LatitudeMinutes);
            Assert.Null(details.Data.AviFiles);
        }

        [Fact]
        public void ReadFileSectionFindsSectionsWhateverTheirCase()
        {
            string path = this.WriteVbo("a.vbo", "[comments]\r\nfirst\r\nsecond\r\n\r\n");
            MelmevoDataFile.ReadFileSectionCompleteEventArgs found = null;
            // "[Comments]" finds "[comments]"; the section's lines include its closing blank line.
            MelmevoDataFile.ReadFileSection(path, "[Comments]", e => found = e);
            Assert.Equal(path, found.TheFile.FullName);
            Assert.Equal(new[] { "first", "second", string.Empty }, Assert.Single(found.FileSections).Lines);

            // With no callback the result comes through the static event, so the handler is
            // removed again to keep it off other tests.
            EventHandler<MelmevoDataFile.ReadFileSectionCompleteEventArgs> handler = (s, e) => found = e;
            MelmevoDataFile.ReadFileSectionComplete += handler;
            MelmevoDataFile.ReadFileSection(path, "[laptiming]");
            MelmevoDataFile.ReadFileSectionComplete -= handler;
            // A missing section gives an empty list, not null.
            Assert.Empty(found.FileSections);
        }

        [Fact]
        public void AviDetailsAndTheVideoFilesThatExist()
        {
            string path = this.WriteVbo("a.vbo");
            File.WriteAllText(Path.Combine(this.folder, "cam_0001.mp4"), "video");
            MelmevoDataFile.File.AviDetails avi = Load(path).Data.AviFiles;
            Assert.Equal("cam_", avi.BaseName);
            Assert.Equal(".mp4", avi.FileExtension);
            Assert.Equal(new[] { 1, 1, 2 }, avi.FileIndex.Select(i => (int)i));
            Assert.Equal(new[] { 0, 50, 0 }, avi.SyncTime.Select(i => (int)i));
            // Files follows the index column (1, 1, 2) whether or not the video exists;
            // ReadAviFiles below returns full paths of existing files only.
            Assert.Equal(new[] { "cam_0001.mp4", "cam_0002.mp4" }, avi.Files);

            IEnumerable<string> videos = null;
            MelmevoDataFile.ReadAviFiles(path, e => videos = e.AviFileNames);
            Assert.Equal(new[] { Path.Combine(this.folder, "cam_0001.mp4") }, videos);
        }

        [Fact]
        public void SaveToCsvWritesHeaderAndOneRowPerSample()
        {
            MelmevoDataFile.ParsedData parsed = Load(this.WriteVbo("a.vbo"));
            string csv = Path.Combine(this.folder, "lap.csv");
            // Skipping the first sample leaves two, so the file is three preamble lines, the
            // column header and two rows.
            MelmevoDataFile.SaveToCsv(parsed.Details, parsed.Samples.Skip(1).ToList(), csv, true);
            string[] lines = File.ReadAllLines(csv);
            Assert.Equal(6, lines.Length);
            Assert.StartsWith("satellites,time,latitude (min),", lines[3]);
            Assert.Contains("brake pressure (bar),elapsed time (s),distance (m)", lines[3]);
            // Values are written as read (longitude 60, not -60), and elapsed time stays 0.05,
            // counted from the file's first sample.
            Assert.StartsWith("8,235959.95,3000.5,60,72,0,1,50,2.5,0.05,", lines[4]);
        }

        [Fact]
        public void SplitFileReadsTheGatesThatHelperWrites()
        {
            // Each gate line is type, longitude and latitude of the gate, longitude and latitude
            // of its second point, then the name after "¬", which may be empty.
            string path = this.WriteVbo("a.vbo", "[laptiming]\r\nStart   +00060.00000 +03000.00000 +00060.10000 +02999.90000 ¬ Start / Finish\r\n"
                + "Split   -00001.50000 +03001.00000 -00001.40000 +03000.90000 ¬ S1\r\nFinish   +00060.00000 +03002.00000 +00060.00000 +03001.90000 ¬ \r\n\r\n");
            SplitPoint[] gates = LoadSplits(path);
            Assert.Equal(new[] { SplitType.Start, SplitType.Split, SplitType.Finish }, gates.Select(g => g.Type));
            Assert.Equal(new[] { "Start / Finish", "S1", string.Empty }, gates.Select(g => g.Name));
            // Longitudes are negated on reading, as for the data rows: -1.5 comes back as 1.5.
            Assert.Equal(-60, (double)gates[0].LongitudeMinutes);
            Assert.Equal(-60.1, (double)gates[0].LongitudeMinutesMinus10);
            Assert.Equal(1.5, (double)gates[1].LongitudeMinutes);
            Assert.Equal(2999.9, (double)gates[0].LatitudeMinutesMinus10);
            // A file without [laptiming] gives null split points, not the empty array LoadSplits
            // starts with.
            Assert.Null(LoadSplits(this.WriteVbo("b.vbo")));
        }

        [Fact]
        public void SplitFileSaveIsReadBack()
        {
            string path = Path.Combine(this.folder, "gates.spl");
            SplitFile.Save(path, new[]
            {
                new SplitPoint(SplitType.StartFinish, "Line", -1.25, 3000.5, -1.5, 3000.25, null),
                new SplitPoint(SplitType.Fastest, "not a gate", 0, 0, 0, 0, null),
                new SplitPoint(SplitType.Sector, "Sector 1", 2, 3001, 2.25, 3000.75, null),
            });
            // The Fastest entry is not read back, and Sector comes back as Split.
            SplitPoint[] gates = LoadSplits(path);
            Assert.Equal(new[] { "Line", "Sector 1" }, gates.Select(g => g.Name));
            Assert.Equal(SplitType.Split, gates[1].Type);
            Assert.Equal(new[] { -1.25, 3000.5, -1.5, 3000.25 }, new double[] { gates[0].LongitudeMinutes, gates[0].LatitudeMinutes, gates[0].LongitudeMinutesMinus10, gates[0].LatitudeMinutesMinus10 });
        }

        [Fact]
        public void UnreadableFileCallsBackWithoutData()
        {
            string missing = Path.Combine(this.folder, "missing.vbo");
            Assert.Null(Load(missing));
            MelmevoDataFile.ReadAviFilesCompleteEventArgs avi = null;
            MelmevoDataFile.ReadAviFiles(missing, e => avi = e);
            Assert.Null(avi.TheFile);
            // Even an unreadable file calls back, with no file and an empty name list.
            Assert.Empty(avi.AviFileNames);
        }

        [Fact]
        public void CancelLoadStillCallsEveryLoadBack()
        {
            // 100000 rows keep the load running long enough for the cancel to land during it.
            string path = this.WriteVbo("big.vbo", string.Empty, Enumerable.Repeat(Rows[0], 100000).ToArray());
            MelmevoDataFile.ParsedData chosen = null;
            Task chosenLoad = Task.Run(() => MelmevoDataFile.Load(MelmevoDataFile.RequiredChannel.LatLon, MelmevoDataFile.RequiredCalculatedChannel.None, path, e => chosen = e.ParsedData));
            // The load with required channels is running before the other three are started.
            SpinWait.SpinUntil(() => chosenLoad.Status == TaskStatus.Running, 5000);
            List<Task<MelmevoDataFile.ParsedData>> loads = Enumerable.Range(0, 3).Select(i => LoadAsync(path)).ToList();
            MelmevoDataFile.CancelLoad();
            Assert.True(Task.WaitAll(loads.Append(chosenLoad).ToArray(), 10000));
            // The later loads call back with no data while the running one still delivers, and all
            // call back within 10 s.
            Assert.All(loads, l => Assert.Null(l.Result));
            Assert.NotNull(chosen);
        }

        [Theory]
        [InlineData(FileCopyAction.Skip)]
        [InlineData(FileCopyAction.Abort)]
        public void FileCopyHonoursTheUserActionAfterAFailure(FileCopyAction action)
        {
            string source = Directory.CreateDirectory(Path.Combine(this.folder, "card")).FullName;
            string destination = Directory.CreateDirectory(Path.Combine(this.folder, "copy")).FullName;
            File.WriteAllText(Path.Combine(source, "a.vbo"), "data");
            File.WriteAllText(Path.Combine(source, "b.vbo"), "data");
            List<FileCopyCompletedEventArgs> events = new List<FileCopyCompletedEventArgs>();
            FileCopy copy = new FileCopy();
            copy.Completed += (s, e) =>
            {
                // The action chosen in the failure's handler decides the rest: Skip copies both
                // remaining files, Abort stops before the second group too.
                e.UserAction = action;
                events.Add(e);
            };
            copy.CopyFileGroups(new List<IEnumerable<string>> { new[] { Path.Combine(source, "gone.avi"), Path.Combine(source, "a.vbo") }, new[] { Path.Combine(source, "b.vbo") } }, destination);

            SpinWait.SpinUntil(() => events.Count == (action == FileCopyAction.Skip ? 2 : 1), 5000);
            // A pause after the expected count, so a surplus event would still be caught by the
            // count check.
            Thread.Sleep(200);
            Assert.Equal("gone.avi", Path.GetFileName(events[0].FileName));
            Assert.IsType<FileNotFoundException>(events[0].Error);
            bool skipped = action == FileCopyAction.Skip;
            Assert.Equal(skipped ? 2 : 1, events.Count);
            Assert.Equal(skipped, File.Exists(Path.Combine(destination, "a.vbo")));
            Assert.Equal(skipped, File.Exists(Path.Combine(destination, "b.vbo")));
        }

        [Fact]
        public void FileCopyEndsCancelledWhenAHandlerThrows()
        {
            string source = Path.Combine(this.folder, "a.vbo");
            File.WriteAllText(source, "data");
            InvalidOperationException thrown = new InvalidOperationException();
            TaskCompletionSource<FileCopyCompletedEventArgs> completed = new TaskCompletionSource<FileCopyCompletedEventArgs>();
            FileCopy copy = new FileCopy();
            copy.ItemProgressChanged += (s, e) => throw thrown;
            copy.Completed += (s, e) => completed.SetResult(e);
            SynchronizationContext testContext = SynchronizationContext.Current;
            // Cleared only around the call, so any context CopyFileGroups captures for raising its
            // events is none; the test's own is restored at once.
            SynchronizationContext.SetSynchronizationContext(null);
            copy.CopyFileGroups(new List<IEnumerable<string>> { new[] { source } }, Directory.CreateDirectory(Path.Combine(this.folder, "copy")).FullName);
            SynchronizationContext.SetSynchronizationContext(testContext);

            Assert.True(completed.Task.Wait(5000));
            Assert.True(completed.Task.Result.Cancelled);
            // A throwing progress handler ends the copy as cancelled, with that same exception as
            // the error.
            Assert.Same(thrown, completed.Task.Result.Error);
        }

        private static MelmevoDataFile.ParsedData Load(string path)
        {
            Task<MelmevoDataFile.ParsedData> load = LoadAsync(path);
            Assert.True(load.Wait(10000));
            // Null when the file could not be read.
            return load.Result;
        }

        private static Task<MelmevoDataFile.ParsedData> LoadAsync(string path)
        {
            TaskCompletionSource<MelmevoDataFile.ParsedData> loaded = new TaskCompletionSource<MelmevoDataFile.ParsedData>();
            // SetResult throws on a second call, so a load that called back twice would fault.
            MelmevoDataFile.Load(path, e => loaded.SetResult(e.ParsedData));
            return loaded.Task;
        }

        private static SplitPoint[] LoadSplits(string path)
        {
            SplitPoint[] gates = new SplitPoint[0];
            // The empty array is kept only if the callback never runs; null means it ran without
            // split points.
            SplitFile.Load(path, e => gates = e.SplitPoints?.ToArray());
            return gates;
        }

        private string WriteVbo(string name, string sections = "", params string[] rows)
        {
            string path = Path.Combine(this.folder, name);
            // Section text goes between the header and [data]; with no rows given, Rows is used.
            File.WriteAllText(path, Header + sections + "[data]\r\n" + string.Join("\r\n", rows.Length > 0 ? rows : Rows) + "\r\n");
            return path;
        }
    }
}
