/*
 * A List wrapper whose members lock the inherited SyncRoot and whose writes reset the inherited
 * snapshot array, adding Sort and RemoveAll beyond IList. The inherited SyncRoot also serves
 * ISyncCollection, so the Sync extension helpers lock the same object as these members.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Utils.Common.Collections.Synchronized
{
	public class SyncList<T> : BaseCachedCollection<T>, IList<T>, ICachedCollection<T>, ISyncCollection<T>
	{
		readonly SyncRoot _sync = new SyncRoot();

		readonly List<T> _base = new List<T>();

		public SyncList()
		{
		}

		#region IEnumerable<T> Members

		public IEnumerator<T> GetEnumerator()
		{
			lock (this.SyncRoot)
				return new List<T>(_base).GetEnumerator();
		}

		#endregion

		#region IEnumerable Members

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		#endregion

		#region ICollection<T> Members

		public void Add(T item)
		{
			lock (this.SyncRoot)
				_base.Add(item);

			ClearCache();
		}

		public void Clear()
		{
			lock (this.SyncRoot)
				_base.Clear();

			ClearCache();
		}

		public bool Contains(T item)
		{
			lock (this.SyncRoot)
				return _base.Contains(item);
		}

		public void CopyTo(T[] array, int arrayIndex)
		{
			lock (this.SyncRoot)
				_base.CopyTo(array, arrayIndex);
		}

		/// <summary>
		/// Resets the snapshot even when the item wasn't found.
		/// </summary>
		public bool Remove(T item)
		{
			bool result;
			lock (this.SyncRoot)
				result = _base.Remove(item);

			ClearCache();

			return result;
		}

		public int Count
		{
			get { lock (this.SyncRoot) return _base.Count; }
		}

		public bool IsReadOnly
		{
			get { return false; }
		}

		#endregion

		#region IList<T> Members

		public int IndexOf(T item)
		{
			lock (this.SyncRoot)
				return _base.IndexOf(item);
		}

		/// <summary>
		/// An index below 0 or above Count throws from List.Insert before the snapshot reset runs.
		/// </summary>
		public void Insert(int index, T item)
		{
			lock (this.SyncRoot)
				_base.Insert(index, item);

			ClearCache();
		}

		public void RemoveAt(int index)
		{
			lock (this.SyncRoot)
				_base.RemoveAt(index);

			ClearCache();
		}

		public T this[int index]
		{
			get { lock (this.SyncRoot) return _base[index]; }
			set { lock (this.SyncRoot) _base[index] = value; ClearCache(); }
		}

		#endregion
		
		/// <summary>
		/// ToArray reads back through this list's locking members, re-entering the lock that Cache
		/// already holds.
		/// </summary>
		protected override T[] GetCacheItems()
		{
			return this.ToArray();
		}

		/// <summary>
		/// List.Sort is not stable, so equal items may change order.
		/// </summary>
		public void Sort(IComparer<T> comparer)
		{
			if (comparer == null) throw new ArgumentNullException("comparer");

			lock (this.SyncRoot)
				_base.Sort(comparer);

			ClearCache();
		}

		/// <summary>
		/// The count that List.RemoveAll returns is dropped, and the snapshot is reset regardless.
		/// </summary>
		public void RemoveAll(Predicate<T> predicate)
		{
			if (predicate == null) throw new ArgumentNullException("predicate");

			lock (this.SyncRoot)
				_base.RemoveAll(predicate);

			ClearCache();
		}
	}
}
