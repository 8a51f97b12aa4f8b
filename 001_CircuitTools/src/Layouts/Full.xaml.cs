/*
 * Keeps a three-column layout in proportion across window resizes and across sessions. Columns 0
 * and 4 of mainGrid and the top rows of leftGrid, middleGrid and rightGrid hold pixel sizes.
 * SetInitialSize either restores sizes stored in FullSettings, scaled from the canvas they were
 * saved at, or falls back to quarter-width columns and half-height rows. Callers bracket a resize
 * with PrepareForResize, which records the current sizes and canvas in the private fields, and
 * UpdateAfterResize, which rescales them. After a splitter drag, top rows within 20 pixels of each
 * other are snapped level.
 */
using System;
using System.Windows;
using System.Windows.Controls;


namespace CircuitTools.Layouts
{
    /// <summary>
    /// Interaction logic for Full.xaml
    /// </summary>
    public partial class Full : UserControl, ILayout
    {
        #region Private Fields

        /// <summary>
        /// Top-row heights captured when a drag starts. VideoGridHeight and AccelGridHeight let
        /// DragCompleted tell whether the middle or right row was the one moved.
        /// </summary>
        double SessionDataGridHeight, VideoGridHeight, AccelGridHeight;
        /// <summary>
        /// Canvas size the stored sizes were measured against. UpdateAfterResize divides by it, so
        /// PrepareForResize or SetInitialSize must set it first.
        /// </summary>
        private System.Windows.Size OldCanvasSize;
        double LeftGridRowHeight, MiddleGridRowHeight, RightGridRowHeight, MainGridColumnWidth, RightGridColumnWidth;

        /// <summary>
        /// Shared settings from the application resources; its ChildWindows are hidden and reshown
        /// around splitter drags.
        /// </summary>
        ApplicationSettings ApplicationSettings = (ApplicationSettings)Application.Current.Resources["ApplicationSettings"];

        #endregion Private Fields
		
		#region Constructors

        public Full()
        {
            InitializeComponent();
        }


        /// <summary>
        /// SetInitialSize writes to the named grids, so it runs only after InitializeComponent has
        /// built them.
        /// </summary>
        public Full(System.Windows.Size CanvasSize)
        {
            InitializeComponent();
            SetInitialSize(CanvasSize);
        }

        #endregion Constructors

        #region Event Handlers

        /// <summary>
        /// While dragging, this collapses every child window except those placed in a WrapPanel. It
        /// also records the top-row heights so DragCompleted can see which row moved.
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
            VideoGridHeight = middleGrid.RowDefinitions[0].ActualHeight;
            AccelGridHeight = rightGrid.RowDefinitions[0].ActualHeight;
        }

        private void GridSplitter_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            foreach (var item in ApplicationSettings.ChildWindows)
            {
                item.Visibility = System.Windows.Visibility.Visible;
            }

            // Rows within 20 pixels are made equal. If the middle row still has its drag-start
            // height, the left row was the one dragged, so it takes the middle height; otherwise
            // the middle row takes the left height. Example: left 305, middle unchanged at 300, so
            // left becomes 300.
            if (Math.Abs(leftGrid.RowDefinitions[0].ActualHeight - middleGrid.RowDefinitions[0].ActualHeight) <= 20)
            {
                if (middleGrid.RowDefinitions[0].ActualHeight == VideoGridHeight)
                {
                    leftGrid.RowDefinitions[0].Height = new GridLength(middleGrid.RowDefinitions[0].ActualHeight);
                }
                else
                {
                    middleGrid.RowDefinitions[0].Height = new GridLength(leftGrid.RowDefinitions[0].ActualHeight);
                }
            }
            else if (Math.Abs(leftGrid.RowDefinitions[0].ActualHeight - rightGrid.RowDefinitions[0].ActualHeight) <= 20)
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
            // This is checked separately from the left comparisons, so the right and middle rows
            // can also be levelled after the same drag.
            if (Math.Abs(rightGrid.RowDefinitions[0].ActualHeight - middleGrid.RowDefinitions[0].ActualHeight) <= 20)
            {
                if (middleGrid.RowDefinitions[0].ActualHeight == VideoGridHeight)
                {
                    rightGrid.RowDefinitions[0].Height = new GridLength(middleGrid.RowDefinitions[0].ActualHeight);
                }
                else
                {
                    middleGrid.RowDefinitions[0].Height = new GridLength(rightGrid.RowDefinitions[0].ActualHeight);
                }
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }
        #endregion Event Handlers

        #region Public Methods

