using System;
using System.Collections;
using System.Collections.Specialized;

namespace AMSBusinessLayer
{
	/// <summary>A list of values kept in insertion order and found by key or by position.</summary>
	[Serializable]
	public class Hashlist : IEnumerable
	{
		/// <summary>
		/// OrderedDictionary keeps insertion order, so the index and the key reach the same
		/// entries.
		/// </summary>
		private readonly OrderedDictionary _items = new OrderedDictionary();

		public int Count { get { return _items.Count; } }

		/// <summary>
		/// Adding a key that is already present throws ArgumentException; nothing is overwritten.
		/// </summary>
		public void Add(object key, object value) { _items.Add(key, value); }
		public bool ContainsKey(object key) { return _items.Contains(key); }
		public bool Contains(object key) { return _items.Contains(key); }

		/// <summary>The value at position index.</summary>
		public object this[int index] { get { return _items[index]; } }

		/// <summary>The value stored under key, or null.</summary>
		public object this[string key] { get { return _items[(object)key]; } }

		/// <summary>
		/// Yields the values only, never the keys, in insertion order.
		/// </summary>
		public IEnumerator GetEnumerator() { return _items.Values.GetEnumerator(); }
	}
}
