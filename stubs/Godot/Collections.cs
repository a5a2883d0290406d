// Stand-in for the Godot engine: Godot.Collections.Array<T> and Dictionary<TKey, TValue>, printed as
// the engine prints them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Godot.Collections
{
	public class Array<T> : IEnumerable<T>
	{
		private readonly List<T> _items;

		public Array() => _items = new List<T>();

		public Array(IEnumerable<T> items) => _items = new List<T>(items);

		public int Count => _items.Count;

		/// <summary>
		/// Get only here; Godot's Array&lt;T&gt; indexer can also set an element.
		/// </summary>
		public T this[int index] => _items[index];

		public void Add(T item) => _items.Add(item);

		public bool Contains(T item) => _items.Contains(item);

		/// <summary>Removes the first match only.</summary>
		public bool Remove(T item) => _items.Remove(item);

		public void Clear() => _items.Clear();

		public void Sort() => _items.Sort(typeof(T) == typeof(string) ? (IComparer<T>)StringComparer.Ordinal : Comparer<T>.Default);

		public static Array<T> operator +(Array<T> left, Array<T> right) => new Array<T>(left.Concat(right));

		public IEnumerator<T> GetEnumerator() => _items.GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

		public override string ToString() => "[" + string.Join(", ", _items.Select(i => GD.Str(i, true))) + "]";
	}

	public class Dictionary<TKey, TValue> : IEnumerable<KeyValuePair<TKey, TValue>>
	{
		private readonly System.Collections.Generic.Dictionary<TKey, TValue> _items = new();

		public int Count => _items.Count;

		public ICollection<TKey> Keys => _items.Keys;

		public TValue this[TKey key]
		{
			get => _items[key];
			set => _items[key] = value;
		}

		public void Add(TKey key, TValue value) => _items.Add(key, value);

		public bool ContainsKey(TKey key) => _items.ContainsKey(key);

		public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() => _items.GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

		public override string ToString() =>
			"{ " + string.Join(", ", _items.Select(p => GD.Str(p.Key, true) + ": " + GD.Str(p.Value, true))) + " }";
	}
}
