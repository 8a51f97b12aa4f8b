using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Gst;

namespace Melmevo.WPF.Video
{
    /// <summary>
    /// Represents a screen that shows the video of the <see cref="VideoChannel"/> bound to it, through a video sink of the
    /// channel's <see cref="VideoMode"/>.
    /// </summary>
    /// <remarks>
    /// The media framework in use decodes no frames: the screen shows a black picture with, over it, the name of the file
    /// and the position the channel is at, and the text the channel overlays on its video.
    /// </remarks>
    public class VideoScreen : UserControl
    {
        /// <summary>
        /// The format of the positions shown.
        /// </summary>
        private const string positionFormat = @"hh\:mm\:ss\.ff";

        /// <summary>
        /// Shows the file name and the position.
        /// </summary>
        private readonly TextBlock statusText;

        /// <summary>
        /// Shows the text overlaid on the video.
        /// </summary>
        private readonly TextBlock overlayText;

        /// <summary>
        /// Refreshes the screen while a channel is bound.
        /// </summary>
        private readonly DispatcherTimer refreshTimer;

        /// <summary>
        /// The channel shown.
        /// </summary>
        private VideoChannel videoChannel;

        /// <summary>
        /// The video sink given to the channel.
        /// </summary>
        private Element videoSink;

        /// <summary>
        /// The video mode of <see cref="videoSink"/>.
        /// </summary>
        private VideoMode videoSinkMode;

        /// <summary>
        /// The font description applied to <see cref="overlayText"/>.
        /// </summary>
        private string overlayFont;

        /// <summary>
        /// Creates a new instance of the <see cref="VideoScreen"/> class.
        /// </summary>
        public VideoScreen()
        {
            this.statusText = new TextBlock
            {
                Foreground = Brushes.White,
                Margin = new Thickness(6),
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Top,
                TextTrimming = TextTrimming.CharacterEllipsis
            };
            this.overlayText = new TextBlock { Foreground = Brushes.White, Margin = new Thickness(10) };
            Grid picture = new Grid { Background = Brushes.Black, ClipToBounds = true };
            picture.Children.Add(this.statusText);
            picture.Children.Add(this.overlayText);
            this.Content = picture;

            // Render priority and a 100 ms interval refresh the text ten times a second while a
            // channel is bound. The timer runs on this control's dispatcher, so Tick may touch the
            // TextBlocks.
            this.refreshTimer = new DispatcherTimer(DispatcherPriority.Render, this.Dispatcher) { Interval = TimeSpan.FromMilliseconds(100) };
            this.refreshTimer.Tick += (s, e) => this.Refresh();
        }

        /// <summary>
        /// Gets the video channel shown on this screen, or null when none is.
        /// </summary>
        public VideoChannel VideoChannel => this.videoChannel;

        /// <summary>
        /// Shows the video of a channel on this screen.
        /// </summary>
        /// <param name="channel">The channel to show, or null to release the screen.</param>
        /// <returns>The video sink to plug into the channel's pipeline (a new one when the channel or its video mode has
        /// changed), or null when the screen is released.</returns>
        internal Element DisplayVideoChannel(VideoChannel channel)
        {
            // A null channel or Auto mode resolves to VideoPlayer.VideoMode, so the sink is
            // compared and made by the resolved mode, never by Auto itself.
            VideoMode mode = channel?.VideoMode ?? VideoMode.Auto;
            if (mode == VideoMode.Auto)
            {
                mode = VideoPlayer.VideoMode;
            }

            // A new sink is made only when the channel or the resolved mode changes. Binding the
            // same channel again in the same mode returns the sink made before. Null always drops
            // the sink.
            if (channel == null || channel != this.videoChannel || mode != this.videoSinkMode)
            {
                this.videoSink?.Dispose();
                // GStreamer gives null when no factory of that name is installed, so the returned
                // sink may be null for a bound channel.
                this.videoSink = channel == null ? null : ElementFactory.Make(GetSinkName(mode));
                this.videoSinkMode = mode;
            }

            // This is set before Expose so that the posted refresh shows the new channel, or
            // clears the screen for null.
            this.videoChannel = channel;
            if (channel == null)
            {
                this.refreshTimer.Stop();
            }
            else
            {
                this.refreshTimer.Start();
            }

            // This repaints at once instead of waiting up to one tick; it also clears the screen
            // after the timer has stopped.
            this.Expose();
            return this.videoSink;
        }

