using System;
using System.Threading;
using Lanralin;

namespace Solvelin.Ace
{
    /// <summary>
    /// A TimedLock is a wrapper around the lock keyword and Monitor class
    /// that lets you specify a timeout for attempting to acquire a lock
    /// </summary>
    public class TimedLock : IDisposable
    {
        private object target;

        /// <summary>
        /// Attempts to acquire a lock for the specified object,
        /// waiting for the specified timeout
        /// If a lock cannot be acquired within the timeout period,
        /// a LockTimeoutException is thrown.
        /// </summary>
        /// <param name="o">the object to lock</param>
        public static TimedLock Lock(object o)
        {
            // With no timeout given, the wait is 60 seconds before LockTimeoutException is thrown.
            return Lock(o, TimeSpan.FromSeconds(60));
        }

        /// <summary>
        /// Attempts to acquire a lock for the specified object,
        /// waiting for the specified timeout
        /// If a lock cannot be acquired within the timeout period,
        /// a LockTimeoutException is thrown.
        /// </summary>
        /// <param name="o">the object to lock</param>
        /// <param name="timeout">the timeout period for attempting to acquire the lock</param>
        public static TimedLock Lock(object o, TimeSpan timeout)
        {
            TimedLock tl = new TimedLock(o);
            // The instance is built before the wait so the caller gets the same object whose
            // Dispose releases the monitor; Dispose must only ever run on a lock that was actually
            // entered.
            if (Monitor.TryEnter(o, timeout))
            {
                return tl;
            }
            else
            {
                // The unreturned instance never held the monitor, so its finalizer is suppressed
                // before the throw.
                GC.SuppressFinalize(tl);
                throw new LockTimeoutException(o);
            }
        }

        private TimedLock(object o)
        {
            target = o;
        }

        public void Dispose()
        {
            // Must run on the thread that entered the monitor, which a using block around Lock
            // guarantees.
            Monitor.Exit(target);
            GC.SuppressFinalize(this);
        }

        ~TimedLock()
        {
            // The finalizer does nothing beyond this check; releasing the lock depends entirely on
            // Dispose.
            if (Environment.HasShutdownStarted)
            {
                return;
            }
        }
    }

}
