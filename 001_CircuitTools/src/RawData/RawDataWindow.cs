/*
 * Child window that hosts the raw data control and passes graph cursor, session, file-name and
 * no-run notifications on to it. For each view it adds a button that writes that view into the
 * shared application settings and then asks the control to refresh. A banner bound to the same
 * setting displays the active view. Print and export both copy the control's data grid under a
 * title row holding the window title, then hand the rows to the shared helper.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Melmevo.DataTypes;

namespace CircuitTools
{
	public class RawDataWindow: ChildWindow
	{
		/// <summary>
		/// Created in the constructor and added to the window's content. Every forwarding method
		/// below calls into it.
		/// </summary>
		public RawDataControl rawDataControl;
		/// <summary>
		/// Both fields are read from application resources, so these keys must exist before a
		/// window is constructed.
		/// </summary>
		private readonly ApplicationFileData applicationFileData = (ApplicationFileData)Application.Current.Resources["ApplicationFileData"];
		private readonly ApplicationSettings applicationSettings = (ApplicationSettings)Application.Current.Resources["ApplicationSettings"];
		public RawDataWindow(Fluent.RibbonTabItem ribbon)
			: base(ribbon)
		{
			Title = (string)Application.Current.Resources["Data"];
			rawDataControl = new RawDataControl();
			// Must run after rawDataControl is assigned, because it adds that control to the
			// content and wires buttons that call it.
			InitialiseRawDataWindow(rawDataControl);
		}

		private void InitialiseRawDataWindow(RawDataControl rawDataControl)
		{
			theContent.Children.Add(rawDataControl);
			ChildContent = rawDataControl;
			AddWindowButtons();
		}

        /// <summary>
        /// The scrubbing flag is not passed on; the control receives only the cursor data.
        /// </summary>
        public override void GraphCursorChanged(DataInUse data, bool scrubbing)
        {
            rawDataControl.GraphCursorChanged(data); 
        }

		public void ChannelsDataChanged()
		{
			rawDataControl.ChannelsDataChanged();
		}

		/// <summary>
		/// Only the new session list reaches the control; updateAll and the split index range are
		/// not used.
		/// </summary>
		public override void SessionDataChanged(System.Collections.Generic.List<SessionDataInformation> newSessionInfos, bool updateAll, Range<int> showSplitIndexRange)
		{
			rawDataControl.SessionDataChanged(newSessionInfos);
		}


		public override void NoRunsDisplaying()
		{
			rawDataControl.NoRunsDisplaying();
		}

		public override void FileNameChanged(FileNameChangedEventArgs e)
		{
			rawDataControl.FileNameChanged(e);
		}

		private void AddWindowButtons()
		{
			Button currentButton = CreateButton("current", "Current", "RawDataWindow");
			ButtonPanel.Children.Add(currentButton);
			// The setting is written first, so OnViewFormat runs with the new view already in
			// place.
			currentButton.Click += (a, b) =>
			{
				applicationSettings.RawDataViewFormat = RawDataViews.Current;
				rawDataControl.OnViewFormat();
			};

			Button maxButton = CreateButton("max", "Maximum", "RawDataWindow");
			ButtonPanel.Children.Add(maxButton);
			maxButton.Click += (a, b) =>
			{
				applicationSettings.RawDataViewFormat = RawDataViews.Max;
				rawDataControl.OnViewFormat();
			};

			Button minButton = CreateButton("min", "Minimum", "RawDataWindow");
			ButtonPanel.Children.Add(minButton);
			minButton.Click += (a, b) =>
			{
				applicationSettings.RawDataViewFormat = RawDataViews.Min;
				rawDataControl.OnViewFormat();
			};

			Button rangeButton = CreateButton("range", "Range", "RawDataWindow");
			ButtonPanel.Children.Add(rangeButton);
			rangeButton.Click += (a, b) =>
			{
				applicationSettings.RawDataViewFormat = RawDataViews.Range;
				rawDataControl.OnViewFormat();
			};

			Button deltaButton = CreateButton("delta", "Delta", "RawDataWindow");
			ButtonPanel.Children.Add(deltaButton);
			deltaButton.Click += (a, b) =>
			{
				applicationSettings.RawDataViewFormat = RawDataViews.Delta;
				rawDataControl.OnViewFormat();
			};

			Button averageButton = CreateButton("average", "Average", "RawDataWindow");
			ButtonPanel.Children.Add(averageButton);
			averageButton.Click += (a, b) =>
			{
				applicationSettings.RawDataViewFormat = RawDataViews.Average;
				rawDataControl.OnViewFormat();
			};

			TextBlock bannerText = new TextBlock();
			bannerText.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red);
			bannerText.VerticalAlignment = System.Windows.VerticalAlignment.Center;
			bannerText.Margin = new Thickness(10, 0, 0, 0);

			// Binds the banner's text to RawDataViewFormat on the shared settings object, so it
			// displays the chosen view's name.
			System.Windows.Data.Binding rawDataViewBinding = new System.Windows.Data.Binding("RawDataViewFormat");
			rawDataViewBinding.Source = (ApplicationSettings)Application.Current.Resources["ApplicationSettings"];
			bannerText.SetBinding(TextBlock.TextProperty, rawDataViewBinding);
			ButtonPanel.Children.Add(bannerText);
		}
		#region Print export handler
		/// <summary>
		/// The all flag is not used. Print and export differ only in the final helper call.
		/// </summary>
		public override void Print(bool all)
		{			
			var dataToPrint = new System.Collections.Generic.List<string[]>();
			dataToPrint.Add(new string[] { Title });
			Helper.CopyDataGrid(rawDataControl.rawDataDG, dataToPrint);
			Helper.PrintDataGridData(dataToPrint);
		}

		public override void Export(bool all)
		{
			var dataToExport = new System.Collections.Generic.List<string[]>();
			dataToExport.Add(new string[] { Title });
			Helper.CopyDataGrid(rawDataControl.rawDataDG, dataToExport);
			Helper.ExportDataGridData(dataToExport);
		}
		#endregion
	}
}
