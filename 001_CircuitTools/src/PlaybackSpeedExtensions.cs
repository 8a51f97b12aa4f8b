using System;

namespace CircuitTools
{
	/// <summary>
	/// Conversions and steps of the playback speed.
	/// </summary>
	public static class PlaybackSpeedExtensions
	{
		/// <summary>
		/// The speed factor, e.g. 1.0 for X1, 0.5 for X05.
		/// </summary>
		public static double ToDouble(this PlaybackSpeed speed)
		{
			// Enum values hold the factor times 1000. For example, 500 gives 0.5 and 1000 gives
			// 1.0.
			return (int)speed / 1000.0;
		}

		/// <summary>
		/// The next value of the enum in declared order; the last value stays.
		/// </summary>
		public static T GetNextEnumValue<T>(this T value) where T : struct, Enum
		{
			// Enum.GetValues sorts by underlying value, so steps follow numeric order.
			T[] values = (T[])Enum.GetValues(typeof(T));
			// A value not defined in the enum gives index -1, so both steps return the first
			// value.
			int index = Array.IndexOf(values, value);
			return values[Math.Min(index + 1, values.Length - 1)];
		}

		/// <summary>
		/// The previous value of the enum in declared order; the first value stays.
		/// </summary>
		public static T GetPreviousEnumValue<T>(this T value) where T : struct, Enum
		{
			T[] values = (T[])Enum.GetValues(typeof(T));
			int index = Array.IndexOf(values, value);
			return values[Math.Max(index - 1, 0)];
		}
	}
}
