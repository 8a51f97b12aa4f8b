/*
 * Sizes a three-pane layout: the first column of mainGrid and the top rows of leftGrid and
 * rightGrid, keeping them proportional to the canvas. Sizes come from the persisted
 * DefaultSettings, scaled from the canvas size they were saved at, or, with nothing saved, from
 * fixed fractions of the canvas with a 150 minimum. A resize is two calls: PrepareForResize
 * records the current sizes and canvas in the fields, then UpdateAfterResize rescales them to the
 * new canvas. While a splitter is dragged, child windows outside a WrapPanel are hidden, and on
 * release the two row heights snap together when they are close.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace CircuitTools.Layouts
{
    /// <summary>
    /// Interaction logic for Default.xaml
    /// </summary>
    public partial class Default : UserControl, ILayout
    {
        private double SessionDataGridHeight;
        /// <summary>
        /// Row heights recorded at drag start; VideoGridHeight is compared at drag end to tell
        /// which row moved.
        /// </summary>
        private double VideoGridHeight;

        /// <summary>
        /// Canvas size that the three stored dimensions below were measured against;
        /// UpdateAfterResize divides by it.
        /// </summary>
        private Size OldCanvasSize;
        private double LeftGridRowHeight;
        private double RightGridRowHeight;
        private double MainGridColumnWidth;

        /// <summary>
        /// Cast from the application resources; it throws InvalidCastException if the resource has
        /// another type.
        /// </summary>
        ApplicationSettings ApplicationSettings = (ApplicationSettings)Application.Current.Resources["ApplicationSettings"];
        public Default()
        {
            InitializeComponent();
        }

        public Default(Size CanvasSize)
        {
            InitializeComponent();
            SetInitialSize(CanvasSize);
        }

        private void GridSplitter_DragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
        {
            foreach (ChildWindow childWindow in ApplicationSettings.ChildWindows)
            {
                // Child windows whose parent is a WrapPanel stay visible during the drag; all
                // others are hidden.
                if (!(childWindow.Parent is WrapPanel))
                    childWindow.Visibility = Visibility.Hidden;
            }
            SessionDataGridHeight = leftGrid.RowDefinitions[0].ActualHeight;
            VideoGridHeight = rightGrid.RowDefinitions[0].ActualHeight;
        }

        private void GridSplitter_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            // Every child window is shown again, including any that were already hidden before the
            // drag started.
            foreach (ChildWindow childWindow in ApplicationSettings.ChildWindows)
            { childWindow.Visibility = Visibility.Visible; }

            // snap the two row splitters together when they are close
            if (Math.Abs(leftGrid.RowDefinitions[0].ActualHeight - rightGrid.RowDefinitions[0].ActualHeight) <= 20)
            {
                // If the right row still has its drag-start height, the left one was moved and
                // snaps to the right. For example, right 400 unchanged and left dragged to 412
                // gives left 400; otherwise the right row takes the left row's height.
                if (rightGrid.RowDefinitions[0].ActualHeight == VideoGridHeight)
                    leftGrid.RowDefinitions[0].Height = new GridLength(rightGrid.RowDefinitions[0].ActualHeight);
                else
                    rightGrid.RowDefinitions[0].Height = new GridLength(leftGrid.RowDefinitions[0].ActualHeight);
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            
        }

        public void SetInitialSize(Size CanvasSize)
        {
            DefaultSettings DefaultSettings = (DefaultSettings)Application.Current.Resources["DefaultSettings"];
            // ApplicationSettingsBase.Upgrade copies values from a previous version's store;
            // clearing the flag makes this happen once per store.
            if (DefaultSettings.CallUpgrade)
            {
                DefaultSettings.Upgrade();
                DefaultSettings.CallUpgrade = false;
            }

            if (DefaultSettings.Saved == true)
            {
                // A zero saved dimension is replaced by the current canvas, so the divisions in
                // UpdateAfterResize have a nonzero divisor.
                OldCanvasSize = DefaultSettings.OldCanvasSize.Width == 0 || DefaultSettings.OldCanvasSize.Height == 0 ? CanvasSize : DefaultSettings.OldCanvasSize;
                LeftGridRowHeight = DefaultSettings.LeftGridRowHeight;
                RightGridRowHeight = DefaultSettings.RightGridRowHeight;
                MainGridColumnWidth = DefaultSettings.ColumnWidth;
                // The saved sizes are scaled to the current canvas. For example, a left row of 500
                // saved at canvas height 1000 becomes 400 at height 800.
                UpdateAfterResize(CanvasSize);
            }
            else
            {
                // First run: the column is a quarter of the width and both rows are 62.5% of the
                // height, each at least 150. For example, width 400 gives 100, which is raised to
                // 150, and height 800 gives rows of 500.
                mainGrid.ColumnDefinitions[0].Width = CanvasSize.Width * 0.25 > 150 ? new GridLength(CanvasSize.Width * 0.25) : new GridLength(150);
                leftGrid.RowDefinitions[0].Height = CanvasSize.Height * 0.625 > 150 ? new GridLength(CanvasSize.Height * 0.625) : new GridLength(150);
                rightGrid.RowDefinitions[0].Height = CanvasSize.Height * 0.625 > 150 ? new GridLength(CanvasSize.Height * 0.625) : new GridLength(150);
            }          
        }

        public void SaveGridSettings(Size CanvasSize)
        {
            DefaultSettings DefaultSettings = (DefaultSettings)Application.Current.Resources["DefaultSettings"];
            DefaultSettings.LeftGridRowHeight = leftGrid.RowDefinitions[0].ActualHeight;
            DefaultSettings.RightGridRowHeight = rightGrid.RowDefinitions[0].ActualHeight;
            DefaultSettings.ColumnWidth = mainGrid.ColumnDefinitions[0].ActualWidth;
            // The canvas size is saved with the sizes so the next SetInitialSize can scale from
            // it.
            DefaultSettings.OldCanvasSize = CanvasSize;
            DefaultSettings.Saved = true;
            DefaultSettings.Save();
        }

        /// <summary>
        /// Hides gs1, gs2 and gs3 until UpdateAfterResize shows them again, and reads the requested
        /// GridLength values, not the rendered sizes.
        /// </summary>
        public void PrepareForResize(Size CanvasSize)
        {
            ShowHideGridLines(Visibility.Hidden);
            OldCanvasSize = CanvasSize;
            LeftGridRowHeight = leftGrid.RowDefinitions[0].Height.Value;
            RightGridRowHeight = rightGrid.RowDefinitions[0].Height.Value;
            MainGridColumnWidth = mainGrid.ColumnDefinitions[0].Width.Value;
            
        }

        /// <summary>
        /// Each dimension is multiplied by the ratio of new to old canvas. For example, a column of
        /// 300 on a 1200-wide canvas becomes 400 at 1600. It must follow PrepareForResize or
        /// SetInitialSize, which set OldCanvasSize.
        /// </summary>
        public void UpdateAfterResize(Size CanvasSize)
        {
            LeftGridRowHeight = LeftGridRowHeight / OldCanvasSize.Height *
                               CanvasSize.Height;
            leftGrid.RowDefinitions[0].Height = new GridLength(LeftGridRowHeight);

            RightGridRowHeight = RightGridRowHeight / OldCanvasSize.Height *
                              CanvasSize.Height;
            rightGrid.RowDefinitions[0].Height = new GridLength(RightGridRowHeight);

            MainGridColumnWidth = MainGridColumnWidth / OldCanvasSize.Width *
                                          CanvasSize.Width;
            mainGrid.ColumnDefinitions[0].Width = new GridLength(MainGridColumnWidth);

            // The new canvas becomes the base for the next rescale, so repeated resizes compound
            // correctly.
            OldCanvasSize = CanvasSize;
            ShowHideGridLines(Visibility.Visible);
        }

        public void RestoreDefaultLayout(Size CanvasSize)
        {
            DefaultSettings DefaultSettings = (DefaultSettings)Application.Current.Resources["DefaultSettings"];
            DefaultSettings.Reset();
            // Clearing CallUpgrade stops SetInitialSize from pulling previous-version values back
            // over the reset defaults.
            DefaultSettings.CallUpgrade = false;
            SetInitialSize(CanvasSize);
        }

        /// <summary>
        /// Applies the same visibility to gs1, gs2 and gs3.
        /// </summary>
        public void ShowHideGridLines(Visibility v)
        {
            gs1.Visibility = v;
            gs2.Visibility = v;
            gs3.Visibility = v;
        }


    }
}
