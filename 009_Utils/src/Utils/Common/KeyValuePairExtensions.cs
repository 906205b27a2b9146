using System.Collections.Generic;

namespace Utils.Common
{
	public static class KeyValuePairExtensions
	{
		/// <summary>
		/// Lets <c>var (key, value) = pair</c> work on net48.
		/// </summary>
		public static void Deconstruct<TKey, TValue>(this KeyValuePair<TKey, TValue> pair, out TKey key, out TValue value)
		{
			key = pair.Key;
			value = pair.Value;
		}
	}
}
