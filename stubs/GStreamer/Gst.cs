// Stand-in for gstreamer-sharp (Gst; not served by any package registry): a media engine that decodes nothing.
// Elements hold their properties and bins their children; a pipeline keeps the clock of its timeline (the "start"
// and "duration" of the GNonLin sources in it): its state changes, seeks and end of stream are posted on its bus
// (delivered by the running GLib.MainLoop), and its position advances with wall-clock time while it plays.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using GLib;

namespace Gst
{
    /// <summary>
    /// The states of an element, from stopped to playing.
    /// </summary>
    public enum State
    {
        /// <summary>No resources held.</summary>
        Null = 1,

        /// <summary>Ready to go to paused; the position is back at the start.</summary>
        Ready = 2,

        /// <summary>Prerolled and showing the current frame; the clock is stopped.</summary>
        Paused = 3,

        /// <summary>The clock runs.</summary>
        Playing = 4
    }

    /// <summary>
    /// The result of a state change.
    /// </summary>
    public enum StateChangeReturn
    {
        /// <summary>The state has changed.</summary>
        Success = 1,

        /// <summary>The state changes later; the bus then posts StateChanged and AsyncDone.</summary>
        Async = 2
    }

    /// <summary>
    /// The format of positions and durations.
    /// </summary>
    public enum Format
    {
        /// <summary>Nanoseconds.</summary>
        Time = 3
    }

    /// <summary>
    /// How a seek sets a position.
    /// </summary>
    public enum SeekType
    {
        /// <summary>The position is left as it is.</summary>
        None = 0,

        /// <summary>The position is set to the given value.</summary>
        Set = 1
    }

    /// <summary>
    /// Options of a seek.
    /// </summary>
    [Flags]
    public enum SeekFlags
    {
        /// <summary>No option.</summary>
        None = 0,

        /// <summary>Drop what is queued; the pipeline prerolls again and posts AsyncDone.</summary>
        Flush = 1,

        /// <summary>Seek to the exact position.</summary>
        Accurate = 2,

        /// <summary>Seek to the nearest key frame.</summary>
        KeyUnit = 4,

        /// <summary>Frames may be skipped when playing fast.</summary>
        Skip = 16,

        /// <summary>Same as <see cref="Skip"/>.</summary>
        Trickmode = Skip
    }

    /// <summary>
    /// The kinds of bus message.
    /// </summary>
    public enum MessageType
    {
        /// <summary>The end of the stream has been reached.</summary>
        Eos = 1,

        /// <summary>The pipeline has changed state.</summary>
        StateChanged = 64,

        /// <summary>An asynchronous state change or a flushing seek has finished.</summary>
        AsyncDone = 2097152
    }

    /// <summary>
    /// Sets up and shuts down the media framework.
    /// </summary>
    public static class Application
    {
        /// <summary>
        /// Initialises the framework, taking out of <paramref name="argv"/> the options meant for it ("--gst-...").
        /// </summary>
        /// <param name="argv">The command-line arguments.</param>
        public static void InitCheck(ref string[] argv)
        {
            argv = argv.Where(a => !a.StartsWith("--gst-", StringComparison.Ordinal)).ToArray();
        }

        /// <summary>
        /// Shuts the framework down (this stand-in holds nothing to release).
        /// </summary>
        public static void Deinit()
        {
        }
    }

    /// <summary>
    /// The version of the framework API this stand-in follows: 1.4, the last with the GNonLin elements.
    /// </summary>
    public static class Version
    {
        /// <summary>Gets the major version.</summary>
        public static uint Major => 1;

        /// <summary>Gets the minor version.</summary>
        public static uint Minor => 4;

        /// <summary>Gets the micro version.</summary>
        public static uint Micro => 5;

        /// <summary>Gets the nano version.</summary>
        public static uint Nano => 0;
    }

