/*
 * Holds one run's statistics for one channel and computes them over an inclusive index window of a
 * sample list. Setters store values without raising any change notification, so callers must
 * signal refreshes separately, as RawDataRow.RaiseValuesChanged does. Clone copies every statistic
 * into a new instance.
 */
using System;
using System.Collections;
using Melmevo.Core;

namespace CircuitTools
{
	public class RawDataChannel : ICloneable
	{
		private double? current;
		public double? Current
		{
			get { return current; }
			set { if (current != value)current = value; }
		}

		private double? min;
		public double? Min
		{
			get { return min; }
			set { if (min != value)min = value; }
		}

		private double? max;
		public double? Max
		{
			get { return max; }
			set { if (max != value)max = value; }
		}

		private double? range;
		public double? Range
		{
			get { return range; }
			set { if (range != value)range = value; }
		}

		private double? delta;
		public double? Delta
		{
			get { return delta; }
			set { if (delta != value)delta = value; }
		}

		private double? average;
		public double? Average
		{
			get { return average; }
			set { if (average != value)average = value; }
		}

		private double? start;
		public double? Start
		{
			get { return start; }
			set { if (start != value)start = value; }
		}

		public void CalculateValues(IList dataList, int startIndex, int endIndex, double startValue)
		{
			double? min = null;
			double? max = null;
			double? range = null;
			double? delta = null;
			double? average = null;
			double? start = null;
			double total = 0;
			int count = 0;
			if (dataList != null)
			{
				for (int i = startIndex; i <= endIndex; i++)
				{
					double value = Convert.ToDouble(dataList[i]);
					if (min == null || value < min)
						min = value;
					if (max == null || value > max)
						max = value;

					total += value;
					count++;
				}

				if (max != null && min != null)
				{
					range = max - min;
				}
				if (count != 0)
					average = total / count;
				delta = Convert.ToDouble(dataList[endIndex]) - Convert.ToDouble(dataList[startIndex]);

				if (Maths.Compare(startValue, -1, 1E-11) != ValueIs.Equal)
				{
					start = startValue;
					min -= startValue;
					max -= startValue;
					average -= startValue;
				}

			}
			Min = min;
			Max = max;
			Range = range;
			Delta = delta;
			Average = average;
			Start = start;
		}

		public object Clone()
		{
			return new RawDataChannel
			{
				average = average,
				current = current,
				delta = delta,
				max = max,
				min = min,
				range = range,
				start = start,
			};
		}
	}
}
