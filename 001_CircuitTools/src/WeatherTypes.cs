namespace CircuitTools
{
	/// <summary>
	/// Enum describing different weather conditions
	/// </summary>
	public enum WeatherTypes
	{
		/// <summary>
		/// Undefined weather condition
		/// </summary>
		Undefined,

		/// <summary>
		/// Clear day
		/// </summary>
		ClearDay,

		/// <summary>
		/// Clear night
		/// </summary>
		ClearNight,

		/// <summary>
		/// Cloudy day
		/// </summary>
		CloudyDay,

		/// <summary>
		/// Cloudy night
		/// </summary>
		CloudyNight,

		/// <summary>
		/// Fog day
		/// </summary>
		FogDay,

		/// <summary>
		/// Fog night
		/// </summary>
		FogNight,

		/// <summary>
		/// Haze day
		/// </summary>
		HazeDay,

		/// <summary>
		/// Heavy rain
		/// </summary>
		HeavyRain,

		/// <summary>
		/// Rain
		/// </summary>
		Rain,

		/// <summary>
		/// More cloudy
		/// </summary>
		MCloudyDay,

		/// <summary>
		/// More cloudy night
		/// </summary>
		MCloudyNight,

		/// <summary>
		/// Snow
		/// </summary>
		Snow,

		/// <summary>
		/// Thunderstorm
		/// </summary>
		ThunderStorm
	}
}
