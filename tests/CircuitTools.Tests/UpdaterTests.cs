/*
 * Checks update checking against a small XML feed written into a temporary folder. Each test
 * writes the feed and points the static CheckForUpdates.FeedAddress at it, then runs a program or
 * circuit-database check. The feed's program and database versions are compared with the installed
 * assembly version and TrackUtilities.DatabaseVersion.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using Melmevo.Core.Updater;
using Melmevo.TrackDatabaseControls;
using Xunit;

namespace CircuitTools.Tests
{
    public class UpdaterTests : IDisposable
    {
        /// <summary>
        /// The program assembly whose version the check reports as installed.
        /// </summary>
        private static readonly Assembly Program = typeof(CheckForUpdates).Assembly;

        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets its own empty folder, and
        /// Dispose removes it.
        /// </summary>
        private readonly string folder = Directory.CreateTempSubdirectory().FullName;

        public void Dispose()
        {
            Directory.Delete(this.folder, true);
        }

        [Fact]
        public async Task ANewerProgramIsOfferedWithItsHelpPagesFromTheFeedsFolder()
        {
            CheckForUpdates.Result result = await this.CheckProgram("99.0");
            Assert.False(result.HasError || result.NothingToDo);
            Assert.Equal(new Version(99, 0), result.AppAndPlugins.AvailableVersion);
            Assert.Equal(Program.GetName().Version, result.AppAndPlugins.InstalledVersion);
            // The relative "Help.zip" in the feed is resolved against the feed's folder and
            // reported as a file URI.
            Assert.Equal(new Uri(Path.Combine(this.folder, "Help.zip")).ToString(), result.HelpPages.Address);
            Assert.Null(result.Settings);
        }

        [Fact]
        public async Task TheSameOrAnOlderProgramIsNothingToDo()
        {
            Assert.True((await this.CheckProgram(Program.GetName().Version.ToString())).NothingToDo);
            // A version below the installed one is also nothing to do.
            Assert.True((await this.CheckProgram("2.9.9.9")).NothingToDo);
        }

        [Fact]
        public async Task TheCircuitDatabaseIsComparedWithItsVersionLine()
        {
            Version installed = TrackUtilities.DatabaseVersion;
            Assert.True(installed > new Version(0, 0));
            this.WriteFeed("1.0", installed.ToString());
            Assert.True((await CheckForUpdates.CircuitDatabase()).NothingToDo);
            // One major version above the installed database makes an update available, and the
            // result still reports the installed version.
            this.WriteFeed("1.0", new Version(installed.Major + 1, 0).ToString());
            Assert.Equal(installed, (await CheckForUpdates.CircuitDatabase()).CircuitDatabase.InstalledVersion);
        }

        [Fact]
        public async Task AnUnreadableFeedIsAnError()
        {
            CheckForUpdates.FeedAddress = Path.Combine(this.folder, "missing.xml");
            // A missing feed file is reported through HasError rather than by throwing.
            Assert.True((await CheckForUpdates.CircuitDatabase()).HasError);
            Assert.True((await new CheckForUpdates(CheckForUpdates.Product.CircuitTools, Program, "Circuit Tools").GetAsync()).HasError);
        }

        private Task<CheckForUpdates.Result> CheckProgram(string version)
        {
            this.WriteFeed(version, "0.1");
            return new CheckForUpdates(CheckForUpdates.Product.CircuitTools, Program, "Circuit Tools").GetAsync();
        }

        private void WriteFeed(string programVersion, string databaseVersion)
        {
            string feed = Path.Combine(this.folder, "UpdateFeed.xml");
            File.WriteAllText(feed, "<UpdateFeed><Product name=\"CircuitTools\" version=\"" + programVersion + "\" address=\"Setup.exe\"><HelpPages address=\"Help.zip\" />" +
                "</Product><CircuitDatabase version=\"" + databaseVersion + "\" address=\"Circuits.txt\" /></UpdateFeed>");
            // FeedAddress is static and shared by every test, so each test sets it before running
            // a check.
            CheckForUpdates.FeedAddress = feed;
        }
    }
}
