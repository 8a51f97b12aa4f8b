/*
 * Provides an abstract WPF user control that serves as the base for the application's child
 * windows. It exposes a title, a close flag and a background brush, and raises change
 * notifications for each. The constructor needs a ribbon tab. It adds a resize-pane button that
 * forwards clicks to the main window, and registers the new window in the shared application
 * settings. Subclasses supply the session-data, run, file-name and graph-cursor hooks. Helpers
 * build 16x16 image buttons from pack URIs. A multi-value converter hides content when either of
 * two size values is missing or under 100.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Melmevo.WPF.Utilities;
using Melmevo.WPF.Controls;
using Melmevo.DataSource;
using Melmevo.DataTypes;
using System.Diagnostics;
using Melmevo.Utilities;
using Melmevo.Utilities.Win;
using System.Windows;
using Melmevo.TrackDatabaseControls;
using System.Printing;
using Fluent;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.CompilerServices;

namespace CircuitTools
{
    /// <summary>
    /// Interaction logic for ChildWindow.xaml
    /// </summary>
    public abstract partial class ChildWindow : UserControl, INotifyPropertyChanged, ISessionDataChanged
    {
        /// <summary>
        /// Starts empty, so any non-empty first assignment to Title raises a change notification.
        /// </summary>
        string title = string.Empty;
        private bool canClose = false;
        System.Windows.Media.Brush backgroundColour = System.Windows.Media.Brushes.White;

        protected System.Windows.UIElement ChildContent;

        /// <summary>
        /// The setter raises PropertyChanged only when the value actually changes, and the string
        /// it passes must match the property name for bindings to update.
        /// </summary>
        public bool CanClose
        {
            get { return canClose; }
            set
            {
                if (canClose != value)
                {
                    canClose = value;
                    OnPropertyChanged("CanClose");
                }
            }
        }
        public string Title
        {
            get { return title; }
            set
            {
                if (title != value)
                {
                    title = value;
                    OnPropertyChanged("Title");
                }
            }
        }
        /// <summary>
        /// Brush does not overload equality, so this compares references: assigning a different
        /// brush instance with the same colour still raises a change.
        /// </summary>
        public System.Windows.Media.Brush BackgroundColour
        {
            get { return backgroundColour; }
            set
            {
                if (backgroundColour != value)
                {
                    backgroundColour = value;
                    OnPropertyChanged("BackgroundColour");
                }
            }
        }
        /// <summary>
        /// Raised through GraphCursorMoved so that listeners, such as other windows, can follow the
        /// cursor position.
        /// </summary>
        public event EventHandler<MoveGraphCursorEventArgs> MoveGraphCursor;
        /// <summary>
        /// Virtual so that a derived window can override it with its own event.
        /// </summary>
        public virtual event EventHandler ChildWindowMouseDown;

        public readonly RibbonTabItem Ribbon;

        /// <summary>
        /// Looked up in the application resources when the instance is created. The cast throws if
        /// the resource exists but has another type.
        /// </summary>
        protected ApplicationSettings AppSettings = (ApplicationSettings)Application.Current.Resources["ApplicationSettings"];

        public ChildWindow(RibbonTabItem ribbon)
        {
            // Debug.Assert only runs in debug builds, so release builds accept a null ribbon here.
            Debug.Assert(ribbon != null, "Ribbon cannot be null");

            // Must run before ButtonPanel is used, because ButtonPanel is created from the XAML.
            InitializeComponent();
            this.Ribbon = ribbon;

            System.Windows.Controls.Button resizePane = CreateButton("resizePane", "ResizePane", "TrackWindow");
            // The main window is cast at click time, so this click fails if the main window is not
            // a MainWindow.
            resizePane.Click += (a, b) => ((MainWindow)Application.Current.MainWindow).ResizePaneButtonOnClick(a, b);
            ButtonPanel.Children.Add(resizePane);

            ApplicationSettings applicationSettings = (ApplicationSettings)Application.Current.Resources["ApplicationSettings"];
            // Adds this instance to the settings' ChildWindows collection, so every constructed
            // child window appears there.
            applicationSettings.ChildWindows.Add(this);
        }

        private void root_PreviewMouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
        }

        private void root_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
        }

        private void Close_Click(object sender, System.Windows.RoutedEventArgs e)
        {
        }

        public void GraphCursorMoved(MoveGraphCursorEventArgs e)
        {
            // The null check lets the call do nothing when there are no subscribers. The event is
            // raised with this window as the sender.
            if (MoveGraphCursor != null)
                MoveGraphCursor(this, e);
        }

        private void root_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
        }

        /// <summary>
        /// Prints the current contents of the window.
        /// </summary>        
        public virtual void Print(bool all)
        {

        }

        /// <summary>
        /// Exports the current contents of the window.
        /// </summary>
        public virtual void Export(bool all)
        {
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected System.Windows.Controls.Primitives.RepeatButton CreateRepeatButton(string imageName, string resourceName, System.Windows.Thickness imageMargin = new System.Windows.Thickness(), bool isEnabled = true)
        {
            // The method returns null when the "Constants" resource is missing or has the wrong
            // type, so callers must check the result.
            Constants constants = Application.Current.Resources["Constants"] as Constants;
            if (constants == null)
                return null;

            System.Windows.Controls.Image image = new System.Windows.Controls.Image
            {
                Width = 16,
                Height = 16,
                Source = new BitmapImage(new Uri(string.Format(@"pack://application:,,,/ChildWindow/TrackWindow/Images/{0}.PNG", imageName))),
            };

            // The margin is applied only when it differs from the all-zero default, so an explicit
            // zero margin leaves the image margin untouched.
            if (imageMargin != default(System.Windows.Thickness))
            {
                image.Margin = imageMargin;
            }

            // Name is set to the resource key, so the key must be a valid WPF element name or the
            // assignment throws.
            return new System.Windows.Controls.Primitives.RepeatButton
            {
                ToolTip = (string)Application.Current.Resources[resourceName],
                Content = image,
                Interval = constants.RepeatButtonInterval,
                Delay = constants.RepeatButtonDelay,
                IsEnabled = isEnabled,
                Name = resourceName,
            };
        }

        protected System.Windows.Controls.Button CreateButton(string imageName, string resourceName, string className)
        {
            // For example, CreateButton("zoomIn", "ZoomIn", "GraphWindow") loads
            // /ChildWindow/GraphWindow/Images/zoomIn.PNG and takes its tooltip from the "ZoomIn"
            // resource.
            System.Windows.Controls.Image image = new System.Windows.Controls.Image()
            {
                Source = new BitmapImage(new Uri(string.Format(@"pack://application:,,,/ChildWindow/{0}/Images/{1}.PNG", className, imageName))),
                Height = 16,
                Width = 16,
                Stretch = System.Windows.Media.Stretch.Uniform
            };

            return new System.Windows.Controls.Button
            {
                ToolTip = (string)Application.Current.Resources[resourceName],
                Content = image,
            };
        }
        /// <summary>
        /// Raise the PropertyChanged event.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        protected void OnPropertyChanged([CallerMemberName]string propertyName = null, bool beginInvoke = false)
        {
            // CallerMemberName fills in the calling property's name. beginInvoke is passed through
            // to the Raise extension.
            PropertyChanged.Raise(this, propertyName, beginInvoke);
        }

        /// <summary>
        /// Raise the INPC from here to Make Code analysis stop complaining
        /// </summary>
        protected void OnPropertyChangedUI([CallerMemberName]string propertyName = null, InvokeMode invokeMode = InvokeMode.BeginInvoke)
        {
            // By default the event is raised on the UI thread through BeginInvoke, which is
            // asynchronous.
            PropertyChanged.RaiseOnUI(this, propertyName, invokeMode);
        }

        protected void ClearPropertyChanged()
        {
            // Removes every subscriber, so bindings stop receiving notifications from this window.
            PropertyChanged = null;
        }

        /// <summary>
        /// Each subclass decides how to redraw for the new sessions. updateAll and the split index
        /// range are forwarded as received.
        /// </summary>
        public abstract void SessionDataChanged(List<SessionDataInformation> newSessionInfos, bool updateAll, Range<int> showSplitIndexRange);

        public abstract void NoRunsDisplaying();

        public abstract void FileNameChanged(FileNameChangedEventArgs e);
        public abstract void GraphCursorChanged(DataInUse data, bool scrubbing);
    }

    /// <summary>
    /// Expects two numeric values, each a double or null.
    /// </summary>
    internal class WindowsFormsHostVisibilityConverter : System.Windows.Data.IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            System.Windows.Visibility visibility = System.Windows.Visibility.Visible;
            // Either value being null hides the content. Otherwise, values 250 and 80 give Hidden,
            // while 100 and 100 give Visible because the test is strictly less than 100.
            if (values[0] == null || values[1] == null)
                visibility = System.Windows.Visibility.Hidden;
            else
                if
                ((double)values[0] < 100 || (double)values[1] < 100)
                visibility = System.Windows.Visibility.Hidden;
            return visibility;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            // Conversion back is not supported, so any binding that uses this converter must be
            // one-way.
            throw new NotImplementedException();
        }
    }
}
