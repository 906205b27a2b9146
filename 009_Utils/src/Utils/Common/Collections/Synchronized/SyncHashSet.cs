/*
 * Wraps a HashSet using the default comparer so each member locks the inherited SyncRoot, and
 * reuses the base class's snapshot array. Set-changing operations and Clear reset the snapshot
 * after the lock, while Add and Remove do so only when the set actually changed. Enumeration hands
 * out an enumerator over a list copied under the lock, so iterating needs no lock and doesn't fail
 * when others write.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Utils.Common.Collections.Synchronized
{
	public class SyncHashSet<T> : BaseCachedCollection<T>, ISet<T>
	{
		readonly ISet<T> _base = new HashSet<T>();

		public SyncHashSet()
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

		#region ISet<T> Members

		public void UnionWith(IEnumerable<T> other)
		{
			lock (this.SyncRoot)
				_base.UnionWith(other);

			ClearCache();
		}

		public void IntersectWith(IEnumerable<T> other)
		{
			lock (this.SyncRoot)
				_base.IntersectWith(other);

			ClearCache();
		}

		public void ExceptWith(IEnumerable<T> other)
		{
			lock (this.SyncRoot)
				_base.ExceptWith(other);

			ClearCache();
		}

		public void SymmetricExceptWith(IEnumerable<T> other)
		{
			lock (this.SyncRoot)
				_base.SymmetricExceptWith(other);

			ClearCache();
		}

		/// <summary>
		/// Comparisons only read the set, so they leave the snapshot alone.
		/// </summary>
		public bool IsSubsetOf(IEnumerable<T> other)
		{
			lock (this.SyncRoot)
				return _base.IsSubsetOf(other);
		}

		public bool IsSupersetOf(IEnumerable<T> other)
		{
			lock (this.SyncRoot)
				return _base.IsSupersetOf(other);
		}

		public bool IsProperSupersetOf(IEnumerable<T> other)
		{
			lock (this.SyncRoot)
				return _base.IsProperSupersetOf(other);
		}

		public bool IsProperSubsetOf(IEnumerable<T> other)
		{
			lock (this.SyncRoot)
				return _base.IsProperSubsetOf(other);
		}

		public bool Overlaps(IEnumerable<T> other)
		{
			lock (this.SyncRoot)
				return _base.Overlaps(other);
		}

		public bool SetEquals(IEnumerable<T> other)
		{
			lock (this.SyncRoot)
				return _base.SetEquals(other);
		}

		/// <summary>
		/// HashSet.Add returns false for a duplicate, and in that case the snapshot stays valid.
		/// </summary>
		public bool Add(T item)
		{
			bool result;
			lock (this.SyncRoot)
				result = _base.Add(item);

			if (result)
				ClearCache();

			return result;
		}

		/// <summary>
		/// The interface form drops the result, so a duplicate is ignored without error.
		/// </summary>
		void ICollection<T>.Add(T item)
		{
			Add(item);
		}

		#endregion

		#region ICollection<T> Members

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

		public bool Remove(T item)
		{
			bool result;
			lock (this.SyncRoot)
				result = _base.Remove(item);

			if (result)
				ClearCache();

			return result;
		}

		public int Count
		{
			get { lock (this.SyncRoot) return _base.Count; }
		}

		public bool IsReadOnly
		{
			get { lock (this.SyncRoot) return _base.IsReadOnly; }
		}

		#endregion

		/// <summary>
		/// Called by Cache while it holds SyncRoot; ToArray reads through this set's own locking
		/// members, which re-enter that lock.
		/// </summary>
		protected override T[] GetCacheItems()
		{
			return this.ToArray();
		}
	}
}
