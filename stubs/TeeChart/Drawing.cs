// Stand-in for Steema TeeChart for .NET, not served by any package registry; computes axis ranges, zoom/pan,
// pixel/value conversion, series statistics, cursor and export; drawing is plain.
using System.Drawing;

namespace Steema.TeeChart.Drawing
{
    /// <summary>
    /// The surface a chart is being drawn on.
    /// </summary>
    public class Graphics3D
    {
        internal Graphics3D(Graphics graphics)
        {
            this.Graphics = graphics;
        }

        internal Graphics Graphics { get; }

        /// <summary>
        /// Limits the drawing that follows to a rectangle given by its edges.
        /// </summary>
        public void ClipRectangle(int left, int top, int right, int bottom)
        {
            this.Graphics.SetClip(Rectangle.FromLTRB(left, top, right, bottom));
        }

        /// <summary>
        /// Removes the limit set by ClipRectangle.
        /// </summary>
        public void ClearClipRegions()
        {
            this.Graphics.ResetClip();
        }
    }
}
