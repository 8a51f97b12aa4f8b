using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace CircuitTools.Layouts
{
    public partial class Graph : UserControl, ILayout
    {
        //CircuitTools appSettings property provides access to the application settings once
        private ApplicationSettings ApplicationSettings = (ApplicationSettings)Application.Current.Resources["ApplicationSettings"];
        /// <summary>
        /// Width and height divide the stored sizes in UpdateAfterResize, so this must be set by
        /// SetInitialSize or PrepareForResize before that runs.
        /// </summary>
        private Size OldCanvasSize;
        private double LeftGridRowHeight;
        private double MainGridColumnWidth;

        //parameterless constructor used by the IDE
        public Graph()
        {
            InitializeComponent();
        }

        //used when loading the application
        public Graph(Size CanvasSize)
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
                // Child windows placed in a WrapPanel stay visible during the drag; all others are
                // hidden.
                if (!(MyChildWindow.Parent is WrapPanel))
                {
                    MyChildWindow.Visibility = Visibility.Hidden;
                }
            }
        }

        private void GridSplitter_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            //the child windows are shown when the left mouse button is let go
            foreach (ChildWindow MyChildWindow in ApplicationSettings.ChildWindows)
            {
                MyChildWindow.Visibility = Visibility.Visible;
            }
        }

        #endregion

        //Called when loading the application
        public void SetInitialSize(Size CanvasSize)
        {
            GraphSettings GraphSettings = (GraphSettings)Application.Current.Resources["GraphSettings"];
            // Upgrade pulls user settings from the previous application version. The flag defaults
            // to true, so this runs once per new version, and it stays cleared only after Save in
            // SaveGridSettings.
            if (GraphSettings.CallUpgrade)
            {
                GraphSettings.Upgrade();
                GraphSettings.CallUpgrade = false;
            }
            if (GraphSettings.Saved)
            {
                // A zero stored size would make the rescale divide by zero. Falling back to the
                // current canvas gives a ratio of 1, so the stored sizes are applied unchanged.
                if (GraphSettings.OldCanvasSize.Width != 0 && GraphSettings.OldCanvasSize.Height != 0)
                {
                    OldCanvasSize = new Size(GraphSettings.OldCanvasSize.Width, GraphSettings.OldCanvasSize.Height);
                }
                else
                {
                    OldCanvasSize = new Size(CanvasSize.Width, CanvasSize.Height);
                }
                LeftGridRowHeight = GraphSettings.LeftGridRowHeight;
                MainGridColumnWidth = GraphSettings.ColumnWidth;
                // Rescales the stored sizes from the saved canvas to the current one. For example,
                // a 500 row on an 800-high canvas becomes 625 on a 1000-high canvas.
                UpdateAfterResize(CanvasSize);
            }
            else
            {
                // Default split: the column gets 25% of the width and the row 62.5% of the height.
                // For example, a 1200x800 canvas gives a 300 column and a 500 row.
                mainGrid.ColumnDefinitions[0].Width = new GridLength(CanvasSize.Width * (0.25));
                leftGrid.RowDefinitions[0].Height = new GridLength(CanvasSize.Height * (0.625));
            }
        }

        //This method saves the customised positions of the grids so the layout can be loaded next time the user uses the software
        public void SaveGridSettings(Size CanvasSize)
        {
            GraphSettings GraphSettings = (GraphSettings)Application.Current.Resources["GraphSettings"];
            // Rendered sizes are stored, so the values are pixels whatever kind of GridLength the
            // row or column holds.
            GraphSettings.LeftGridRowHeight = leftGrid.RowDefinitions[0].ActualHeight;
            GraphSettings.ColumnWidth = mainGrid.ColumnDefinitions[0].ActualWidth;
            GraphSettings.OldCanvasSize = new Size(CanvasSize.Width, CanvasSize.Height);
            // With Saved set, the next SetInitialSize restores these values instead of applying
            // the default proportions.
            GraphSettings.Saved = true;
            GraphSettings.Save();
        }

        //Called before resizing (on size change starting)
        public void PrepareForResize(Size CanvasSize)
        {
            ShowHideGridLines(Visibility.Hidden);
            OldCanvasSize = CanvasSize;
            // Reads the GridLength value, not the rendered size. It is in pixels as long as the
            // row and column were last set with an absolute GridLength, as SetInitialSize and
            // UpdateAfterResize do.
            LeftGridRowHeight = leftGrid.RowDefinitions[0].Height.Value;
            MainGridColumnWidth = mainGrid.ColumnDefinitions[0].Width.Value;
        }

        //Called after resizing (on size change completed)
        public void UpdateAfterResize(Size CanvasSize)
        {
            LeftGridRowHeight = (LeftGridRowHeight / OldCanvasSize.Height) * CanvasSize.Height;
            leftGrid.RowDefinitions[0].Height = new GridLength(LeftGridRowHeight);

            // The column scales by the width ratio and the row by the height ratio, so each keeps
            // its share of the canvas.
            MainGridColumnWidth = MainGridColumnWidth / OldCanvasSize.Width * CanvasSize.Width;
            mainGrid.ColumnDefinitions[0].Width = new GridLength(MainGridColumnWidth);

            // Pairs with the hiding in PrepareForResize.
            ShowHideGridLines(Visibility.Visible);
        }

        public void RestoreDefaultLayout(Size CanvasSize)
        {
            GraphSettings GraphSettings = (GraphSettings)Application.Current.Resources["GraphSettings"];
            // Reset clears Saved, so SetInitialSize takes the default branch. CallUpgrade is
            // cleared again so the reset values are not replaced by the previous version's
            // settings.
            GraphSettings.Reset();
            GraphSettings.CallUpgrade = false;
            SetInitialSize(CanvasSize);
        }

        //make the grids invisible when resizing the child windows to avoid the mismatch between the different parts of the grid
        public void ShowHideGridLines(Visibility v)
        {
            gs1.Visibility = v;
            gs2.Visibility = v;
        }
    }
}
