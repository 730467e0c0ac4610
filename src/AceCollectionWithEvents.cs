/*
 * Wraps each change to the collection (clear, insert, replace and remove) between a Before event
 * and an After event, then calls OnPropertyChanged. The Before event fires while the collection
 * still holds its old contents. The base operation runs next, followed by the After event and the
 * property-change notice. If a Before handler or the base operation throws, neither the After
 * event nor OnPropertyChanged runs for that change.
 */
using System;

namespace Solvelin.Ace 
{
    public class AceCollectionWithEvents< T > : AceCollection< T > where T : IMziObject
    {
        #region Register to events

        public event EventHandler BeforeClear;
        public event EventHandler AfterClear;


        protected override void ClearItems()
        {
            if ( null != BeforeClear )
                BeforeClear( this, EventArgs.Empty ) ;

            base.ClearItems();

            if ( null != AfterClear )
                AfterClear( this, EventArgs.Empty );

            OnPropertyChanged() ;
        }

        public event EventHandler<CollectionEventArgs<T>> BeforeInsert;
        public event EventHandler<CollectionEventArgs<T>> AfterInsert;

        /// <summary>
        /// Each event gets its own CollectionEventArgs instance carrying the requested index and
        /// the inserted item.
        /// </summary>
        protected override void InsertItem(int index, T item)
        {
            if ( null != BeforeInsert )
                BeforeInsert( this, new CollectionEventArgs<T>( index, item ) );

            base.InsertItem(index, item);

            if ( null != AfterInsert )
                AfterInsert( this, new CollectionEventArgs<T>( index, item ) );

            OnPropertyChanged() ;
        }
    



    	public event EventHandler<CollectionEventArgs<T>> BeforeChange;
    	public event EventHandler<CollectionEventArgs<T>> AfterChange;

        protected override void SetItem(int index, T item)
        {
            if ( null != BeforeChange )
                BeforeChange( this, new CollectionEventArgs<T>( index, item ) );

            base.SetItem(index, item);

            if ( null != AfterChange )
                AfterChange( this, new CollectionEventArgs<T>( index, item ) );

            OnPropertyChanged() ;
        }
    	public event EventHandler<CollectionEventArgs<T>> BeforeRemove;
    	public event EventHandler<CollectionEventArgs<T>> AfterRemove;

        protected override void RemoveItem(int index)
        {
            // The item is read before the base removal so that both events can report it; an
            // out-of-range index throws here, before any event is raised.
            T item = this[ index ];

            if ( null != BeforeRemove )
                BeforeRemove( this, new CollectionEventArgs<T>( index, item ) );

            base.RemoveItem(index);

            if ( null != AfterRemove )
                AfterRemove( this, new CollectionEventArgs<T>( index, item ) );

            OnPropertyChanged() ;
        }	
        #endregion

        protected AceCollectionWithEvents() : base() {}
        /// <summary>
        /// Removes the first item that IndexOf matches, going through RemoveItem so that the remove
        /// events and the property notice fire; when the item is absent it returns false and raises
        /// no events.
        /// </summary>
        public bool Remove(T item)
        {
            int index = IndexOf(item);
            if (index < 0) return false;

            RemoveItem(index);
            return true;
        }
    }
}
