using System;
using Gst;

namespace Melmevo.WPF.Video
{
    /// <summary>
    /// Represents the method that handles the state changes of a <see cref="VideoPlayer"/> or a <see cref="VideoChannel"/>.
    /// </summary>
    /// <param name="sender">The event sender.</param>
    /// <param name="e">The event data.</param>
    public delegate void StateChangedEventHandler(object sender, StateEventArgs e);

    /// <summary>
    /// Holds the data of a state change.
    /// </summary>
    public class StateEventArgs : EventArgs
    {
        /// <summary>
        /// Represents a state change whose new state is not given.
        /// </summary>
        public static new readonly StateEventArgs Empty = new StateEventArgs();

        /// <summary>
        /// Creates a new instance of the <see cref="StateEventArgs"/> class, without a state.
        /// </summary>
        public StateEventArgs()
        {
        }

        /// <summary>
        /// Creates a new instance of the <see cref="StateEventArgs"/> class.
        /// </summary>
        /// <param name="state">The new state.</param>
        public StateEventArgs(State state)
        {
            // The parameterless constructor and the shared Empty instance leave State at the
            // enum's default value, so handlers cannot tell "no state given" from that value.
            // Empty has a settable State, so writing to it changes it for every user.
            this.State = state;
        }

        /// <summary>
        /// Gets or sets the new state.
        /// </summary>
        public State State { get; set; }
    }
}
