using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Melmevo.WPF.Controls
{
    /// <summary>
    /// A video wall: lays its visible children out as equal tiles of the video aspect ratio (4:3), in as many columns as
    /// make the tiles largest, row by row in the order the children were added, the whole wall centred.
    /// </summary>
    public class AspectGrid : Panel
    {
        /// <summary>
        /// Width over height of a tile.
        /// </summary>
        private const double AspectRatio = 4.0 / 3.0;

        protected override Size MeasureOverride(Size availableSize)
        {
            Size tile = this.GetTileSize(availableSize, out int columns, out int rows);
            foreach (UIElement child in this.InternalChildren)
            {
                child.Measure(tile);
            }

            return new Size(tile.Width * columns, tile.Height * rows);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            Size tile = this.GetTileSize(finalSize, out int columns, out int rows);
            double left = (finalSize.Width - tile.Width * columns) / 2;
            double top = (finalSize.Height - tile.Height * rows) / 2;
            int index = 0;
            foreach (UIElement child in this.InternalChildren)
            {
                if (child.Visibility != Visibility.Collapsed)
                {
                    child.Arrange(new Rect(left + tile.Width * (index % columns), top + tile.Height * (index / columns), tile.Width, tile.Height));
                    index++;
                }
            }

            return finalSize;
        }

        /// <summary>
        /// The largest tile that lets every visible child fit in the size, and the columns and rows that give it.
        /// </summary>
        private Size GetTileSize(Size size, out int columns, out int rows)
        {
            int count = this.InternalChildren.Cast<UIElement>().Count(c => c.Visibility != Visibility.Collapsed);
            columns = Math.Max(count, 1);
            rows = count == 0 ? 0 : 1;
            double bestWidth = 0;
            for (int c = 1; c <= count; c++)
            {
                int r = (count + c - 1) / c;
                double width = Math.Min(size.Width / c, size.Height / r * AspectRatio);
                if (width > bestWidth)
                {
                    bestWidth = width;
                    columns = c;
                    rows = r;
                }
            }

            if (double.IsInfinity(bestWidth))
            {
                bestWidth = 0;
            }

            return new Size(bestWidth, bestWidth / AspectRatio);
        }
    }
}
