// Stand-in for glib-sharp (GLib, part of gstreamer-sharp; not served by any package registry): the default main
// loop, which runs the callbacks queued on it (the Gst bus messages) one after another on the thread that runs it.
using System;
using System.Collections.Concurrent;

namespace GLib
{
    /// <summary>
    /// A loop that dispatches the callbacks queued on the default main context until it is told to quit.
    /// </summary>
    public class MainLoop
    {
        /// <summary>
        /// The callbacks waiting for a running loop (the default main context, shared by every loop).
        /// </summary>
        private static readonly BlockingCollection<Action> pending = new BlockingCollection<Action>();

        /// <summary>
        /// Whether <see cref="Run"/> should go on dispatching.
        /// </summary>
        private volatile bool isRunning;

        /// <summary>
        /// Dispatches the queued callbacks on the calling thread; returns once <see cref="Quit"/> has been called.
        /// </summary>
        public void Run()
        {
            this.isRunning = true;
            while (this.isRunning)
            {
                if (pending.TryTake(out Action callback, 50))
                {
                    callback();
                }
            }
        }

        /// <summary>
        /// Makes <see cref="Run"/> return.
        /// </summary>
        public void Quit()
        {
            this.isRunning = false;
        }

        /// <summary>
        /// Queues a callback for the running loop.
        /// </summary>
        /// <param name="callback">The callback.</param>
        internal static void Invoke(Action callback)
        {
            pending.Add(callback);
        }
    }

    /// <summary>
    /// An error reported by the media framework.
    /// </summary>
    public class GException : Exception
    {
        /// <summary>
        /// Creates an error with its message.
        /// </summary>
        /// <param name="message">The message.</param>
        public GException(string message)
            : base(message)
        {
        }
    }
}
