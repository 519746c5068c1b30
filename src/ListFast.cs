/*
 * Keeps the items in the first count slots of one array. Every removal and Clear reset freed slots
 * to default, so the array holds no leftover references. The indexer and both RemoveAt methods
 * reject any index outside 0..count-1, while the enumerator rereads the live array and count each
 * step, so changes during a foreach go unreported.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// A List&lt;T&gt; without version checks: one backing array that doubles when full. foreach uses a
/// struct enumerator, so it allocates nothing. RemoveAtUnordered moves the last item into the hole
/// instead of shifting, so it changes the order.
/// </summary>
public class ListFast<T>
{
	T[] items;
	int count;

	public ListFast() : this(4) { }

	public ListFast(int capacity)
	{
		// A capacity of zero or less falls back to 4, so Add's doubling never starts from a
		// zero-length array.
		items = new T[capacity > 0 ? capacity : 4];
	}

	public int Count { get { return count; } }

	public T this[int index]
	{
		get {
			// The uint cast turns a negative index into a huge value, so one comparison checks
			// both ends.
			if ((uint)index >= (uint)count) throw new ArgumentOutOfRangeException("index");
			return items[index];
		}
		set {
			if ((uint)index >= (uint)count) throw new ArgumentOutOfRangeException("index");
			items[index] = value;
		}
	}

	public void Add(T item)
	{
		if (count == items.Length)
			Array.Resize(ref items, items.Length * 2);
		items[count++] = item;
	}

	public void Clear()
	{
		Array.Clear(items, 0, count);
		count = 0;
	}

	public void RemoveAt(int index)
	{
		if ((uint)index >= (uint)count) throw new ArgumentOutOfRangeException("index");
		count--;
		if (index < count)
			Array.Copy(items, index + 1, items, index, count - index);
		items[count] = default(T);
	}

	public void RemoveAtUnordered(int index)
	{
		if ((uint)index >= (uint)count) throw new ArgumentOutOfRangeException("index");
		count--;
		// When index is the last slot, this copies the item onto itself and the next line clears
		// it.
		items[index] = items[count];
		items[count] = default(T);
	}

	public bool Remove(T item)
	{
		int index = IndexOf(item);
		if (index < 0)
			return false;
		RemoveAt(index);
		return true;
	}

	public int IndexOf(T item)
	{
		return Array.IndexOf(items, item, 0, count);
	}

	public int FindIndex(Predicate<T> match)
	{
		for (int i = 0; i < count; i++)
			if (match(items[i]))
				return i;
		return -1;
	}

	public void Sort(IComparer<T> comparer)
	{
		Array.Sort(items, 0, count, comparer);
	}

	public T[] ToArray()
	{
		T[] copy = new T[count];
		Array.Copy(items, copy, count);
		return copy;
	}

	public Enumerator GetEnumerator()
	{
		return new Enumerator(this);
	}

	public struct Enumerator
	{
		ListFast<T> list;
		int index;

		public Enumerator(ListFast<T> list)
		{
			this.list = list;
			index = -1;
		}

		public T Current { get { return list.items[index]; } }

		public bool MoveNext()
		{
			return ++index < list.count;
		}
	}
}
