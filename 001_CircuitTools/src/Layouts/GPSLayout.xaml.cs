/*
 * Two-column variant of the same scheme, using only leftGrid, rightGrid and columns 0 and 4 of
 * mainGrid, with sizes persisted in GPSLayoutSettings. SetInitialSize either restores saved sizes,
 * scaled to the current canvas, or applies defaults. PrepareForResize and UpdateAfterResize must
 * be called as a pair around a resize, because the private fields carry the base sizes between
 * them. A splitter drag levels the two top rows when they end within 20 pixels of each other.
 */
using CircuitTools.Layouts;
using Melmevo.Utilities;
using System;
using System.Windows;
using System.Windows.Controls;

namespace CircuitTools.Layouts
{
	/// <summary>
	/// Interaction logic for GPSLayout.xaml
	/// </summary>
	public partial class GPSLayout : UserControl, ILayout
	{
		#region Private Fields

		/// <summary>
		/// AccelGridHeight is the right row's height at drag start; DragCompleted compares against
		/// it to see which row moved.
		/// </summary>
		double SessionDataGridHeight, AccelGridHeight;
		/// <summary>
		/// Divisor for the scaling in UpdateAfterResize; it is set by PrepareForResize or
		/// SetInitialSize.
		/// </summary>
		private Size OldCanvasSize;
		double LeftGridRowHeight, RightGridRowHeight, MainGridColumnWidth, RightGridColumnWidth;

		ApplicationSettings ApplicationSettings = (ApplicationSettings)Application.Current.Resources["ApplicationSettings"];

		#endregion Private Fields
		
		#region Constructors

		public GPSLayout()
		{
			InitializeComponent();
		}


		public GPSLayout(Size CanvasSize)
		{
			InitializeComponent();
			SetInitialSize(CanvasSize);
		}

		#endregion Constructors

		#region Event Handlers

		/// <summary>
		/// Collapses child windows not hosted in a WrapPanel while dragging, and records the
		/// drag-start heights.
		/// </summary>
		private void GridSplitter_DragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
		{
			foreach (var item in ApplicationSettings.ChildWindows)
			{
				if (!(item.Parent is System.Windows.Controls.WrapPanel))
				{
					item.Visibility = System.Windows.Visibility.Collapsed;
				}
			}

			SessionDataGridHeight = leftGrid.RowDefinitions[0].ActualHeight;
			AccelGridHeight = rightGrid.RowDefinitions[0].ActualHeight;
		}

		private void GridSplitter_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
		{
			foreach (var item in ApplicationSettings.ChildWindows)
			{
				item.Visibility = System.Windows.Visibility.Visible;
			}

			// If the right row is unchanged, the left row was dragged and snaps to the right row;
			// otherwise the right row snaps to the left. Example: right still 400, left 412, so
			// left becomes 400.
			if (Math.Abs(leftGrid.RowDefinitions[0].ActualHeight - rightGrid.RowDefinitions[0].ActualHeight) <= 20)
			{
				if (rightGrid.RowDefinitions[0].ActualHeight == AccelGridHeight)
				{
					leftGrid.RowDefinitions[0].Height = new GridLength(rightGrid.RowDefinitions[0].ActualHeight);
				}
				else
				{
					rightGrid.RowDefinitions[0].Height = new GridLength(leftGrid.RowDefinitions[0].ActualHeight);
				}
			}
		}

		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
		}
		#endregion Event Handlers

		#region Public Methods

