using System;
using System.Threading;

namespace Melmevo.DataTypes
{
    /// <summary>
    /// A named lock that waits no longer than its timeout. The thread that holds it may take it again.
    /// </summary>
    public class SyncedLock
    {
        private readonly object lockObject = new object();

        public SyncedLock(string name, int timeoutMilliseconds)
        {
            this.Name = name;
            this.TimeoutMilliseconds = timeoutMilliseconds;
        }

        public string Name { get; }

        public int TimeoutMilliseconds { get; }

        /// <summary>
        /// Takes the lock; disposing the result releases it.
        /// </summary>
        /// <exception cref="LockTimeoutException">The lock was not free within the timeout.</exception>
        public IDisposable Lock()
        {
            if (!Monitor.TryEnter(this.lockObject, this.TimeoutMilliseconds))
                throw new LockTimeoutException(this.Name, this.TimeoutMilliseconds);

            return new Releaser(this.lockObject);
        }

        private sealed class Releaser : IDisposable
        {
            private object lockObject;

            public Releaser(object lockObject)
            {
                this.lockObject = lockObject;
            }

            public void Dispose()
            {
                object held = Interlocked.Exchange(ref this.lockObject, null);
                if (held != null)
                    Monitor.Exit(held);
            }
        }
    }

    /// <summary>
    /// Thrown when a SyncedLock could not be taken within its timeout.
    /// </summary>
    public class LockTimeoutException : Exception
    {
        public LockTimeoutException(string lockName, int timeoutMilliseconds)
            : base(string.Format("The lock '{0}' could not be taken within {1} ms.", lockName, timeoutMilliseconds))
        {
        }
    }
}
