using System.Windows;

namespace CircuitTools.Layouts {
    /// <summary>
    /// Interface used when the layout control handles the resizing of
    /// child controls itself e.g. VidGraph control
    /// </summary>
    internal interface ILayout {
        void SetInitialSize(Size CanvasSize);
        void SaveGridSettings(Size CanvasSize);
        /// <summary>
        /// VidGraph's UpdateAfterResize scales from the size recorded here, so call
        /// PrepareForResize before UpdateAfterResize.
        /// </summary>
        void PrepareForResize(Size CanvasSize);
        void UpdateAfterResize(Size CanvasSize);
        void RestoreDefaultLayout(Size CanvasSize);
    }
}
