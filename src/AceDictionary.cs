/*
 * Implements IDictionary by forwarding every call to a private Dictionary. Add, ContainsKey,
 * Remove, the indexer and Clear are virtual, so subclasses can intercept those operations. Keys,
 * Values and enumeration expose the inner dictionary's live views rather than snapshots.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Solvelin.Ace
{
    [Serializable]
    public class AceDictionary< Tkey, Tvalue > : IDictionary< Tkey, Tvalue >
    {
        #region Data members

        /// <summary>
        /// Holds all entries; it is set once by either constructor, so every member reads and
        /// writes this one instance.
        /// </summary>
        private Dictionary< Tkey, Tvalue > m_Dictionary;

        #endregion

        public AceDictionary() : base()
        {
            m_Dictionary = new Dictionary< Tkey, Tvalue >();
        }

        /// <summary>
        /// The comparer decides key equality; for example, StringComparer.OrdinalIgnoreCase makes
        /// "A" and "a" the same key.
        /// </summary>
        public AceDictionary( IEqualityComparer< Tkey > comparer ) : base()
        {
            m_Dictionary = new Dictionary< Tkey, Tvalue >( comparer );
        }

        #region IDictionary<Tkey,Tvalue> Members

        public virtual void Add(Tkey key, Tvalue value)
        {
            m_Dictionary.Add(key, value);
        }

        public virtual bool ContainsKey(Tkey key)
        {
            return m_Dictionary.ContainsKey(key);
        }

        public ICollection< Tkey > Keys
        {
            get { return m_Dictionary.Keys; }
        }

        public virtual bool Remove(Tkey key)
        {
            return m_Dictionary.Remove(key);
        }

        public bool TryGetValue(Tkey key, out Tvalue value)
        {
            return m_Dictionary.TryGetValue(key, out value);
        }

        public ICollection< Tvalue > Values
        {
            get { return m_Dictionary.Values; }
        }

        /// <summary>
        /// The getter throws KeyNotFoundException for a missing key, while the setter adds or
        /// overwrites without throwing, unlike Add, which throws on a duplicate key.
        /// </summary>
        public virtual Tvalue this[ Tkey key ]
        {
            get { return m_Dictionary[key]; }

            set { m_Dictionary[key] = value; }
        }

        #endregion

        #region ICollection<KeyValuePair<Tkey,Tvalue>> Members

        /// <summary>
        /// Calls the inner dictionary directly rather than the virtual Add(key, value), so a
        /// subclass override of that method is not reached when adding a pair.
        /// </summary>
        public void Add(KeyValuePair<Tkey, Tvalue> item)
        {
            m_Dictionary.Add(item.Key, item.Value);
        }

        public virtual void Clear()
        {
            m_Dictionary.Clear();
        }

        public bool Contains(KeyValuePair<Tkey, Tvalue> item)
        {
            // The cast to the ICollection interface makes both the key and the value take part in
            // the match, with default equality used for the value.
            return ( (ICollection< KeyValuePair< Tkey, Tvalue > >)m_Dictionary ).Contains( item );
        }

        /// <summary>
        /// Any caller that copies through ICollection&lt;T&gt;.CopyTo, such as the List&lt;T&gt;
        /// constructor that takes a collection, gets this exception.
        /// </summary>
        public void CopyTo(KeyValuePair<Tkey, Tvalue>[] array, int arrayIndex)
        {
            throw new NotSupportedException ( "We decided not to support CopyTo in this version" );
        }

        public int Count
        {
            get { return m_Dictionary.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        /// <summary>
        /// Removes by key alone, because the pair's value is never compared; removing (k, 1)
        /// therefore also deletes a stored entry (k, 2).
        /// </summary>
        public virtual bool Remove(KeyValuePair<Tkey, Tvalue> item)
        {
            return m_Dictionary.Remove(item.Key);
        }

        #endregion

        #region IEnumerable<KeyValuePair<Tkey,Tvalue>> Members

        public IEnumerator<KeyValuePair<Tkey, Tvalue>> GetEnumerator()
        {
            return m_Dictionary.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return m_Dictionary.GetEnumerator();
        }

        #endregion
    }
}
