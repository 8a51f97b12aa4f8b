/*
 * Sizes a three-pane layout: the first column of MainGrid and the top rows of LeftHandGrid and
 * RightHandGrid. Pixel sizes stored in GraphMapSessionVideoSettings are applied as they are, with
 * no scaling to the canvas. The settings object is looked up in the application resources on each
 * call, and SetInitialSize, SaveGridSettings and RestoreDefaultLayout return without effect if it
 * is missing or of another type. The resize hooks are empty, so the panes keep their pixel sizes
 * when the canvas changes. During a splitter drag, child windows outside a WrapPanel are hidden,
 * and all of them are shown on release.
 */
using System;
using System.IO.Ports;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace CircuitTools.Layouts
{
    /// <summary>
    /// Interaction logic for GraphMapSessionVideo.xaml
    /// </summary>
    public partial class GraphMapSessionVideo : UserControl, ILayout
    {
        /// <summary>
        /// The as cast yields null rather than throwing when the resource is absent or of another
        /// type.
        /// </summary>
        ApplicationSettings applicationSettings = Application.Current.Resources["ApplicationSettings"] as ApplicationSettings;
        Size oldCanvasSize;
        double sessionDataGridHeight;
        double videoGridHeight;
        double leftHandColumnWidth;
        public GraphMapSessionVideo()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Chaining to the parameterless constructor runs InitializeComponent first, so the grids
        /// exist before they are sized.
        /// </summary>
        public GraphMapSessionVideo(Size canvasSize) : this()
        {
            SetInitialSize(canvasSize);
        }

        private void GridSplitter_DragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
        {
            // ToList is needed because ForEach is a List method and Where returns a sequence.
            applicationSettings.ChildWindows.Where(w => !(w.Parent is WrapPanel)).ToList().ForEach(w => w.Visibility = Visibility.Hidden);
        }

        private void GridSplitter_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            applicationSettings.ChildWindows.ForEach(w => w.Visibility = Visibility.Visible);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            
        }

        public void SetInitialSize(Size canvasSize)
        {
            if (!(Application.Current.Resources["GraphMapSessionVideoSettings"] is GraphMapSessionVideoSettings graphMapSessionVideoSettings))
                return;

            // ApplicationSettingsBase.Upgrade copies previous-version values once; the flag is
            // then cleared for this store.
            if (graphMapSessionVideoSettings.CallUpgrade)
            {
                graphMapSessionVideoSettings.Upgrade();
                graphMapSessionVideoSettings.CallUpgrade = false;
            }

            if (graphMapSessionVideoSettings.Saved)
            {
                // Only Size.Empty, whose dimensions are negative infinity, is replaced by the
                // canvas; the default "0,0" value does not equal it and is kept.
                oldCanvasSize = graphMapSessionVideoSettings.OldCanvasSize.Equals(Size.Empty) ? canvasSize : graphMapSessionVideoSettings.OldCanvasSize;
                // Saved sizes are applied unscaled, so a 300-pixel column stays 300 on a larger
                // canvas.
                MainGrid.ColumnDefinitions[0].Width = new GridLength(graphMapSessionVideoSettings.LeftHandColumnWidth);
                LeftHandGrid.RowDefinitions[0].Height = new GridLength(graphMapSessionVideoSettings.SessionDataGridHeight);
                RightHandGrid.RowDefinitions[0].Height = new GridLength(graphMapSessionVideoSettings.VideoGridHeight);
            }
            else
            {
                // With nothing saved, the column is a quarter of the width and each row half the
                // height, with no minimum. For example, a 1200x800 canvas gives a column of 300
                // and rows of 400.
                MainGrid.ColumnDefinitions[0].Width = new GridLength(canvasSize.Width * 0.25);
                LeftHandGrid.RowDefinitions[0].Height = new GridLength(canvasSize.Height * 0.5);
                RightHandGrid.RowDefinitions[0].Height = new GridLength(canvasSize.Height * 0.5);
            }          
        }

        public void SaveGridSettings(Size canvasSize)
        {
            if (!(Application.Current.Resources["GraphMapSessionVideoSettings"] is GraphMapSessionVideoSettings graphMapSessionVideoSettings))
                return;

            // Rendered ActualWidth and ActualHeight are stored, so the next load restores exactly
            // what was on screen.
            graphMapSessionVideoSettings.LeftHandColumnWidth = MainGrid.ColumnDefinitions[0].ActualWidth;
            graphMapSessionVideoSettings.SessionDataGridHeight = LeftHandGrid.RowDefinitions[0].ActualHeight;
            graphMapSessionVideoSettings.VideoGridHeight = RightHandGrid.RowDefinitions[0].ActualHeight;
            graphMapSessionVideoSettings.OldCanvasSize = canvasSize;
            graphMapSessionVideoSettings.Saved = true;
            graphMapSessionVideoSettings.Save();
        }

        /// <summary>
        /// Left empty, so canvas resizes do not change the pane sizes.
        /// </summary>
        public void PrepareForResize(Size canvasSize)
        {
        }

        public void UpdateAfterResize(Size canvasSize)
        {
        }

        public void RestoreDefaultLayout(Size canvasSize)
        {
            if (!(Application.Current.Resources["GraphMapSessionVideoSettings"] is GraphMapSessionVideoSettings graphMapSessionVideoSettings))
                return;

            // Reset returns Saved to its default of false, so SetInitialSize takes the
            // fraction-based branch. Clearing CallUpgrade keeps Upgrade from restoring the old
            // sizes.
            graphMapSessionVideoSettings.Reset();
            graphMapSessionVideoSettings.CallUpgrade = false;
            SetInitialSize(canvasSize);
        }


    }
}
