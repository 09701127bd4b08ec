/*
 * Adds LINQ-style extension methods that pick the element with the largest or smallest key by
 * sorting, or split a sequence into consecutive lists of a fixed size. All three reject a null
 * source with a NullReferenceException whose message comes from StubToken.NavigateCondition.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace CoreLib
{
	public static class EnumerableExtensions
	{
		public static T MaxBy<T, TKey>(this IEnumerable<T> data, Func<T, TKey> keySelector)
		{
			if (data == null)
			{
				throw new NullReferenceException(StubToken.NavigateCondition(76788));
			}
			// Sorting enumerates the whole source at O(n log n) cost. An empty source yields
			// default(T), and because OrderByDescending is stable, the first of several equal
			// largest keys in source order wins.
			return data.OrderByDescending(keySelector).FirstOrDefault();
		}
		public static T MinBy<T, TKey>(this IEnumerable<T> data, Func<T, TKey> paramName)
		{
			if (data == null)
			{
				throw new NullReferenceException(StubToken.NavigateCondition(76788));
			}
			// Mirrors MaxBy in ascending order: an empty source gives default(T), and ties keep
			// the earliest element.
			return data.OrderBy(paramName).FirstOrDefault();
		}

		public static IEnumerable<IEnumerable<T>> Partition<T>(this IEnumerable<T> value, int count)
		{
			// Because this method is an iterator, these argument checks run on the first MoveNext,
			// not at the moment Partition is called.
			if (value == null)
			{
				throw new NullReferenceException(StubToken.NavigateCondition(76788));
			}
			if (count < 0)
			{
				string exceptionMessage = StubToken.NavigateCondition(152709);
				var msg = string.Format(exceptionMessage, count);
				throw new ArgumentException(msg);
			}
			var result = new List<T>();
			using (var enumerator = value.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					T current = enumerator.Current;
					// A full chunk is yielded only when the next element arrives, so no empty
					// trailing chunk appears. With count 2 and items a,b,c,d,e the chunks are
					// [a,b], then [c,d], then [e] from the final check.
					if (result.Count >= count)
					{
						yield return result;
						// A fresh list is needed because the yielded one now belongs to the caller
						// and must not be refilled.
						result = new List<T>();
					}
					result.Add(current);
					current = default(T);
				}
			}
			if (result.Any())
			{
				yield return result;
			}
			yield break;
		}
	}
}
