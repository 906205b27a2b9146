/*
 * Contracts for a collection exposing its lock object and for one exposing a cached array
 * snapshot.
 */
namespace Utils.Common.Collections.Synchronized
{
	public interface ISyncCollection<T>
	{
		object SyncRoot { get; }
	}
	public interface ICachedCollection<T> : System.Collections.Generic.ICollection<T>
	{
		/// <summary>
		/// Get Cache
		/// </summary>
		T[] Cache { get; }
	}
}
