/*
 * Collection that reports every change through one EventHandler. Clearing, inserting, replacing
 * and removing items each call the handler after the base Collection has applied the change, so
 * the handler sees the new contents; a null handler is allowed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Solvelin.Ace
{
    public class NList<T> : Collection<T>
    {
        //This eventHandler should be called by any modification
        private EventHandler NotifyChanged;
        public NList(EventHandler notify)
        {
            NotifyChanged = notify;
        }
        /// <summary>
        /// Collection&lt;T&gt; wraps the given list rather than copying it, so edits made directly
        /// to that list raise no notification.
        /// </summary>
        public NList(EventHandler notify, IList<T> list)
            : base(list)
        {
            NotifyChanged = notify;
        }

        private void notify()
        {
            if (NotifyChanged != null)
                NotifyChanged(this, EventArgs.Empty);
        }

        protected override void ClearItems()
        {
            base.ClearItems();
            notify();
        }
        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            notify();
        }
        protected override void SetItem(int index, T item)
        {
            base.SetItem(index, item);
            notify();
        }
        protected override void RemoveItem(int index)
        {
            base.RemoveItem(index);
            notify();
        }
    }
}
