using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Lanralin;

namespace Solvelin.Ace
{
    /// <summary>
    /// Raises ReallyChanged once for every file that changed within a short delay
    /// </summary>
    public class AceFileSystemWatcher2 : FileSystemWatcher
    {
        private bool m_Waiting = false;
        private Thread m_DelayedChangedThread;
        private FileSystemEventHandler m_ReallyChanged;
        private Dictionary<string, FileSystemEventArgs> m_e = new Dictionary<string, FileSystemEventArgs>();
        public AceFileSystemWatcher2()
        {
            this.Changed += new FileSystemEventHandler(HandleChanged);
        }

        /// <summary>
        /// Keeps one entry per file name, holding the first notice for that name; one delay thread
        /// serves every file in the window.
        /// </summary>
        void HandleChanged(object sender, FileSystemEventArgs e)
        {
            using (TimedLock.Lock(this))
            {
                // Stored before the m_Waiting check so files changing while a thread is already
                // waiting are still reported.
                if (!m_e.ContainsKey(e.Name))
                {
                    m_e.Add(e.Name, e);
                }
                if (m_Waiting)
                {
                    return;
                }
                m_DelayedChangedThread = new Thread(this.DoRealChanged);
                m_DelayedChangedThread.Start();
                m_Waiting = true;
            }
        }

        /// <summary>
        /// We make a new method because there is another event called Changed
        /// and we can't apply the same name.
        /// </summary>
        void DoRealChanged(object stat)
        {
            // The 500 ms wait lets notices for several files collect in m_e.
            Thread.Sleep(500);
            // Handlers run inside the lock, so HandleChanged waits (up to the 60 s TimedLock
            // default) while they run, and a handler must not change m_e.
            using (TimedLock sr = TimedLock.Lock(this))
            {
                if (m_ReallyChanged != null)
                {
                    foreach (KeyValuePair<string, FileSystemEventArgs> bo in m_e)
                    {
                        m_ReallyChanged(this, bo.Value);
                    }
                }
                // With no subscribers the collected notices are still discarded, so nothing is
                // replayed to a later subscriber.
                m_e.Clear();
                m_Waiting = false;
            }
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
