/*
 * Base for collections that lock on a private SyncRoot and hand out an array snapshot, built once
 * by GetCacheItems under the lock and rebuilt after ClearCache.
 */
namespace Utils.Common.Collections.Synchronized
{
	public abstract class BaseCachedCollection<T>
	{
		readonly		SyncRoot _sync = new SyncRoot();
		private T[]			 _cache;

		protected abstract T[] GetCacheItems();

		protected BaseCachedCollection()
		{

		}

		public	object	SyncRoot	{ get { return _sync; } }

		/// <summary>
		/// Get Cache
		/// </summary>
		public	T[]		Cache
		{
			get
			{
				lock (this.SyncRoot)
					return _cache ?? (_cache = GetCacheItems());
			}
		}

		protected	void		ClearCache()
		{
			_cache = null;
		}
	}
}