        /// <summary>
        /// Repaints the screen with the current picture of the channel; may be called from any thread.
        /// </summary>
        public void Expose()
        {
            // BeginInvoke returns without waiting, so a caller off the UI thread never blocks on
            // it. Refresh itself always runs on the UI thread.
            this.Dispatcher.BeginInvoke(new Action(this.Refresh));
        }

        /// <summary>
        /// Gets the factory name of the video sink that renders in a video mode.
        /// </summary>
        /// <param name="mode">The video mode.</param>
        /// <returns>The factory name.</returns>
        private static string GetSinkName(VideoMode mode)
        {
            // Any other mode, Auto included, gets autovideosink.
            switch (mode)
            {
                case VideoMode.Direct3D:
                    return "d3dvideosink";
                case VideoMode.DirectX:
                    return "dshowvideosink";
                case VideoMode.OpenGL:
                    return "glimagesink";
                default:
                    return "autovideosink";
            }
        }

        /// <summary>
        /// Shows the file at the channel's position, the position, and the overlaid text of the channel.
        /// </summary>
        private void Refresh()
        {
            // The field is read once, so the whole refresh works on one channel.
            VideoChannel channel = this.videoChannel;
            string[] files = channel?.FileNames.ToArray() ?? new string[0];
            if (files.Length == 0)
            {
                this.statusText.Text = string.Empty;
                this.overlayText.Visibility = Visibility.Collapsed;
                return;
            }

            double position = channel.Position;
            double[] starts = channel.FilePositions.ToArray();
            // This picks the last file whose start is at or before the position, checking only
            // indexes present in both lists. Starts {0, 60, 125} and position 90 give file 1. When
            // none matches, LastOrDefault gives 0, the first file.
            int file = Enumerable.Range(0, Math.Min(files.Length, starts.Length)).LastOrDefault(i => starts[i] <= position);
            // TimeSpan.FromSeconds throws on NaN, so Position and Duration must be numbers. hh
            // shows only hours within a day. 3725.5 s shows as "01:02:05.50".
            this.statusText.Text = $"{Path.GetFileName(files[file])}   {TimeSpan.FromSeconds(position).ToString(positionFormat)}"
                + $" / {TimeSpan.FromSeconds(channel.Duration).ToString(positionFormat)}";

            this.overlayText.Visibility = channel.IsTextOverlayEnabled ? Visibility.Visible : Visibility.Collapsed;
            this.overlayText.Text = channel.TextOverlayText;
            this.overlayText.HorizontalAlignment = channel.TextOverlayHorizontalAlignment;
            this.overlayText.VerticalAlignment = channel.TextOverlayVerticalAlignment;
            // The font is parsed only when the description changes, not on every tick.
            if (channel.TextOverlayFont != this.overlayFont)
            {
                this.SetOverlayFont(channel.TextOverlayFont);
            }
        }

        /// <summary>
        /// Applies a Pango font description ("family size", the size in points) to the overlaid text.
        /// </summary>
        /// <param name="font">The font description.</param>
        private void SetOverlayFont(string font)
        {
            this.overlayFont = font;
            // The size is the text after the last space. With no space (-1), a leading space (0),
            // or an unreadable size, the font stays as it was. The description is still recorded,
            // so it is not parsed again each tick.
            int sizeStart = font?.LastIndexOf(' ') ?? -1;
            if (sizeStart > 0 && double.TryParse(font.Substring(sizeStart + 1), NumberStyles.Float, CultureInfo.InvariantCulture, out double points))
            {
                this.overlayText.FontFamily = new FontFamily(font.Substring(0, sizeStart));
                // Points are converted to WPF units of 1/96 inch. "Arial 12" gives 16.
                this.overlayText.FontSize = points * 96 / 72;
            }
        }
    }
}