        public void SetInitialSize(System.Windows.Size CanvasSize)
        {
            FullSettings Settings = (FullSettings)Application.Current.Resources["FullSettings"];

            // Upgrade runs only while CallUpgrade is set, and the flag is then cleared. The
            // cleared flag reaches disk when Save runs in SaveGridSettings.
            if (Settings.CallUpgrade)
            {
                Settings.Upgrade();
                Settings.CallUpgrade = false;
            }
            // Saved sizes are rescaled from the canvas they were saved at. A zero saved width or
            // height falls back to the current canvas, which gives a scale of 1. Example: a column
            // of 400 saved at width 1600 becomes 300 at width 1200.
            if (Settings.Saved)
            {
                if (Settings.OldCanvasSize.Width != 0 && Settings.OldCanvasSize.Height != 0)
                {
                    OldCanvasSize = new System.Windows.Size(Settings.OldCanvasSize.Width, Settings.OldCanvasSize.Height);
                }
                else
                {
                    OldCanvasSize = new System.Windows.Size(CanvasSize.Width, CanvasSize.Height);
                }

                LeftGridRowHeight = Settings.LeftGridRowHeight;
                MiddleGridRowHeight = Settings.MiddleGridRowHeight;
                RightGridRowHeight = Settings.RightGridRowHeight;
                MainGridColumnWidth = Settings.ColumnWidth;
                RightGridColumnWidth = Settings.RightColumnWidth;
                UpdateAfterResize(CanvasSize);
            }
            else
            {
                // With no saved layout, the outer columns get a quarter of the width and the top
                // rows half the height. For example, a 1200×800 canvas gives columns of 300 and
                // rows of 400.
                mainGrid.ColumnDefinitions[0].Width = new GridLength(CanvasSize.Width * 0.25);
                mainGrid.ColumnDefinitions[4].Width = new GridLength(CanvasSize.Width * 0.25);
                leftGrid.RowDefinitions[0].Height = new GridLength(CanvasSize.Height * 0.5);
                middleGrid.RowDefinitions[0].Height = new GridLength(CanvasSize.Height * 0.5);
                rightGrid.RowDefinitions[0].Height = new GridLength(CanvasSize.Height * 0.5);
            }
        }
        /// <summary>
        /// Stores the rendered sizes together with the canvas they belong to. It also sets Saved,
        /// so the next SetInitialSize restores these sizes instead of the defaults.
        /// </summary>
        public void SaveGridSettings(System.Windows.Size CanvasSize)
        {
				FullSettings Settings = (FullSettings)Application.Current.Resources["FullSettings"];

				Settings.LeftGridRowHeight = leftGrid.RowDefinitions[0].ActualHeight;
				Settings.MiddleGridRowHeight = middleGrid.RowDefinitions[0].ActualHeight;
				Settings.RightGridRowHeight = rightGrid.RowDefinitions[0].ActualHeight;
				Settings.ColumnWidth = mainGrid.ColumnDefinitions[0].ActualWidth;
				Settings.RightColumnWidth = mainGrid.ColumnDefinitions[4].ActualWidth;
				Settings.OldCanvasSize = new System.Windows.Size(CanvasSize.Width, CanvasSize.Height);
				Settings.Saved = true;

				Settings.Save();
        }

        /// <summary>
        /// This is the first half of a resize: it hides gs1 to gs5 and records the base sizes that
        /// UpdateAfterResize scales from.
        /// </summary>
        public void PrepareForResize(System.Windows.Size CanvasSize)
        {
            ShowHideGridLines(System.Windows.Visibility.Hidden);

            OldCanvasSize = CanvasSize;

            LeftGridRowHeight = leftGrid.RowDefinitions[0].Height.Value;
			MiddleGridRowHeight = middleGrid.RowDefinitions[0].Height.Value;
			RightGridRowHeight = rightGrid.RowDefinitions[0].Height.Value;
            MainGridColumnWidth = mainGrid.ColumnDefinitions[0].Width.Value;
            RightGridColumnWidth = mainGrid.ColumnDefinitions[4].Width.Value;
        }

        public void UpdateAfterResize(System.Windows.Size CanvasSize)
        {
            // Each size keeps its share of the canvas. Example: 200 at an old height of 800
            // becomes 150 at a new height of 600.
            LeftGridRowHeight = (LeftGridRowHeight / OldCanvasSize.Height) * CanvasSize.Height;
            leftGrid.RowDefinitions[0].Height = new GridLength(LeftGridRowHeight);

			MiddleGridRowHeight = (MiddleGridRowHeight / OldCanvasSize.Height) * CanvasSize.Height;
			middleGrid.RowDefinitions[0].Height = new GridLength(MiddleGridRowHeight);

			RightGridRowHeight = (RightGridRowHeight / OldCanvasSize.Height) * CanvasSize.Height;
			rightGrid.RowDefinitions[0].Height = new GridLength(RightGridRowHeight);

            MainGridColumnWidth = (MainGridColumnWidth / OldCanvasSize.Width) * CanvasSize.Width;
            mainGrid.ColumnDefinitions[0].Width = new GridLength(MainGridColumnWidth);

            RightGridColumnWidth = (RightGridColumnWidth / OldCanvasSize.Width) * CanvasSize.Width;
            mainGrid.ColumnDefinitions[4].Width = new GridLength(RightGridColumnWidth);

            ShowHideGridLines(System.Windows.Visibility.Visible);
        }

        /// <summary>
        /// Reset returns every setting to its default, so Saved is false and SetInitialSize takes
        /// the default branch. CallUpgrade defaults to true, so it is cleared here to keep Upgrade
        /// from running.
        /// </summary>
        public void RestoreDefaultLayout(System.Windows.Size CanvasSize)
        {
            FullSettings Settings = (FullSettings)Application.Current.Resources["FullSettings"];
            Settings.Reset();
            Settings.CallUpgrade = false;

            SetInitialSize(CanvasSize);
        }
        public void ShowHideGridLines(Visibility v)
        {
            gs1.Visibility = v;
            gs2.Visibility = v;
            gs3.Visibility = v;
            gs4.Visibility = v;
			gs5.Visibility = v;
        }

        #endregion Public Methods
    }
}
