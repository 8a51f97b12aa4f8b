using System;
using System.Collections.Generic;

namespace CircuitTools
{
    /// <summary>
    /// An event args class for the ChannelsUpdated event: channels are shown or hidden.
    /// </summary>
    public class ChannelsDataChangedEventArgs : EventArgs
    {
        /// <summary>
        /// The channels shown or hidden.
        /// </summary>
        public readonly string[] Channels;

        /// <summary>
        /// True when the channels are shown, false when they are hidden.
        /// </summary>
        public readonly bool Show;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="channels">The channels shown or hidden.</param>
        /// <param name="show">True when the channels are shown.</param>
        public ChannelsDataChangedEventArgs(string[] channels, bool show)
        {
            // The caller's array is stored, not copied. Readonly only stops reassignment, so later
            // changes to the array's elements are visible to handlers.
            Channels = channels;
            Show = show;
        }
    }

    /// <summary>
    /// An event args class for the ChannelsDataChanged event: channels are shown or hidden for the given laps.
    /// </summary>
    public class ChannelsDataChangedExtraEventArgs : ChannelsDataChangedEventArgs
    {
        /// <summary>
        /// The laps the channels are drawn for.
        /// </summary>
        public readonly List<SessionDataInformation> Info;

        /// <summary>
        /// True when the laps are being cleared.
        /// </summary>
        public readonly bool IsClearing;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="info">The laps the channels are drawn for.</param>
        /// <param name="channels">The channels shown or hidden.</param>
        /// <param name="show">True when the channels are shown.</param>
        /// <param name="isClearing">True when the laps are being cleared.</param>
        public ChannelsDataChangedExtraEventArgs(List<SessionDataInformation> info, string[] channels, bool show, bool isClearing)
            : base(channels, show)
        {
            // The list is stored as given, and handlers see any later changes the caller makes to
            // it.
            Info = info;
            IsClearing = isClearing;
        }
    }
}
