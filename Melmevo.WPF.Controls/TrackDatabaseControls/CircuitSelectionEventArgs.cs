using System;

namespace Melmevo.TrackDatabaseControls
{
    /// <summary>
    /// The circuit the user picked from the track database control.
    /// </summary>
    public class CircuitSelectionEventArgs : EventArgs
    {
        public CircuitSelectionEventArgs(Circuit circuit)
        {
            this.Circuit = circuit;
        }

        public Circuit Circuit { get; }
    }
}
