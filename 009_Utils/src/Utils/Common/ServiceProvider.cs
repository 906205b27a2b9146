/*
 * Keeps one registered instance per exact generic type T in a static dictionary shared by the
 * whole process. Registering a type twice, or unregistering a type that has no entry, throws
 * InvalidOperationException. Get throws when the lookup yields null, and TryGet returns the lookup
 * result as it is.
 */
using System;
using System.Collections.Generic;

using Utils.Common.Collections;

namespace Utils.Common
{
	public class ServiceProvider
	{
		#region Fields

		/// <summary>
		/// Keyed by typeof(T) at the call site, so a service registered as a concrete class is not
		/// found through an interface it implements.
		/// </summary>
		private static readonly Dictionary<Type, object> _dictionary = new Dictionary<Type, object>();

		#endregion

		#region Methods

		public static void Register<T>(T item)
		{
			if (item == null)
			{
				throw new ArgumentNullException("item");
			}

			Type type = typeof(T);
			if (_dictionary.ContainsKey(type))
			{
				throw new InvalidOperationException(string.Format("Provider is already registered for type {0}.", type));
			}
			else
			{
				_dictionary.Add(type, item);
			}
		}

		public static void UnRegister<T>()
		{
			Type type = typeof(T);
			if (_dictionary.ContainsKey(type))
			{
				_dictionary.Remove(type);
			}
			else
			{
				throw new InvalidOperationException(string.Format("Provider for type {0} is not registered for type.", type));
			}
		}

		public static T Get<T>()
		{
			Type type = typeof(T);
			// The lookup result is cast to T before the null test, so a stored null and an entry
			// that gives null are treated alike.
			T obj = (T)_dictionary.TryGetValue(type);
			if (obj == null)
			{
				throw new InvalidOperationException(string.Format("Provider for type {0} is not registered for type.", type));
			}
			else
			{
				return obj;
			}
		}

		public static T TryGet<T>()
		{
			return (T)_dictionary.TryGetValue(typeof(T));
		}

		#endregion
	}
}