    /// <summary>
    /// Makes elements by factory name.
    /// </summary>
    public static class ElementFactory
    {
        /// <summary>
        /// Makes an element with the default properties of its factory: the GNonLin elements ("gnl...") are bins.
        /// </summary>
        /// <param name="factoryName">The factory name, e.g. "gnlurisource" or "videotestsrc".</param>
        /// <returns>The new element.</returns>
        public static Element Make(string factoryName)
        {
            Element element = factoryName.StartsWith("gnl", StringComparison.Ordinal) ? new Bin() : new Element();
            switch (factoryName)
            {
                case "gnlurisource":
                    element["uri"] = string.Empty;
                    goto case "gnlsource";
                case "gnlsource":
                    element["inpoint"] = 0UL;
                    element["start"] = 0UL;
                    element["duration"] = 0L;
                    element["priority"] = 0U;
                    element["active"] = true;
                    goto case "capsfilter";
                case "gnlcomposition":
                case "capsfilter":
                    element["caps"] = new Caps("ANY");
                    break;
                case "videotestsrc":
                    element["pattern"] = 0;
                    break;
                case "audiotestsrc":
                    element["wave"] = 0;
                    element["freq"] = 440d;
                    element["volume"] = 0.8;
                    break;
            }

            return element;
        }
    }

    /// <summary>
    /// An element of a pipeline, holding its properties.
    /// </summary>
    public class Element : IDisposable
    {
        /// <summary>
        /// The properties set on the element.
        /// </summary>
        private readonly Dictionary<string, object> properties = new Dictionary<string, object>();

        /// <summary>
        /// The element this one is linked to, downstream.
        /// </summary>
        private Element peer;

        /// <summary>
        /// Gets or sets a property; a property never set reads null.
        /// </summary>
        /// <param name="property">The property name.</param>
        public object this[string property]
        {
            get
            {
                lock (this.properties)
                {
                    return this.properties.TryGetValue(property, out object value) ? value : null;
                }
            }

            set
            {
                lock (this.properties)
                {
                    this.properties[property] = value;
                }
            }
        }

        /// <summary>
        /// Links an element to the one downstream of it.
        /// </summary>
        /// <param name="source">The upstream element.</param>
        /// <param name="destination">The downstream element.</param>
        /// <returns>True when linked.</returns>
        public static bool Link(Element source, Element destination)
        {
            source.peer = destination;
            return true;
        }

        /// <summary>
        /// Undoes <see cref="Link"/>.
        /// </summary>
        /// <param name="source">The upstream element.</param>
        /// <param name="destination">The downstream element.</param>
        /// <returns>True when the two were linked.</returns>
        public static bool Unlink(Element source, Element destination)
        {
            if (source.peer != destination)
            {
                return false;
            }

            source.peer = null;
            return true;
        }

        /// <summary>
        /// Asks the element for its position; only a pipeline keeps a clock.
        /// </summary>
        /// <param name="format">The format of the answer.</param>
        /// <param name="current">The position, in nanoseconds.</param>
        /// <returns>True when the position is known.</returns>
        public virtual bool QueryPosition(Format format, out long current)
        {
            current = 0;
            return false;
        }

        /// <summary>
        /// Releases the element.
        /// </summary>
        public virtual void Dispose()
        {
        }

        /// <summary>
        /// Gets the end of what the element holds on the timeline, in nanoseconds: for a GNonLin source
        /// ("start" and "duration"), the end of its span when active; for a bin, the latest end of its children.
        /// </summary>
        internal long TimelineEnd()
        {
            object duration = this["duration"];
            if (duration != null)
            {
                return this["active"] is false ? 0 : Convert.ToInt64(this["start"]) + Convert.ToInt64(duration);
            }

            return this is Bin bin ? bin.Children.Select(c => c.TimelineEnd()).DefaultIfEmpty(0).Max() : 0;
        }
    }

    /// <summary>
    /// An element that holds other elements. A composition ("gnlcomposition") gets its source pad once a
    /// commit leaves something on its timeline, and loses it when a commit leaves nothing.
    /// </summary>
    public class Bin : Element
    {
        /// <summary>
        /// The elements in the bin.
        /// </summary>
        private readonly List<Element> children = new List<Element>();