		public void SetInitialSize(Size CanvasSize)
		{
			GPSLayoutSettings Settings = (GPSLayoutSettings)Application.Current.Resources["GPSLayoutSettings"];

			// Upgrade runs once, gated by CallUpgrade, and the flag is then cleared.
			if (Settings.CallUpgrade)
			{
				Settings.Upgrade();
				Settings.CallUpgrade = false;
			}
			if (Settings.Saved)
			{
				// A zero saved dimension falls back to the current canvas, so the saved sizes are
				// applied unscaled.
				if (Settings.OldCanvasSize.Width != 0 && Settings.OldCanvasSize.Height != 0)
				{
					OldCanvasSize = new System.Windows.Size(Settings.OldCanvasSize.Width, Settings.OldCanvasSize.Height);
				}
				else
				{
					OldCanvasSize = new Size(CanvasSize.Width, CanvasSize.Height);
				}

				LeftGridRowHeight = Settings.LeftGridRowHeight;
				RightGridRowHeight = Settings.RightGridRowHeight;
				MainGridColumnWidth = Settings.ColumnWidth;
				RightGridColumnWidth = Settings.RightColumnWidth;
				UpdateAfterResize(CanvasSize);
			}
			else
			{
				// Defaults: the outer columns get a quarter of the width and the top rows half the
				// height.
				mainGrid.ColumnDefinitions[0].Width = new GridLength(CanvasSize.Width * 0.25);
				mainGrid.ColumnDefinitions[4].Width = new GridLength(CanvasSize.Width * 0.25);
				leftGrid.RowDefinitions[0].Height = new GridLength(CanvasSize.Height * 0.5);
				rightGrid.RowDefinitions[0].Height = new GridLength(CanvasSize.Height * 0.5);
			}
		}
		/// <summary>
		/// Persists the rendered sizes with their canvas and sets Saved, so SetInitialSize will
		/// restore them.
		/// </summary>
		public void SaveGridSettings(Size CanvasSize)
		{
				GPSLayoutSettings Settings = (GPSLayoutSettings)Application.Current.Resources["GPSLayoutSettings"];

				Settings.LeftGridRowHeight = leftGrid.RowDefinitions[0].ActualHeight;
				Settings.RightGridRowHeight = rightGrid.RowDefinitions[0].ActualHeight;
				Settings.ColumnWidth = mainGrid.ColumnDefinitions[0].ActualWidth;
				Settings.RightColumnWidth = mainGrid.ColumnDefinitions[4].ActualWidth;
				Settings.OldCanvasSize = new System.Windows.Size(CanvasSize.Width, CanvasSize.Height);
				Settings.Saved = true;

				Settings.Save();
		}

		public void PrepareForResize(Size CanvasSize)
		{
			ShowHideGridLines(System.Windows.Visibility.Hidden);

			OldCanvasSize = CanvasSize;

			LeftGridRowHeight = leftGrid.RowDefinitions[0].Height.Value;
			RightGridRowHeight = rightGrid.RowDefinitions[0].Height.Value;
			MainGridColumnWidth = mainGrid.ColumnDefinitions[0].Width.Value;
			RightGridColumnWidth = mainGrid.ColumnDefinitions[4].Width.Value;
		}

		public void UpdateAfterResize(Size CanvasSize)
		{
			// Proportional rescale. Example: a column of 300 at width 1200 becomes 400 at width
			// 1600.
			LeftGridRowHeight = (LeftGridRowHeight / OldCanvasSize.Height) * CanvasSize.Height;
			leftGrid.RowDefinitions[0].Height = new GridLength(LeftGridRowHeight);

			RightGridRowHeight = (RightGridRowHeight / OldCanvasSize.Height) * CanvasSize.Height;
			rightGrid.RowDefinitions[0].Height = new GridLength(RightGridRowHeight);

			MainGridColumnWidth = (MainGridColumnWidth / OldCanvasSize.Width) * CanvasSize.Width;
			mainGrid.ColumnDefinitions[0].Width = new GridLength(MainGridColumnWidth);

			RightGridColumnWidth = (RightGridColumnWidth / OldCanvasSize.Width) * CanvasSize.Width;
			mainGrid.ColumnDefinitions[4].Width = new GridLength(RightGridColumnWidth);

			ShowHideGridLines(System.Windows.Visibility.Visible);
		}

		public void RestoreDefaultLayout(Size CanvasSize)
		{
            GPSLayoutSettings Settings = (GPSLayoutSettings)Application.Current.Resources["GPSLayoutSettings"];
            // Reset clears Saved so the defaults apply. CallUpgrade is cleared so its default of
            // true does not trigger Upgrade.
            Settings.Reset();
            Settings.CallUpgrade = false;

			SetInitialSize(CanvasSize);
		}

        /// <summary>
        /// Touches gs1, gs2, gs4 and gs5 only.
        /// </summary>
        public void ShowHideGridLines(Visibility v)
        {
            gs1.Visibility = v;
            gs2.Visibility = v;
            gs4.Visibility = v;
            gs5.Visibility = v;
        }

	    #endregion Public Methods

	}
}
