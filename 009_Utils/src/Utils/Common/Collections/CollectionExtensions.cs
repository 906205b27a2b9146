/*
 * Extension helpers for lists and collections: binary-search insertion into comparer-sorted lists,
 * predicate search, bulk add, snapshot-and-clear, batching, draining a BlockingCollection and
 * filtered removal. AddSorted depends on BinarySearchIndexOf returning the insertion point when no
 * element matches. Most methods throw ArgumentNullException for a null receiver or delegate; Batch
 * has no such check.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Utils.Common.Collections
{
	public static class CollectionExtensions
	{
		/// <summary>
		/// Returns the index of an element comparing equal to value, or else the index where value
		/// would keep the order; searching 4 in [1,3,5] moves lo to 2 and hi to 1, returning 2. The
		/// list must be sorted by the same comparer.
		/// </summary>
		public static int BinarySearchIndexOf<T>(this IList<T> list, T value, IComparer<T> comparer)
		{
			if (list == null)
			{
				throw new ArgumentNullException("list");
			}

			if (comparer == null)
			{
				throw new ArgumentNullException("comparer");
			}

			var lo = 0;
			var hi = list.Count - 1;
			while (lo <= hi)
			{
				// Midpoint taken this way so lo + hi cannot overflow int.
				var i = lo + ((hi - lo) >> 1);

				switch (Math.Sign(comparer.Compare(value, list[i])))
				{
					case 0:
						return i;

					case -1:
						hi = i - 1;
						break;

					case 1:
						lo = i + 1;
						break;

					default:
						break;
				}
			}

			return lo;
		}

		public static void AddSorted<T>(this IList<T> list, T item, IComparer<T> comparer)
		{
			if (list == null)
			{
				throw new ArgumentNullException("list");
			}

			if (comparer == null)
			{
				throw new ArgumentNullException("comparer");
			}

			var index = list.BinarySearchIndexOf(item, comparer);

			if (index == -1)
			{
				index = 0;
			}

			// On a match, the item goes in at that element's index, just before it.
			list.Insert(index, item);
		}

		public static int IndexOf<T>(this IList<T> list, Predicate<T> action)
		{
			if (list == null)
			{
				throw new ArgumentNullException("list");
			}

			if (action == null)
			{
				throw new ArgumentNullException("action");
			}

			for (var i = 0; i < list.Count; i++)
			{
				if (action(list[i]))
				{
					return i;
				}
			}

			return -1;
		}

		public static bool IsNullOrEmpty<T>(this ICollection<T> collection)
		{
			return collection == null || collection.Count == 0;
		}

		public static bool IsNullOrEmpty<T>(this T[] array)
		{
			return array == null || array.Length == 0;
		}

		public static void AddRange<T>(this ICollection<T> source, params T[] items)
		{
			if (source == null)
			{
				throw new ArgumentNullException("source");
			}

			if (items == null)
			{
				throw new ArgumentNullException("items");
			}

			foreach (var i in items)
			{
				source.Add(i);
			}
		}

		public static void AddRange<T>(this ICollection<T> source, IEnumerable<T> items)
		{
			if (source == null)
			{
				throw new ArgumentNullException("source");
			}

			if (items == null)
			{
				throw new ArgumentNullException("items");
			}

			foreach (var item in items)
			{
				source.Add(item);
			}
		}

		public static IEnumerable<T> CopyAndClear<T>(this ICollection<T> source)
		{
			if (source == null)
			{
				throw new ArgumentNullException("source");
			}

			// The array snapshot is taken before Clear, so the returned sequence keeps the items.
			var res = source.ToArray();
			source.Clear();
			return res;
		}

		public static IEnumerable<T> CopyAndClear<T>(this Queue<T> source)
		{
			if (source == null)
			{
				throw new ArgumentNullException("source");
			}

			var res = source.ToArray();
			source.Clear();

			return res;
		}

		public static HashSet<T> ToSet<T>(this IEnumerable<T> items)
		{
			if (items == null)
			{
				throw new ArgumentNullException("items");
			}

			return new HashSet<T>(items);
		}

		/// <summary>
		/// Batches share one enumerator, so they must be read in order; with batchSize 3, the items
		/// 1 to 7 give [1,2,3], [4,5,6], [7]. A batch left unread makes the next batch start right
		/// after its first item.
		/// </summary>
		public static IEnumerable<IEnumerable<T>> Batch<T>(this IEnumerable<T> source, int batchSize)
		{
			using(var enumerator = source.GetEnumerator())
				while(enumerator.MoveNext())
					yield return YieldBatchElements(enumerator, batchSize - 1);
		}

		/// <summary>
		/// Here batchSize counts the items after Current, so at most batchSize + 1 items come out.
		/// </summary>
		static IEnumerable<T> YieldBatchElements<T>(IEnumerator<T>source, int batchSize)
		{
			yield return source.Current;
			for(int i = 0; i < batchSize && source.MoveNext(); i++)
				yield return source.Current;
		}

		public static void Clear<T>(this BlockingCollection<T> source)
		{
			if (source == null)
			{
				throw new ArgumentNullException("source");
			}

			T value;

			// Removes items without blocking until TryTake finds none left.
			while (source.TryTake(out value))
			{
				//do nothing
			}
		}

		public static T[] CastToArray<T>(this IEnumerable<T> items)
		{
			if (items == null)
			{
				throw new ArgumentNullException("items");
			}

			// Gives back the same instance when items already is an array, otherwise a new copy.
			return (items as T[]) ?? items.ToArray();
		}

		/// <summary>
		/// Lazy: the action runs on each item only as the result is enumerated, and runs again on
		/// each re-enumeration.
		/// </summary>
		public static IEnumerable<T> DoForEach<T>(this IEnumerable<T> items, Action<T> action)
		{
			if (items == null)
			{
				throw new ArgumentNullException("items");
			}

			if (action == null)
			{
				throw new ArgumentNullException("action");
			}

			foreach (var item in items)
			{
				action(item);
				yield return item;
			}
		}

		public static IEnumerable<T> RemoveWhere<T>(this ICollection<T> collection, Func<T, bool> func)
		{
			if (collection == null)
			{
				throw new ArgumentNullException("collection");
			}

			if (func == null)
			{
				throw new ArgumentNullException("func");
			}

			// Matches are materialised first so the collection is not changed while Where
			// enumerates it.
			var forRemove = collection.Where(func).ToArray();

			foreach (var item in forRemove)
				collection.Remove(item);

			return forRemove;
		}

		public static T GetAndRemoveAt<T>(this IList<T> items, int index)
		{
			if (items == null)
			{
				throw new ArgumentNullException("items");
			}

			var item = items[index];
			items.RemoveAt(index);

			return item;
		}
	}
}