        /// <summary>
        /// Whether the bin has a source pad.
        /// </summary>
        private bool hasSourcePad;

        /// <summary>
        /// Occurs when the bin gets a source pad.
        /// </summary>
        public event EventHandler<PadAddedArgs> PadAdded;

        /// <summary>
        /// Occurs when the bin loses its source pad.
        /// </summary>
        public event EventHandler<PadRemovedArgs> PadRemoved;

        /// <summary>
        /// Gets the elements in the bin.
        /// </summary>
        public IEnumerable<Element> Children
        {
            get
            {
                lock (this.children)
                {
                    return this.children.ToArray();
                }
            }
        }

        /// <summary>
        /// Adds elements to the bin.
        /// </summary>
        /// <param name="elements">The elements.</param>
        /// <returns>False when one of them was in the bin already.</returns>
        public bool Add(params Element[] elements)
        {
            lock (this.children)
            {
                Element[] added = elements.Where(e => !this.children.Contains(e)).ToArray();
                this.children.AddRange(added);
                return added.Length == elements.Length;
            }
        }

        /// <summary>
        /// Takes elements out of the bin.
        /// </summary>
        /// <param name="elements">The elements.</param>
        /// <returns>False when one of them was not in the bin.</returns>
        public bool Remove(params Element[] elements)
        {
            lock (this.children)
            {
                return elements.Count(e => this.children.Remove(e)) == elements.Length;
            }
        }

        /// <summary>
        /// Emits an action signal; the one known is "commit", which applies the changes made to a composition.
        /// </summary>
        /// <param name="signal">The signal name.</param>
        /// <param name="parameters">The signal's parameters.</param>
        /// <returns>The signal's result: true once committed.</returns>
        public object Emit(string signal, params object[] parameters)
        {
            if (signal != "commit")
            {
                throw new GException($"Unknown signal '{signal}'.");
            }

            bool hasContent = this.TimelineEnd() > 0;
            if (hasContent != this.hasSourcePad)
            {
                this.hasSourcePad = hasContent;
                if (hasContent)
                {
                    this.PadAdded?.Invoke(this, new PadAddedArgs());
                }
                else
                {
                    this.PadRemoved?.Invoke(this, new PadRemovedArgs());
                }
            }

            return true;
        }
    }

    /// <summary>
    /// The top-level bin: it keeps the clock, answers position and duration, and posts its messages on its bus.
    /// Changes to paused, or from below paused to playing, are asynchronous: they complete on the main loop, which
    /// then posts StateChanged and AsyncDone.
    /// </summary>
    public class Pipeline : Bin
    {
        /// <summary>
        /// Guards the clock fields.
        /// </summary>
        private readonly object clockLock = new object();

        /// <summary>
        /// The wall clock.
        /// </summary>
        private readonly Stopwatch clock = Stopwatch.StartNew();

        /// <summary>
        /// The position at <see cref="baseTime"/>, in nanoseconds.
        /// </summary>
        private long basePosition;

        /// <summary>
        /// The wall-clock time at which <see cref="basePosition"/> was taken.
        /// </summary>
        private TimeSpan baseTime;

        /// <summary>
        /// The playback rate of the last seek.
        /// </summary>
        private double rate = 1;

        /// <summary>
        /// Counts state changes, so that an asynchronous change overtaken by a later one is dropped.
        /// </summary>
        private int stateChangeCount;

        /// <summary>
        /// Whether end of stream has been posted since the last state change or seek.
        /// </summary>
        private bool isEosPosted;

        /// <summary>
        /// Fires when the position should reach the end of the timeline.
        /// </summary>
        private Timer eosTimer;

        /// <summary>
        /// Creates a stopped pipeline.
        /// </summary>
        public Pipeline()
        {
            this.Bus = new Bus();
            this.CurrentState = State.Null;
        }

        /// <summary>
        /// Gets the bus on which the pipeline posts its messages.
        /// </summary>
        public Bus Bus { get; }

