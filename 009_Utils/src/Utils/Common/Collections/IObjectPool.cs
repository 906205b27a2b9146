namespace Utils.Common.Collections
{
	/// <summary>
	/// Pool of reusable items.
	/// </summary>
	public interface IObjectPool<T>
	{
		/// <summary>
		/// Takes an item from the pool (default when none is free).
		/// </summary>
		T Take();

		/// <summary>
		/// Gives an item back to the pool.
		/// </summary>
		void Return(T item);
	}
}
