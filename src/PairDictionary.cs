using System.Collections.Generic;

namespace Solvelin.Ace
{
	/// <summary>
	/// represents a dictionary with two keys
	/// </summary>
	/// <typeparam name="TKey1"></typeparam>
	/// <typeparam name="TKey2"></typeparam>
	/// <typeparam name="TValue"></typeparam>
	public class PairDictionary<TKey1, TKey2, TValue>
	{
		/// <summary>
		/// Keys are Pair structs, so lookup uses Pair's Equals and GetHashCode, and null keys are
		/// allowed.
		/// </summary>
		private Dictionary<Pair<TKey1, TKey2>, TValue> m_BaseDictionary;

		/// <summary>
		/// initializes a new instance of dictionary
		/// </summary>
		public PairDictionary()
		{
			m_BaseDictionary =
				new Dictionary<Pair<TKey1, TKey2>, TValue>();
		}

		/// <summary>
		/// determines if a key is inside the keys of the dictionary
		/// </summary>
		/// <param name="key1"></param>
		/// <param name="key2"></param>
		/// <returns></returns>
		public bool ContainsKey(TKey1 key1, TKey2 key2)
		{
			return m_BaseDictionary.ContainsKey(new Pair<TKey1, TKey2>(key1, key2));
		}

		/// <summary>
		/// adds the value with the keys specified
		/// </summary>
		/// <param name="key1"></param>
		/// <param name="key2"></param>
		/// <param name="value"></param>
		public void Add(TKey1 key1, TKey2 key2, TValue value)
		{
			Pair<TKey1, TKey2> keys = new Pair<TKey1, TKey2>(key1, key2);
			// Throws ArgumentException if the key pair already exists; the indexer setter
			// overwrites instead.
			m_BaseDictionary.Add(keys, value);
		}

		/// <summary>
		/// clears the dictionary
		/// </summary>
		public void Clear()
		{
			if (m_BaseDictionary != null)
				m_BaseDictionary.Clear();
		}

		/// <summary>
		/// gets/sets an item to/from the dictionary
		/// </summary>
		/// <param name="key1"></param>
		/// <param name="key2"></param>
		/// <returns></returns>
		/// <exception cref="KeyNotFoundException">If the key is not found</exception>
		public TValue this[TKey1 key1, TKey2 key2]
		{
			get
			{
				return m_BaseDictionary[new Pair<TKey1, TKey2>(key1, key2)];
			}
			set
			{
				m_BaseDictionary[new Pair<TKey1, TKey2>(key1, key2)] = value;
			}
		}

		/// <summary>
		/// gets a collection of all the keys in the dictionary
		/// </summary>
		public Dictionary<Pair<TKey1, TKey2>, TValue>.KeyCollection Keys
		{
			get { return m_BaseDictionary.Keys; }
		}

		/// <summary>
		/// gets a collection of all the values in the dictionary
		/// </summary>
		public Dictionary<Pair<TKey1, TKey2>, TValue>.ValueCollection Values
		{
			get { return m_BaseDictionary.Values; }
		}

		/// <summary>
		/// removes any item with the keys given from the dictionary
		/// </summary>
		/// <param name="key1"></param>
		/// <param name="key2"></param>
		/// <returns></returns>
		public bool Remove(TKey1 key1, TKey2 key2)
		{
			// Returns false when the pair is absent rather than throwing.
			return (m_BaseDictionary != null) &&
				m_BaseDictionary.Remove(new Pair<TKey1, TKey2>(key1, key2));
		}

		/// <summary>
		/// removes any item with the key given from the dictionary
		/// </summary>
		/// <param name="key"></param>
		public void Remove(Pair<TKey1, TKey2> key)
		{
			if (m_BaseDictionary != null)
				m_BaseDictionary.Remove(key);
		}

		/// <summary>
		/// tries to get the value based on the keys given.
		/// returns <c>true</c> and sets the <paramref name="value"/> if successful,
		/// otherwsie <c>false</c>
		/// </summary>
		/// <param name="key1"></param>
		/// <param name="key2"></param>
		/// <param name="value"></param>
		/// <returns></returns>
		public bool TryGetValue(TKey1 key1, TKey2 key2, out TValue value)
		{
			return m_BaseDictionary.TryGetValue(new Pair<TKey1, TKey2>(key1, key2), out value);
		}
	}
}
