using System;
using System.Collections.Generic;

namespace CoreLib
{
	/// <summary>
	/// Sorted list with the key and value lists exposed under their own names.
	/// </summary>
	public class ConnectionEditor<TKey, TValue> : SortedList<TKey, TValue>
	{
		public IList<TKey> SearchPane => Keys;

		public IList<TValue> ShowStore => Values;

		/// <summary>
		/// Adds the pair, or hands the key and the value already stored to onCollision.
		/// </summary>
		public void QuoteActivator(TKey key, TValue value, Action<TKey, TValue> onCollision)
		{
			if (TryGetValue(key, out var existing))
				onCollision(key, existing);
			else
				Add(key, value);
		}

		public void PrintMemory(int index, int count)
		{
			for (int i = 0; i < count; i++)
				RemoveAt(index);
		}
	}
}
