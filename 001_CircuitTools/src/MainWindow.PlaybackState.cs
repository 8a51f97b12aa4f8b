/*
 * Supplies the main window with five shared toolbar images, a PlaybackState dependency property
 * that starts as Stopped, and a nested POINT struct holding two integer coordinates.
 */
#region Using Directives
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.ComponentModel;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.XPath;

using Fluent;

using Melmevo.Maths;
using Melmevo.Core;
using Melmevo.Utilities;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.TrackDatabaseControls;
using Melmevo.DataTypes;
using Melmevo.LapTiming;
using Melmevo.Licensing;
using Melmevo.WPF.Utilities;

#endregion Using Directives

namespace CircuitTools
{
    #region MainWindow
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : RibbonWindow, INotifyPropertyChanged, IDisposable
    {
        #region Images
        /// <summary>
        /// The images are static readonly, so each one is created once when the class is first
        /// initialized and is then shared by every window instance.
        /// </summary>
        private static readonly ImageSource stopImageSource = new BitmapImage(new Uri("../images/Stop.png", UriKind.Relative));
        private static readonly ImageSource stopGoToLastStopImageSource = new BitmapImage(new Uri("../images/StopGoToLastStop.png", UriKind.Relative));
        private static readonly ImageSource stopGoToStartImageSource = new BitmapImage(new Uri("../images/StopGoToStart.png", UriKind.Relative));
        private static readonly ImageSource playImageSource = new BitmapImage(new Uri("../images/Play.png", UriKind.Relative));
        private static readonly ImageSource pauseImageSource = new BitmapImage(new Uri("../images/Pause.png", UriKind.Relative));
        #endregion

        #region Properties

        /// <summary>
        /// With FrameworkPropertyMetadataOptions.None, a change to PlaybackState does not
        /// invalidate measure, arrange or render, and bindings to it are not two-way by default.
        /// </summary>
        public static readonly DependencyProperty PlaybackStateProperty =
            DependencyProperty.Register("PlaybackState", typeof(PlaybackStates),
            typeof(MainWindow), new FrameworkPropertyMetadata(PlaybackStates.Stopped, FrameworkPropertyMetadataOptions.None));

        #endregion

        #region POINT
        /// <summary>
        /// Structs default to sequential layout, so declaring x before y fixes the field order in
        /// memory.
        /// </summary>
        public struct POINT
        {
            /// <summary>
            /// A struct constructor must assign every field before it returns, which is why both x
            /// and y are set here.
            /// </summary>
            public POINT(int x, int y)
            {
                this.x = x;
                this.y = y;
            }

            /// <summary>
            /// The x coordinate.
            /// </summary>
            public int x;

            /// <summary>
            /// The y coordinate.
            /// </summary>
            public int y;
        }
        #endregion POINT
    }
    #endregion
}
