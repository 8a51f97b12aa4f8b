using System;

namespace CircuitTools
{
    /// <summary>
    /// An event args class for the CursorPositionChanged event.
    /// </summary>
    public class CursorMovedEventArgs : EventArgs
    {
        /// <summary>
        /// Both fields are readonly, so no handler receiving these args can alter the position or
        /// the scrubbing flag.
        /// </summary>
        public readonly double CursorPosition;
        public readonly bool Scrubbing;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="CursorPosition">Where the new position of the cursor should appear.</param>
        /// <param name="Scrubbing">If the cursor has been moved when scrubbing is active.</param>
        public CursorMovedEventArgs(double CursorPosition, bool Scrubbing)
        {
            this.CursorPosition = CursorPosition;
            this.Scrubbing = Scrubbing;
        }
    }
}
