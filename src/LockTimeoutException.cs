using System;
using System.Collections.Generic;
using Lanralin;

namespace Solvelin.Ace
{
    /// <summary>
    /// An exception thrown in TimedLock.Lock(...) if a lock could not be 
    /// acquired within the timeout specified
    /// </summary>
    public class LockTimeoutException : Exception
    {
        /// <summary>
        /// Instantiates a new LockTimeoutException
        /// </summary>
        public LockTimeoutException(object target)
            : base("Timeout waiting for TimedLock. " + (target != null ? target.GetType().FullName : "object is null"))
        {
            // Constructing the exception writes it and the current stack to the log, so every
            // timeout is logged even if a caller catches and ignores it.
            Logger.WriteException(this);
            // Environment.StackTrace is the stack at construction, before the exception is thrown.
            Logger.WriteLine("Stack Trace (2):");
            Logger.WriteLine(Environment.StackTrace);
        }
    }

}
