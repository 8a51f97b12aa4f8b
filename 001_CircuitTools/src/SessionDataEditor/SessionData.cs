using System;
using Melmevo.Utilities;
using System.Windows;

namespace CircuitTools
{
    /// <summary>
    /// The Session Data exported to the Session Information file
    /// </summary>
    /// <seealso cref="Melmevo.Utilities.BasePropertyChanged" />
    /// <seealso cref="System.ICloneable" />
    public class SessionData : BasePropertyChanged, ICloneable
    {
        private string fileName;
        private int lapCount;
        private double totalTime;
        private string totalTimeText;
        private double bestLapTime;
        private string bestLapTimeText;
        private string countryName;
        private string circuitName;
        private string userCircuitName;
        private string driverName;
        private string vehicleName;
        private WeatherTypes weather;
        private Uri weatherImageUri;
        private string notes;

        /// <summary>
        /// Initializes a new instance of the <see cref="SessionData"/> class.
        /// </summary>
        public SessionData()
        {
            // Going through the setter also builds WeatherImageUri, which would otherwise stay
            // null.
            Weather = WeatherTypes.Undefined;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SessionData"/> class.
        /// </summary>
        /// <param name="data">The data.</param>
        public SessionData(SessionData data)
        {
            FileName = data.FileName;
            
            TotalTime = data.TotalTime;
            // The TotalTime setter has already formatted a text. This line replaces it with the
            // source's text, so the text must be copied after the time.
            TotalTimeText = data.TotalTimeText;
            LapCount = data.LapCount;
            BestLapTime = data.BestLapTime;
            // Same order as above: this overwrites the text that the BestLapTime setter just
            // derived.
            BestLapTimeText = data.BestLapTimeText;
            
            CountryName = data.CountryName;
            CircuitName = data.CircuitName;
            // CircuitName's setter may have filled this from the circuit name. Assigning it
            // afterwards lets the source's value win, even when that value is null.
            UserCircuitName = data.UserCircuitName;
            DriverName = data.DriverName;
            VehicleName = data.VehicleName;
            Weather = data.Weather;
            // Replaces the URI that the Weather setter built with the source's URI.
            WeatherImageUri = data.WeatherImageUri;
            Notes = data.Notes;
        }

        /// <summary>
        /// Gets or sets the name of the file.
        /// </summary>
        public string FileName
        {
            get { return fileName; }
            set
            {
                fileName = value;
                OnPropertyChanged("FileName");
            }
        }

        /// <summary>
        /// Gets or sets the total time.
        /// </summary>
        public double TotalTime
        {
            get { return totalTime; }
            set
            {
                totalTime = value;
                // The text is re-derived on every set. Its setter is internal, so code outside
                // this assembly can change it only through TotalTime.
                TotalTimeText = Helper.GetTimeStringWithUnits(value, true);
                OnPropertyChanged("TotalTime");
            }
        }

        /// <summary>
        /// Gets or sets the total time text.
        /// </summary>
        public string TotalTimeText
        {
            get { return totalTimeText; }
            internal set
            {
                totalTimeText = value;
                OnPropertyChanged("TotalTimeText");
            }
        }

        /// <summary>
        /// Gets or sets the lap count.
        /// </summary>
        public int LapCount
        {
            get { return lapCount; }
            set
            {
                lapCount = value;
                OnPropertyChanged("LapCount");
            }
        }

        /// <summary>
        /// Gets or sets the best lap time.
        /// </summary>
        public double BestLapTime
        {
            get { return bestLapTime; }
            set
            {
                bestLapTime = value;
                BestLapTimeText = Helper.GetTimeStringWithUnits(value, true);
                OnPropertyChanged("BestLapTime");
            }
        }

        /// <summary>
        /// Gets or sets the best lap time text.
        /// </summary>
        public string BestLapTimeText
        {
            get { return bestLapTimeText; }
            internal set
            {
                bestLapTimeText = value;
                OnPropertyChanged("BestLapTimeText");
            }
        }

        /// <summary>
        /// Gets or sets the name of the country.
        /// </summary>
        public string CountryName
        {
            get { return countryName; }
            set
            {
                countryName = value;
                OnPropertyChanged("CountryName");
            }
        }

        /// <summary>
        /// Gets or sets the name of the circuit.
        /// </summary>
        public string CircuitName
        {
            get { return circuitName; }
            set
            {
                circuitName = value;

                // Copies the circuit name only while the user name is null, empty or whitespace. A
                // name the user entered is never overwritten by later circuit changes. Subscribers
                // see UserCircuitName change before CircuitName.
                if (string.IsNullOrWhiteSpace(UserCircuitName))
                {
                    UserCircuitName = value;
                }

                OnPropertyChanged("CircuitName");
            }
        }

        /// <summary>
        /// Gets or sets the name of the user circuit.
        /// </summary>
        public string UserCircuitName
        {
            get { return userCircuitName; }
            set
            {
                userCircuitName = value;
                OnPropertyChanged("UserCircuitName");
            }
        }

        /// <summary>
        /// Gets or sets the name of the driver.
        /// </summary>
        public string DriverName
        {
            get { return driverName; }
            set
            {
                driverName = value;
                OnPropertyChanged("DriverName");
            }
        }

        /// <summary>
        /// Gets or sets the name of the vehicle.
        /// </summary>
        public string VehicleName
        {
            get { return vehicleName; }
            set
            {
                vehicleName = value;
                OnPropertyChanged("VehicleName");
            }
        }

        /// <summary>
        /// Gets or sets the weather.
        /// </summary>
        public WeatherTypes Weather
        {
            get { return weather; }
            set
            {
                weather = value;
                // The enum's name forms the file name, for example Undefined gives
                // ".../Images/Weather/Undefined.png". A value with no named member formats as its
                // number.
                WeatherImageUri = new Uri("pack://application:,,,/Images/Weather/" + value + ".png");
                OnPropertyChanged("Weather");
            }
        }

        /// <summary>
        /// Gets or sets the weather image URI.
        /// </summary>
        public Uri WeatherImageUri
        {
            get { return weatherImageUri; }
            internal set
            {
                weatherImageUri = value;
                OnPropertyChanged("WeatherImageUri");
            }
        }

        /// <summary>
        /// Gets or sets the notes.
        /// </summary>
        public string Notes
        {
            get { return notes; }
            set
            {
                notes = value;
                OnPropertyChanged("Notes");
            }
        }

        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        /// <returns>
        /// A new object that is a copy of this instance.
        /// </returns>
        public object Clone()
        {
            // Every member is a string, a number, an enum or a Uri, so the copy shares no state
            // that can change with this instance.
            return new SessionData(this);
        }
    }
}
