using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace CircuitTools.Layouts
{
    public partial class TrackVid : UserControl, ILayout
    {
        //CircuitTools appSettings property provides access to the application settings once
        private ApplicationSettings ApplicationSettings = (ApplicationSettings)Application.Current.Resources["ApplicationSettings"];
        /// <summary>
        /// Divisor for every rescale in UpdateAfterResize; it must be set before that runs.
        /// </summary>
        private Size OldCanvasSize;
        private double SessionGridHeight;
        private double SessionGridWidth;
        private double DataGridWidth;
        private double GraphGridWidth;

        //parameterless constructor used by the IDE
        public TrackVid()
        {
            InitializeComponent();
        }

        //used when loading the application
        public TrackVid(Size CanvasSize)
        {
            InitializeComponent();
            SetInitialSize(CanvasSize);
        }

        //Event handlers for Gridsplitters
        #region Gridsplitter

        private void GridSplitter_DragStarted(object sender, DragStartedEventArgs e)
        {
            //the child windows are hidden so the resizing of the grid is smooth when running on a PC with a video card
            foreach (ChildWindow MyChildWindow in ApplicationSettings.ChildWindows)
            {
                // Child windows placed in a WrapPanel stay visible during the drag.
                if (!(MyChildWindow.Parent is WrapPanel))
                {
                    MyChildWindow.Visibility = Visibility.Hidden;
                }
            }

            //store the size of the grids in case the user cancels resizing
            SessionGridWidth = topGrid.ColumnDefinitions[0].ActualWidth;
            // These snapshots also let DragCompleted tell which splitter moved, because the
            // dragged column no longer matches its stored width.
            DataGridWidth = bottomGrid.ColumnDefinitions[0].ActualWidth;
            GraphGridWidth = bottomGrid.ColumnDefinitions[2].ActualWidth;
        }

        private void GridSplitter_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            //the child windows are shown when the left mouse button is let go
            foreach (ChildWindow MyChildWindow in ApplicationSettings.ChildWindows)
            {
                MyChildWindow.Visibility = Visibility.Visible;
            }

            //make columns the same width if the difference in width between the side by side columns are not bigger than 20 pixels
            if (Math.Abs((topGrid.ColumnDefinitions[0].ActualWidth) - (bottomGrid.ColumnDefinitions[0].ActualWidth)) <= 20)
            {
                // If the bottom column kept its width, the top one was dragged, so the top snaps
                // to the bottom. For example, a top of 312 against a bottom of 300 becomes 300.
                if (bottomGrid.ColumnDefinitions[0].ActualWidth == DataGridWidth)
                {
                    topGrid.ColumnDefinitions[0].Width = new GridLength(bottomGrid.ColumnDefinitions[0].ActualWidth);
                }
                else
                {
                    bottomGrid.ColumnDefinitions[0].Width = new GridLength(topGrid.ColumnDefinitions[0].ActualWidth);
                }
            }
            else if (Math.Abs(topGrid.ColumnDefinitions[0].ActualWidth - (bottomGrid.ColumnDefinitions[0].ActualWidth + bottomGrid.ColumnDefinitions[1].ActualWidth + bottomGrid.ColumnDefinitions[2].ActualWidth)) <= 20)
            {
                // In this case the top column ends within 20 pixels of the right edge of bottom
                // column 2. If the top was not dragged, bottom column 2 is resized so the three
                // bottom columns sum to the top width. For example, top 800 and bottom 300+5+490
                // gives column 2 a width of 495.
                if (topGrid.ColumnDefinitions[0].ActualWidth == SessionGridWidth)
                {
                    bottomGrid.ColumnDefinitions[2].Width = new GridLength(topGrid.ColumnDefinitions[0].ActualWidth - bottomGrid.ColumnDefinitions[0].ActualWidth - bottomGrid.ColumnDefinitions[1].ActualWidth);
                }
                else
                {
                    topGrid.ColumnDefinitions[0].Width = new GridLength(bottomGrid.ColumnDefinitions[0].ActualWidth + bottomGrid.ColumnDefinitions[1].ActualWidth + bottomGrid.ColumnDefinitions[2].ActualWidth);
                }
            }
        }

        #endregion

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        //Called when loading the application
        public void SetInitialSize(Size CanvasSize)
        {
            TrackVidSettings TrackVidSettings = (TrackVidSettings)Application.Current.Resources["TrackVidSettings"];
            // Runs Upgrade once per new application version, as the flag defaults to true. The
            // cleared flag persists only after Save.
            if (TrackVidSettings.CallUpgrade)
            {
                TrackVidSettings.Upgrade();
                TrackVidSettings.CallUpgrade = false;
            }
            if (TrackVidSettings.Saved)
            {
                // A zero stored size would divide by zero in the rescale. The current canvas gives
                // a ratio of 1 instead.
                if (TrackVidSettings.OldCanvasSize.Width != 0 && TrackVidSettings.OldCanvasSize.Height != 0)
                {
                    OldCanvasSize = new Size(TrackVidSettings.OldCanvasSize.Width, TrackVidSettings.OldCanvasSize.Height);
                }
                else
                {
                    OldCanvasSize = new Size(CanvasSize.Width, CanvasSize.Height);
                }
                // TopGridHeight is the height of the first row of mainGrid.
                SessionGridHeight = TrackVidSettings.TopGridHeight;
                SessionGridWidth = TrackVidSettings.SessionGridWidth;
                DataGridWidth = TrackVidSettings.DataGridWidth;
                GraphGridWidth = TrackVidSettings.GraphGridWidth;
                UpdateAfterResize(CanvasSize);
            }
            else
            {
                // Default split for a 1200x800 canvas: the row gets 400, both first columns 300,
                // and the graph column (1200-300)/2 = 450.
                mainGrid.RowDefinitions[0].Height = new GridLength(CanvasSize.Height * (0.5));
                topGrid.ColumnDefinitions[0].Width = new GridLength(CanvasSize.Width * (0.25));
                bottomGrid.ColumnDefinitions[0].Width = new GridLength(CanvasSize.Width * (0.25));
                bottomGrid.ColumnDefinitions[2].Width = new GridLength((CanvasSize.Width - (CanvasSize.Width * (0.25))) / 2);
            }
        }

        //This method saves the customised positions of the grids so the layout can be loaded next time the user uses the software
        public void SaveGridSettings(Size CanvasSize)
        {
            TrackVidSettings TrackVidSettings = (TrackVidSettings)Application.Current.Resources["TrackVidSettings"];
            // Rendered sizes are saved as pixels, matching what PrepareForResize captures.
            TrackVidSettings.TopGridHeight = mainGrid.RowDefinitions[0].ActualHeight;
            TrackVidSettings.SessionGridWidth = topGrid.ColumnDefinitions[0].ActualWidth;
            TrackVidSettings.DataGridWidth = bottomGrid.ColumnDefinitions[0].ActualWidth;
            TrackVidSettings.GraphGridWidth = bottomGrid.ColumnDefinitions[2].ActualWidth;
            TrackVidSettings.OldCanvasSize = new Size(CanvasSize.Width, CanvasSize.Height);
            // Saved makes the next SetInitialSize restore these values instead of the defaults.
            TrackVidSettings.Saved = true;
            TrackVidSettings.Save();
        }

        //Called before resizing (on size change starting)
        public void PrepareForResize(Size CanvasSize)
        {
            ShowHideGridLines(Visibility.Hidden);
            OldCanvasSize = CanvasSize;
            // Rendered sizes are captured so the later rescale starts from what is on screen.
            SessionGridHeight = mainGrid.RowDefinitions[0].ActualHeight;
            SessionGridWidth = topGrid.ColumnDefinitions[0].ActualWidth;
            DataGridWidth = bottomGrid.ColumnDefinitions[0].ActualWidth;
            GraphGridWidth = bottomGrid.ColumnDefinitions[2].ActualWidth;
        }

        //Called after resizing (on size change completed)
        public void UpdateAfterResize(Size CanvasSize)
        {
            // For example, a 400 row on an 800-high canvas becomes 500 when the canvas grows to
            // 1000.
            SessionGridHeight = (SessionGridHeight / OldCanvasSize.Height) * CanvasSize.Height;
            mainGrid.RowDefinitions[0].Height = new GridLength(SessionGridHeight);

            // All three widths use the same ratio, so top and bottom columns that were aligned
            // stay aligned after the resize.
            SessionGridWidth = SessionGridWidth / OldCanvasSize.Width * CanvasSize.Width;
            topGrid.ColumnDefinitions[0].Width = new GridLength(SessionGridWidth);

            DataGridWidth = DataGridWidth / OldCanvasSize.Width * CanvasSize.Width;
            bottomGrid.ColumnDefinitions[0].Width = new GridLength(DataGridWidth);

            GraphGridWidth = GraphGridWidth / OldCanvasSize.Width * CanvasSize.Width;
            bottomGrid.ColumnDefinitions[2].Width = new GridLength(GraphGridWidth);

            // Pairs with the hiding in PrepareForResize.
            ShowHideGridLines(Visibility.Visible);
        }

        public void RestoreDefaultLayout(Size CanvasSize)
        {
            TrackVidSettings TrackVidSettings = (TrackVidSettings)Application.Current.Resources["TrackVidSettings"];
            // Reset clears Saved, so the defaults apply. CallUpgrade is cleared again so Upgrade
            // does not bring back the previous version's values.
            TrackVidSettings.Reset();
            TrackVidSettings.CallUpgrade = false;
            SetInitialSize(CanvasSize);
        }

        //make the grids invisible when resizing the child windows to avoid the mismatch between the different parts of the grid
        public void ShowHideGridLines(Visibility v)
        {
            gs1.Visibility = v;
            gs2.Visibility = v;
            gs3.Visibility = v;
            gs4.Visibility = v;
        }
    }
}
