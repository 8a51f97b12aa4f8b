using System;
using System.Globalization;
using System.Threading;
using System.Windows;
using CircuitTools.Layouts;
using Melmevo.DataSource;

namespace CircuitTools
{
    /// <summary>
    /// Interaction logic for App.xaml: creates the application resources in the order the windows read them, then the main window.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// The languages the program has strings for, by culture name; English is the default.
        /// </summary>
        private static readonly string[] languages = { "de", "fr", "it", "ja", "es" };

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            ApplicationSettings applicationSettings = new ApplicationSettings();
            this.LoadStrings(applicationSettings.Language);

            this.Resources["Constants"] = new Constants();
            this.Resources["ApplicationSettings"] = applicationSettings;
            this.Resources["ApplicationFileData"] = new ApplicationFileData();
            this.Resources["DefaultFileValues"] = new DefaultFileValues();
            this.Resources["WindowSizesAndLocations"] = new WindowSizeAndLocation();
            this.Resources["DefaultSettings"] = new DefaultSettings();
            this.Resources["FullSettings"] = new FullSettings();
            this.Resources["GPSLayoutSettings"] = new GPSLayoutSettings();
            this.Resources["GraphSettings"] = new GraphSettings();
            this.Resources["TrackVidSettings"] = new TrackVidSettings();
            this.Resources["VidGraphSettings"] = new VidGraphSettings();
            this.Resources["GraphMapSessionVideoSettings"] = new GraphMapSessionVideoSettings();
            Global.Instance.GateWidthMetres = applicationSettings.DefaultGateWidthMetres;
            Melmevo.Utilities.Win.Progress.StatusPopper = Progress.PopStatus;

            new MainWindow().Show();
        }

        /// <summary>
        /// Loads the English strings, and over them those of the chosen language.
        /// </summary>
        /// <param name="language">The culture name of the language, empty for English.</param>
        private void LoadStrings(string language)
        {
            this.Resources.MergedDictionaries.Add(new ResourceDictionary { Source = new Uri("/CircuitTools;component/src/Resources/Strings.xaml", UriKind.Relative) });
            string name = Array.Find(languages, l => !string.IsNullOrEmpty(language) && language.StartsWith(l, StringComparison.OrdinalIgnoreCase));
            if (name != null)
            {
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(language);
                this.Resources.MergedDictionaries.Add(new ResourceDictionary { Source = new Uri($"/CircuitTools;component/src/Resources/Strings.{name}.xaml", UriKind.Relative) });
            }
        }
    }
}
