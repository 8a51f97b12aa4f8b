/*
 * Keeps the top row of a two-row grid at the same share of canvas height across resizes, and
 * stores that height with the canvas size in the VidGraphSettings application resource.
 * SetInitialSize restores a saved height, scaled to the current canvas, or falls back to 62.5% of
 * canvas height. A resize needs PrepareForResize first, which records the canvas size and row
 * height and hides the splitter, and then UpdateAfterResize, which rescales the row and shows the
 * splitter again.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace CircuitTools.Layouts {
    /// <summary>
    /// Interaction logic for VidGraph.xaml
    /// </summary>
    public partial class VidGraph : UserControl, ILayout {
        /// <summary>
        /// State shared between PrepareForResize or SetInitialSize and the later UpdateAfterResize.
        /// </summary>
        Size OldCanvasSize;
        double MainGridRowHeight;
        ApplicationSettings ApplicationSettings = (ApplicationSettings)Application.Current.Resources["ApplicationSettings"];

        public VidGraph() {
            InitializeComponent();
        }

        public VidGraph(System.Windows.Size CanvasSize) {
            InitializeComponent();
            SetInitialSize(CanvasSize);
        }

        private void GridSplitter_DragStarted(object sender, DragStartedEventArgs e) {
            foreach (ChildWindow w in ApplicationSettings.ChildWindows) {
                // Child windows hosted in a WrapPanel stay visible during the drag.
                if (!(w.Parent is WrapPanel)) {
                    w.Visibility = Visibility.Hidden;
                }
            }
        }

        private void GridSplitter_DragCompleted(object sender, DragCompletedEventArgs e) {
            foreach (ChildWindow w in ApplicationSettings.ChildWindows) {
                // Every child window is made visible, including any that were hidden before the
                // drag started.
                w.Visibility = Visibility.Visible;
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e) {
        }

        #region ILayout Members

        public void SetInitialSize(Size CanvasSize) {
            VidGraphSettings vidgraphSettings = (VidGraphSettings)Application.Current.Resources["VidGraphSettings"];
            if (vidgraphSettings.CallUpgrade) {
                vidgraphSettings.Upgrade();
                vidgraphSettings.CallUpgrade = false;
            }
            if (vidgraphSettings.Saved) {
                // A saved size with zero width or height falls back to the current canvas size, so
                // UpdateAfterResize keeps the saved row height unchanged.
                OldCanvasSize = vidgraphSettings.OldCanvasSize.Width != 0 && vidgraphSettings.OldCanvasSize.Height != 0 ? new Size(vidgraphSettings.OldCanvasSize.Width, vidgraphSettings.OldCanvasSize.Height) : new Size(CanvasSize.Width, CanvasSize.Height);
                MainGridRowHeight = vidgraphSettings.GridRowHeight;
                // For example, a saved height of 300 at an old canvas height of 600 becomes 400 on
                // an 800 high canvas.
                UpdateAfterResize(CanvasSize);
            } else {
                //Nothing saved so select sensible defaults
                mainGrid.RowDefinitions[0].Height = new GridLength(CanvasSize.Height * 0.625);
            }
        }

        public void SaveGridSettings(Size CanvasSize) {
            VidGraphSettings vidgraphSettings = (VidGraphSettings)Application.Current.Resources["VidGraphSettings"];
            vidgraphSettings.GridRowHeight = mainGrid.RowDefinitions[0].ActualHeight;
            vidgraphSettings.OldCanvasSize = new Size(CanvasSize.Width, CanvasSize.Height);
            vidgraphSettings.Saved = true;
            vidgraphSettings.Save();
        }

        public void PrepareForResize(Size CanvasSize) {
            OldCanvasSize = CanvasSize;
            // Reads the set height, whereas SaveGridSettings stores the rendered ActualHeight.
            MainGridRowHeight = mainGrid.RowDefinitions[0].Height.Value;
            ShowHideGridLines(Visibility.Hidden);
        }

        public void UpdateAfterResize(Size CanvasSize) {
            // For example, 250 / 500 * 700 gives 350.
            MainGridRowHeight = (MainGridRowHeight / OldCanvasSize.Height) * CanvasSize.Height;

            mainGrid.RowDefinitions[0].Height = new GridLength(MainGridRowHeight);

            ShowHideGridLines(Visibility.Visible);
        }

        public void RestoreDefaultLayout(Size CanvasSize) {
            VidGraphSettings vidgraphSettings = (VidGraphSettings)Application.Current.Resources["VidGraphSettings"];
            vidgraphSettings.Reset();
            // Clearing the flag stops SetInitialSize from calling Upgrade straight after the
            // reset.
            vidgraphSettings.CallUpgrade = false;
            SetInitialSize(CanvasSize);
        }

        private void ShowHideGridLines(Visibility v) {
            gs1.Visibility = v;
        }
        #endregion
    }
}
