using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Lanralin;

namespace Solvelin.Ace
{
    /// <summary>
    /// Watching files might call the change event more than once. you should hear the event only once
    /// So I created this class to take incharge of that
    /// </summary>
    public class AceFileSystemWatcher: FileSystemWatcher
    {
        private bool m_Waiting = false;
        private FileSystemEventArgs m_e;
        private Thread m_DelayedChangedThread;
        private FileSystemEventHandler m_ReallyChanged;
        public AceFileSystemWatcher()
        {
            this.Changed += new FileSystemEventHandler(HandleChanged);
        }

        /// <summary>
        /// Only the first Changed notice in a 500 ms window starts a delay thread; later ones are
        /// dropped, so ReallyChanged reports the first file seen, not the last.
        /// </summary>
        void HandleChanged(object sender, FileSystemEventArgs e)
        {
            // Locks on the watcher itself, the same object DoRealChanged locks, so the flag and
            // stored args change together.
            using(TimedLock.Lock(this))
            {
                if (m_Waiting)
                {
                    return;
                }
                m_e = e;
                m_DelayedChangedThread = new Thread(this.DoRealChanged);
                m_DelayedChangedThread.Start();
                // Set while still holding the lock, so a notice racing in behind this one sees the
                // flag and returns.
                m_Waiting = true;
            }
        }

        /// <summary>
        /// We make a new method because there is another event called Changed
        /// and we can't apply the same name.
        /// </summary>
        void DoRealChanged(object state)
        {
            // The delay is the merging window: notices arriving during these 500 ms are absorbed.
            Thread.Sleep(500);
            FileSystemEventArgs e;
            using(TimedLock.Lock(this))
            {
                e = m_e;
                m_e = null;
                // Cleared before the handlers run, so a change during handling starts a new window
                // instead of being lost.
                m_Waiting = false;
            }
            // Raised outside the lock so a slow handler does not block HandleChanged on the
            // watcher's thread.
            if (m_ReallyChanged != null) m_ReallyChanged(this, e);
        }

        /// <summary>
        /// Raise this event when the user must madly be assured
        /// that 2 events should not be raised together
        /// </summary>
        public event FileSystemEventHandler ReallyChanged
        {
            add
            {
                m_ReallyChanged = (FileSystemEventHandler)Delegate.Combine(m_ReallyChanged, value);
            }
            remove
            {
                m_ReallyChanged = (FileSystemEventHandler)Delegate.Remove(m_ReallyChanged, value);
            }
        }

    }
}
