/*
 * Invokes Action delegates of zero to three arguments only when they are not null, so a callback
 * with no handlers is skipped instead of throwing.
 */
using System;

namespace Utils.Common
{
	/// <summary>
	/// Invoke a delegate that may be null.
	/// </summary>
	public static class DelegateExtensions
	{
		public static void SafeInvoke(this Action action) => action?.Invoke();

		public static void SafeInvoke<T>(this Action<T> action, T arg) => action?.Invoke(arg);

		public static void SafeInvoke<T1, T2>(this Action<T1, T2> action, T1 arg1, T2 arg2) => action?.Invoke(arg1, arg2);

		public static void SafeInvoke<T1, T2, T3>(this Action<T1, T2, T3> action, T1 arg1, T2 arg2, T3 arg3) => action?.Invoke(arg1, arg2, arg3);
	}
}
