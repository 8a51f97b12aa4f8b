/*
 * Bindable row of the raw data grid: one named channel, with its value type and one RawDataChannel
 * for each run slot.
 */
using System;
using System.Windows;
using Melmevo.Utilities;

namespace CircuitTools
{
	public class RawDataRow : BasePropertyChanged
	{
		private bool isDisplayed;
		public bool IsDisplayed
		{
			get { return isDisplayed; }
			set
			{
				if (isDisplayed != value)
				{
					isDisplayed = value;
					OnPropertyChanged("IsDisplayed");
				}
			}
		}

		private string name;
		public string Name
		{
			get { return name; }
			set
			{
				if (name != value)
				{
					name = value;
					OnPropertyChanged("Name");
				}
			}
		}

		public RawDataRow(string name, Type type)
		{
			Name = name;
			Type = type;
			for (int i = 0; i < values.Length; i++)
			{
				values[i] = new RawDataChannel();
			}
		}

		/// <summary>
		/// The array is sized from MaxRuns in the application's Constants resource, so that
		/// resource must exist before any row is built. The constructor then fills every slot with
		/// an empty channel.
		/// </summary>
		private RawDataChannel[] values = new RawDataChannel[((Constants)Application.Current.Resources["Constants"]).MaxRuns];
		public RawDataChannel[] Values
		{
			get { return values; }
			set
			{
				if (values != value)
				{
					values = value;
				}
			}
		}

		private Type type;

		public Type Type
		{
			get { return type; }
			set { if (type != value) type = value; }
		}

		/// <summary>
		/// Neither the Values setter nor changes inside the channels raise a notification, so
		/// calling this is how grid bindings learn of new values.
		/// </summary>
		internal void RaiseValuesChanged()
		{
			OnPropertyChanged("Values");
		}
	}
}
