/*
 * Defines CollectionEventArgs, which carries an index and an item to handlers, and
 * CollectionWithEvents, a Collection<T> that raises Before and After events around clear, insert,
 * replace and remove. For each change the Before event fires first, then the base Collection<T>
 * operation runs, then the After event fires. An exception from a Before handler stops the change.
 * The event fields are NonSerialized, so serializing the collection does not pull its subscribers
 * along.
 */
using System;
using System.Collections.ObjectModel;

namespace Solvelin.Ace 
{
    public class CollectionEventArgs< T > : EventArgs 
    {
        private int m_Index ;
        private T m_Item ;

        /// <summary>
        /// Internal, so only this assembly can create these arguments.
        /// </summary>
        internal CollectionEventArgs( int index, T item ) 
        {
            m_Index = index ;
            m_Item = item;
        }

        public int Index
        {
            get { return m_Index ; }
        }

        public T Item
        {
            get { return m_Item; }
        }

    }

    [Serializable]
    public class CollectionWithEvents<T> : Collection<T> where T : class
    {
        [field: NonSerialized]
        public event EventHandler BeforeClear;
        [field: NonSerialized]
        public event EventHandler AfterClear;


        protected override void ClearItems()
        {
            if ( null != BeforeClear )
                BeforeClear( this, EventArgs.Empty ) ;

            base.ClearItems();

            if ( null != AfterClear )
                AfterClear( this, EventArgs.Empty );
        }

        [field: NonSerialized]
        public event EventHandler< CollectionEventArgs< T > > BeforeInsert;
        [field: NonSerialized]
        public event EventHandler< CollectionEventArgs< T > > AfterInsert;

        protected override void InsertItem(int index, T item)
        {
            if ( null != BeforeInsert )
                BeforeInsert( this, new CollectionEventArgs< T >( index, item ) );

            base.InsertItem(index, item);

            if ( null != AfterInsert )
                AfterInsert( this, new CollectionEventArgs< T >( index, item ) );
        }
    

        [field: NonSerialized]
        public event EventHandler< CollectionEventArgs< T > > BeforeChange;
        [field: NonSerialized]
        public event EventHandler< CollectionEventArgs< T > > AfterChange;

        /// <summary>
        /// Item is the new value being stored; the value it replaces is not reported.
        /// </summary>
        protected override void SetItem(int index, T item)
        {
            if ( null != BeforeChange )
                BeforeChange( this, new CollectionEventArgs< T >( index, item ) );

            base.SetItem(index, item);

            if ( null != AfterChange )
                AfterChange( this, new CollectionEventArgs< T >( index, item ) );
        }
    
        [field: NonSerialized]
        public event EventHandler< CollectionEventArgs< T > > BeforeRemove;
        [field: NonSerialized]
        public event EventHandler< CollectionEventArgs< T > > AfterRemove;

        /// <summary>
        /// Unlike insert and change, both remove events pass null as Item, which the class
        /// constraint on T allows; a BeforeRemove handler can still read the item at e.Index,
        /// because the collection is unchanged at that point.
        /// </summary>
        protected override void RemoveItem(int index)
        {
            if ( null != BeforeRemove )
                BeforeRemove( this, new CollectionEventArgs< T >( index, null ) );

            base.RemoveItem(index);

            if ( null != AfterRemove )
                AfterRemove( this, new CollectionEventArgs< T >( index, null ) );
        }	


        /// <summary>
        /// Protected, so only subclasses can be created.
        /// </summary>
        protected CollectionWithEvents() : base() {}
    }
}
