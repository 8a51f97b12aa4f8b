using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Xml.Linq;
using Melmevo.TrackDatabaseControls;

namespace Melmevo.Core.Updater
{
    /// <summary>
    /// Asks the update feed what is newer than what is installed: the program (with its settings and help pages) or the
    /// circuit database. The feed is a small XML file:
    /// <code>
    /// &lt;UpdateFeed&gt;
    ///   &lt;Product name="CircuitTools" version="3.0.0.0" address="..."&gt;
    ///     &lt;Settings address="..." /&gt;
    ///     &lt;HelpPages address="..." /&gt;
    ///   &lt;/Product&gt;
    ///   &lt;CircuitDatabase version="1.0" address="..." /&gt;
    /// &lt;/UpdateFeed&gt;
    /// </code>
    /// Addresses are where each update is downloaded from, relative to the feed's own address or absolute.
    /// </summary>
    public class CheckForUpdates
    {
        private readonly Product product;

        private readonly Assembly entryAssembly;

        private readonly string title;

        /// <summary>
        /// The programs the feed knows.
        /// </summary>
        public enum Product
        {
            CircuitTools,
        }

        /// <summary>
        /// A check for a newer version of a program.
        /// </summary>
        /// <param name="product">The program, as the feed names it</param>
        /// <param name="entryAssembly">The running program, whose version is the installed one</param>
        /// <param name="title">The program's name for people</param>
        public CheckForUpdates(Product product, Assembly entryAssembly, string title)
        {
            this.product = product;
            this.entryAssembly = entryAssembly;
            this.title = title;
        }

        /// <summary>
        /// The address of the update feed: a file path. By default the feed file next to the program.
        /// </summary>
        public static string FeedAddress { get; set; } = Path.Combine(AppContext.BaseDirectory, "UpdateFeed.xml");

        /// <summary>
        /// Checks the feed for a newer circuit database than the installed one (its version line).
        /// </summary>
        public static Task<Result> CircuitDatabase()
        {
            return Task.Run(() => Check(feed =>
            {
                XElement database = feed.Root.Element("CircuitDatabase");
                return new Result(null, null, null, NewerOf(database, "Circuit database", TrackUtilities.DatabaseVersion));
            }));
        }

        /// <summary>
        /// Checks the feed for a newer version of the program than the running one.
        /// </summary>
        public Task<Result> GetAsync()
        {
            return Task.Run(() => Check(feed =>
            {
                XElement program = feed.Root.Elements("Product").FirstOrDefault(p => (string)p.Attribute("name") == this.product.ToString());
                Update update = NewerOf(program, this.title, this.entryAssembly.GetName().Version);
                if (update == null)
                {
                    return new Result(null, null, null, null);
                }

                Update settings = UpdateOf(program.Element("Settings"), "Settings", update.InstalledVersion, update.AvailableVersion);
                Update helpPages = UpdateOf(program.Element("HelpPages"), "Help pages", update.InstalledVersion, update.AvailableVersion);
                return new Result(update, settings, helpPages, null);
            }));
        }

        /// <summary>
        /// Reads the feed and makes the result from it; a result with the error when the feed cannot be read.
        /// </summary>
        private static Result Check(Func<XDocument, Result> compare)
        {
            try
            {
                Uri address = new Uri(FeedAddress);
                XDocument feed = XDocument.Load(address.LocalPath);

                foreach (XAttribute download in feed.Descendants().Attributes("address"))
                {
                    download.Value = new Uri(address, download.Value).ToString();
                }

                return compare(feed);
            }
            catch (Exception exception)
            {
                return new Result(exception.Message);
            }
        }

        /// <summary>
        /// The update a feed element offers when its version is newer than the installed one; null otherwise.
        /// </summary>
        private static Update NewerOf(XElement element, string name, Version installedVersion)
        {
            if (element == null)
            {
                return null;
            }

            Version available = Version.Parse((string)element.Attribute("version"));
            return available > installedVersion ? UpdateOf(element, name, installedVersion, available) : null;
        }

        /// <summary>
        /// The update a feed element offers; null when there is no such element.
        /// </summary>
        private static Update UpdateOf(XElement element, string name, Version installedVersion, Version availableVersion)
        {
            return element == null ? null : new Update(name, installedVersion, availableVersion, (string)element.Attribute("address") ?? string.Empty);
        }

        /// <summary>
        /// One thing that can be updated, with the installed and the available versions.
        /// </summary>
        public class Update
        {
            public Update(string name, Version installedVersion, Version availableVersion, string address)
            {
                this.Name = name;
                this.InstalledVersion = installedVersion;
                this.AvailableVersion = availableVersion;
                this.Address = address;
            }

            public string Name { get; }

            public Version InstalledVersion { get; }

            public Version AvailableVersion { get; }

            /// <summary>
            /// Where the update is downloaded from.
            /// </summary>
            public string Address { get; }
        }

        /// <summary>
        /// What a check found: an error, or the updates newer than what is installed (null where nothing is newer).
        /// </summary>
        public class Result
        {
            public Result(Update appAndPlugins, Update settings, Update helpPages, Update circuitDatabase)
            {
                this.AppAndPlugins = appAndPlugins;
                this.Settings = settings;
                this.HelpPages = helpPages;
                this.CircuitDatabase = circuitDatabase;
            }

            public Result(string error)
            {
                this.Error = error;
            }

            /// <summary>
            /// Why the feed could not be read; null when it was.
            /// </summary>
            public string Error { get; }

            public bool HasError => this.Error != null;

            /// <summary>
            /// True when the feed was read and nothing in it is newer than what is installed.
            /// </summary>
            public bool NothingToDo => !this.HasError && this.AppAndPlugins == null && this.CircuitDatabase == null;

            /// <summary>
            /// The newer program.
            /// </summary>
            public Update AppAndPlugins { get; }

            /// <summary>
            /// The settings that come with the newer program.
            /// </summary>
            public Update Settings { get; }

            /// <summary>
            /// The help pages that come with the newer program.
            /// </summary>
            public Update HelpPages { get; }

            /// <summary>
            /// The newer circuit database.
            /// </summary>
            public Update CircuitDatabase { get; }
        }
    }
}