        /// <summary>
        /// Gets the state the pipeline is in.
        /// </summary>
        public State CurrentState { get; private set; }

        /// <summary>
        /// Changes the state; going to ready or null takes the position back to the start.
        /// </summary>
        /// <param name="state">The new state.</param>
        /// <returns><see cref="StateChangeReturn.Async"/> when the change completes later.</returns>
        public StateChangeReturn SetState(State state)
        {
            lock (this.clockLock)
            {
                int change = ++this.stateChangeCount;
                if (state == this.CurrentState)
                {
                    return StateChangeReturn.Success;
                }

                if (state != State.Paused && (state != State.Playing || this.CurrentState >= State.Paused))
                {
                    this.ChangeState(state);
                    return StateChangeReturn.Success;
                }

                MainLoop.Invoke(() =>
                {
                    lock (this.clockLock)
                    {
                        if (change == this.stateChangeCount)
                        {
                            this.ChangeState(state);
                            this.Bus.Post(MessageType.AsyncDone);
                        }
                    }
                });
                return StateChangeReturn.Async;
            }
        }

        /// <summary>
        /// Gets the position on the timeline; known once paused.
        /// </summary>
        /// <param name="format">The format of the answer.</param>
        /// <param name="current">The position, in nanoseconds.</param>
        /// <returns>True when the position is known.</returns>
        public override bool QueryPosition(Format format, out long current)
        {
            lock (this.clockLock)
            {
                current = this.Position();
                return this.CurrentState >= State.Paused;
            }
        }

        /// <summary>
        /// Gets the length of the timeline: the latest end of the sources in it.
        /// </summary>
        /// <param name="format">The format of the answer.</param>
        /// <param name="duration">The duration, in nanoseconds.</param>
        /// <returns>True when the timeline holds something.</returns>
        public bool QueryDuration(Format format, out long duration)
        {
            duration = this.TimelineEnd();
            return duration > 0;
        }

        /// <summary>
        /// Moves the position and sets the playback rate; a flushing seek posts AsyncDone. Only paused or playing
        /// pipelines seek. The stop position is not used (the callers leave it with <see cref="SeekType.None"/>).
        /// </summary>
        /// <param name="rate">The playback rate.</param>
        /// <param name="format">The format of the positions.</param>
        /// <param name="flags">The seek options.</param>
        /// <param name="startType">How to set the position.</param>
        /// <param name="start">The new position, in nanoseconds.</param>
        /// <param name="stopType">How to set the stop position.</param>
        /// <param name="stop">The stop position, in nanoseconds.</param>
        /// <returns>True when sought.</returns>
        public bool Seek(double rate, Format format, SeekFlags flags, SeekType startType, long start, SeekType stopType, long stop)
        {
            lock (this.clockLock)
            {
                if (this.CurrentState < State.Paused)
                {
                    return false;
                }

                long duration = this.TimelineEnd();
                long position = startType == SeekType.Set ? Math.Max(0, start) : this.Position();
                this.Restart(duration > 0 ? Math.Min(position, duration) : position);
                this.rate = rate;
                this.ScheduleEos();
                if (flags.HasFlag(SeekFlags.Flush))
                {
                    this.Bus.Post(MessageType.AsyncDone);
                }

                return true;
            }
        }

        /// <summary>
        /// Stops the end-of-stream timer.
        /// </summary>
        public override void Dispose()
        {
            lock (this.clockLock)
            {
                this.eosTimer?.Dispose();
                this.eosTimer = null;
            }
        }

        /// <summary>
        /// Gets the current position, within the timeline (call under the clock lock).
        /// </summary>
        private long Position()
        {
            long position = this.basePosition;
            if (this.CurrentState == State.Playing)
            {
                position += (long)((this.clock.Elapsed - this.baseTime).Ticks * 100 * this.rate);
            }

            long duration = this.TimelineEnd();
            return Math.Max(0, duration > 0 ? Math.Min(position, duration) : position);
        }

        /// <summary>
        /// Takes a new base position from now on (call under the clock lock).
        /// </summary>
        /// <param name="position">The position, in nanoseconds.</param>
        private void Restart(long position)
        {
            this.basePosition = position;
            this.baseTime = this.clock.Elapsed;
            this.isEosPosted = false;
        }

        /// <summary>
        /// Enters a state and posts StateChanged (call under the clock lock).
        /// </summary>
        /// <param name="state">The new state.</param>
        private void ChangeState(State state)
        {
            this.Restart(state < State.Paused ? 0 : this.Position());
            this.CurrentState = state;
            this.ScheduleEos();
            this.Bus.Post(MessageType.StateChanged);
        }

        /// <summary>
        /// Sets the timer for the moment a playing pipeline reaches the end of its timeline (call under the clock lock).
        /// </summary>
        private void ScheduleEos()
        {
            this.eosTimer?.Dispose();
            this.eosTimer = null;
            long duration = this.TimelineEnd();
            if (this.CurrentState != State.Playing || this.rate <= 0 || duration <= 0)
            {
                return;
            }

            double milliseconds = (duration - this.Position()) / this.rate / 1e6;
            this.eosTimer = new Timer(_ => this.CheckEos(), null, (long)Math.Ceiling(milliseconds), Timeout.Infinite);
        }

        /// <summary>
        /// Posts end of stream once the position has reached the end, or waits again.
        /// </summary>
        private void CheckEos()
        {
            lock (this.clockLock)
            {
                if (this.isEosPosted || this.CurrentState != State.Playing)
                {
                    return;
                }

                if (this.Position() < this.TimelineEnd())
                {
                    this.ScheduleEos();
                    return;
                }

                this.isEosPosted = true;
                this.Bus.Post(MessageType.Eos);
            }
        }
    }

    /// <summary>
    /// Carries a pipeline's messages to its handlers, through the running main loop.
    /// </summary>
    public class Bus
    {
        /// <summary>
        /// Whether the messages are handed to <see cref="Message"/>.
        /// </summary>
        private bool isWatched;

        /// <summary>
        /// Occurs on the main loop's thread for each message posted, once <see cref="AddSignalWatch"/> has been called.
        /// </summary>
        public event EventHandler<MessageArgs> Message;

        /// <summary>
        /// Hands the messages posted from now on to <see cref="Message"/>.
        /// </summary>
        public void AddSignalWatch()
        {
            this.isWatched = true;
        }

        /// <summary>
        /// Posts a message.
        /// </summary>
        /// <param name="type">The kind of message.</param>
        internal void Post(MessageType type)
        {
            if (this.isWatched)
            {
                var message = new Gst.Message(type);
                MainLoop.Invoke(() => this.Message?.Invoke(this, new MessageArgs(message)));
            }
        }
    }

    /// <summary>
    /// A bus message.
    /// </summary>
    public class Message
    {
        /// <summary>
        /// Creates a message.
        /// </summary>
        /// <param name="type">The kind of message.</param>
        internal Message(MessageType type)
        {
            this.Type = type;
        }

        /// <summary>
        /// Gets the kind of message.
        /// </summary>
        public MessageType Type { get; }
    }

    /// <summary>
    /// The data of <see cref="Bus.Message"/>.
    /// </summary>
    public class MessageArgs : EventArgs
    {
        /// <summary>
        /// Creates the data.
        /// </summary>
        /// <param name="message">The message.</param>
        internal MessageArgs(Message message)
        {
            this.Message = message;
        }

        /// <summary>
        /// Gets the message.
        /// </summary>
        public Message Message { get; }
    }

    /// <summary>
    /// The data of <see cref="Bin.PadAdded"/>.
    /// </summary>
    public class PadAddedArgs : EventArgs
    {
    }

    /// <summary>
    /// The data of <see cref="Bin.PadRemoved"/>.
    /// </summary>
    public class PadRemovedArgs : EventArgs
    {
    }
}
