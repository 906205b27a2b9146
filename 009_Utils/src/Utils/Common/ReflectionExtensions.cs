#region Using Directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using System.Reflection;

using Utils.Common.Attributes;
using Utils.Common.Localization;

using DisplayAttribute = System.ComponentModel.DataAnnotations.DisplayAttribute;

#endregion

namespace Utils.Common
{
	/// <summary>
	/// Extensions for reflection.
	/// </summary>
	public static class ReflectionExtensions
	{
		#region Methods

		[ThreadStatic]
		private static HashSet<object> _printing;

		[ThreadStatic]
		private static HashSet<Tuple<object, object>> _comparing;

		private sealed class ReferenceComparer : IEqualityComparer<object>
		{
			bool IEqualityComparer<object>.Equals(object x, object y) => ReferenceEquals(x, y);
			int IEqualityComparer<object>.GetHashCode(object obj) => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(obj);
		}

		private sealed class PairComparer : IEqualityComparer<Tuple<object, object>>
		{
			bool IEqualityComparer<Tuple<object, object>>.Equals(Tuple<object, object> x, Tuple<object, object> y) => ReferenceEquals(x.Item1, y.Item1) && ReferenceEquals(x.Item2, y.Item2);
			int IEqualityComparer<Tuple<object, object>>.GetHashCode(Tuple<object, object> pair) => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(pair.Item1) ^ System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(pair.Item2);
		}

		/// <summary>
		/// Convert object to string.
		/// </summary>
		/// <remarks>
		/// Required for debugging purposes. It is recommended to implement <see langword="ToString"/> for each type, which matters.
		/// </remarks>
		public static string ReflectionToString<T>(this T instance) where T : class
		{
			// A null instance prints as an empty string, so nested null values add nothing to the
			// parent's text.
			if (instance == null)
				return string.Empty;

			var type = instance.GetType();

			// Strings, enums and every value type print through their own ToString rather than
			// being walked property by property.
			if (IsSimpleType(type))
				return $"{instance}";

			var printing = _printing ?? (_printing = new HashSet<object>(new ReferenceComparer()));

			// An object already being printed higher up the graph prints as an empty string.
			if (!printing.Add(instance))
				return string.Empty;

			try
			{
				// Null-valued properties are dropped before formatting, so they never appear as
				// "Name: ".
				var props = type.GetProperties(BindingFlags.Instance | BindingFlags.Public).Where(p => p.GetValue(instance, null) != null)
					.Select(p =>
					{
						var typp = p.PropertyType;
						var valp = p.GetValue(instance, null);

						if (IsSimpleType(typp))
							return $"{p.Name}: {valp}";

						// A property that is neither simple nor enumerable is printed by recursing
						// into it; an object already on the current path prints as an empty string.
						var enumerable = valp as System.Collections.IEnumerable;

						if (enumerable == null)
							return p.Name + ": " + ReflectionToString(valp);

						var array = enumerable.Cast<object>().ToArray();
						// An empty collection yields null and is filtered out below, so it is
						// omitted rather than printed as "[]".
						return array.Length == 0 ? null : p.Name + ": [" + string.Join(", ", array.Select(ReflectionToString)) + "]";
					})
					.Where(s => s != null)
					.ToArray();

				// An object with no printable properties gives an empty string, not "{  }".
				return props.Length == 0 ? string.Empty : "{ " + string.Join(", ", props) + " }";
			}
			catch (Exception)
			{
				// Any exception from a property getter or from the nested formatting discards the
				// whole result and returns an empty string.
				return string.Empty;
			}
			finally
			{
				printing.Remove(instance);
			}
		}

		/// <summary>
		/// Deep compare two objects.
		/// </summary>
		public static bool ReflectionEquals<T>(this T first, T second) where T : class
		{
			// Two nulls are equal; exactly one null is unequal.
			if (first == null || second == null)
				return first == second;

			// Simple values, strings included, compare by content.
			if (first.GetType().IsSimpleType())
				return first.Equals(second);

			var firstArray = first as System.Collections.IEnumerable;
			var secondArray = second as System.Collections.IEnumerable;

			// Any two other enumerables are compared element by element in order, so
			// sequences of different runtime types but equal items count as equal.
			if (firstArray != null && secondArray != null)
			{
				var firstArr = firstArray.Cast<object>().ToArray();
				var secondArr = secondArray.Cast<object>().ToArray();

				if (firstArr.Length != secondArr.Length)
					return false;

				for (var i = 0; i < firstArr.Length; i++)
				{
					if (!ReflectionEquals(firstArr[i], secondArr[i]))
						return false;
				}

				return true;
			}

			var type = first.GetType();

			var comparing = _comparing ?? (_comparing = new HashSet<Tuple<object, object>>(new PairComparer()));
			var pair = Tuple.Create<object, object>(first, second);

			// A pair already being compared higher up the graph is treated as equal here.
			if (!comparing.Add(pair))
				return true;

			try
			{
				// Properties are read from the first object's runtime type; the second object must
				// expose properties with the same names, otherwise GetValue throws.
				foreach (var info in type.GetProperties(BindingFlags.Instance | BindingFlags.Public))
				{
					var propertyType = info.GetMemberType();

					var firstValue = type.GetProperty(info.Name)?.GetValue(first, null);
					var secondValue = type.GetProperty(info.Name)?.GetValue(second, null);

					if (IsSimpleType(propertyType))
					{
						// Simple values use Equals so that boxed values compare by content rather than
						// by reference.
						if (firstValue != secondValue && (firstValue == null || !firstValue.Equals(secondValue)))
							return false;
					}
					else if (!ReflectionEquals(firstValue, secondValue))
					{
						return false;
					}
				}

				return true;
			}
			finally
			{
				comparing.Remove(pair);
			}
		}

		private static Type GetMemberType(this MemberInfo member)
		{
			switch (member.MemberType)
			{
				case MemberTypes.Event:
					return ((EventInfo)member).EventHandlerType;
				case MemberTypes.Field:
					return ((FieldInfo)member).FieldType;
				case MemberTypes.Method:
					return ((MethodInfo)member).ReturnType;
				case MemberTypes.Property:
					return ((PropertyInfo)member).PropertyType;
				default:
					throw new ArgumentException(@"System.Reflection.MemberInfo must be if type EventInfo, FieldInfo, MethodInfo, or PropertyInfo");
			}
		}

		/// <summary>
		/// Every entry except string is a value type and already passes the IsValueType test;
		/// string also passes the type-code test.
		/// </summary>
		private static readonly Type[] _simpleTypes =
		{
			typeof(int),
			typeof(long),
			typeof(uint),
			typeof(string),
			typeof(bool),
			typeof(double),
			typeof(decimal),
			typeof(DateTime),
			typeof(DateTimeOffset),
			typeof(TimeSpan),
			typeof(Guid)
		};

		/// <summary>
		/// Determines whether type is a simple type.
		/// </summary>
		public static bool IsSimpleType(this Type type)
		{
			// Any type with a TypeCode other than Object, including enums and string, counts as
			// simple; Nullable<T> counts as simple through IsValueType.
			return
				type.IsValueType ||
				type.IsPrimitive ||
				_simpleTypes.Contains(type) ||
				Convert.GetTypeCode(type) != TypeCode.Object;
		}

		/// <summary>
		/// Get the name of the type of the specified object.
		/// </summary>
		public static string GetTypeName(this object value)
		{
			if (value == null)
				throw new ArgumentNullException(nameof(value));

			return value.GetType().Name;
		}

		/// <summary>
		/// Get the name of type.
		/// </summary>
		/// <param name="type">The type specified.</param>
		/// <param name="isAssemblyQualifiedName">Use full name check <see cref="Type.AssemblyQualifiedName"/>.</param>
		public static string GetTypeName(this Type type, bool isAssemblyQualifiedName = false)
		{
			if (type == null)
				throw new ArgumentNullException(nameof(type));

			// Without the flag the result is "Full.Type.Name,AssemblyName", without version,
			// culture or key, which is the two-part form that ToType can split.
			if (!isAssemblyQualifiedName)
				return type.FullName + "," + type.Assembly.GetName().Name;

			return type.AssemblyQualifiedName;
		}

		private static readonly Dictionary<string, Type> _types = new Dictionary<string, Type>();

		/// <summary>
		/// Get type by its name. Unlike <see cref="Type.GetType(string)"/> can load the assembly. Also opposite to <see cref="Type.GetType(string)"/> it matches type without assembly name part only those with version, culture and key.
		/// </summary>
		/// <param name="typeName">Type name or alias.</param>
		/// <returns>The type found.</returns>
		public static Type ToType(this string typeName)
		{
			if (typeName == null)
				throw new ArgumentNullException(nameof(typeName));

			Type type;

			// The lookup takes the same lock as the Add below, so it never runs during a write, and
			// two threads that both miss can't add the same key, which would make Add throw.
			lock (_types)
			{
				if (_types.TryGetValue(typeName, out type))
					return type;

				try
				{
					// ignoreCase is true; any exception from parsing or loading the name is
					// swallowed and the assembly fallback below is tried instead.
					type = Type.GetType(typeName, false, true);
				}
				catch
				{
				}

				if (type == null)
				{
					// "sys." is removed anywhere in the name. Only a "Type,Assembly" pair is
					// handled: "A.B,MyAsm" splits into "A.B" and "MyAsm", while a name with
					// version or culture parts gives more than two parts and skips this branch.
					var parts = typeName.Replace("sys.", string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

					// with assembly name defined
					if (parts.Length == 2)
					{
						// check whether it is already loaded in current domain
						var asm = AppDomain.CurrentDomain.GetAssemblies()
							.FirstOrDefault(a =>
							{
								// Only the simple assembly name is matched, so any loaded version
								// is accepted.
								var name = a.GetName();
								return name.Name == parts[1];
							}) ?? Assembly.Load(parts[1]);	// otherwise load it

						if (asm != null)
							type = asm.GetType(parts[0]);
					}
				}

				// Failed lookups are not cached, so each later call with the same name searches
				// again.
				if (type == null)
					throw new ArgumentException($"Cannot find type {typeName}. Please ensure it implements IStrategy and its assembly is loaded.", nameof(typeName));

				_types.Add(typeName, type);
			}

			return type;
		}

		/// <summary>
		/// Get path to assembly.
		/// </summary>
		/// <param name="assembly">The assembly instance.</param>
		public static string GetPath(this Assembly assembly)
		{
			if (assembly == null)
				throw new ArgumentNullException(nameof(assembly));

			return Path.GetDirectoryName(GetFileName(assembly));
		}

		/// <summary>
		/// Get file name to assembly.
		/// </summary>
		/// <param name="assembly">The assembly instance.</param>
		public static string GetFileName(this Assembly assembly)
		{
			if (assembly == null)
				throw new ArgumentNullException(nameof(assembly));

			// CodeBase is used instead of Location so that, under shadow copying, the path points
			// to the original file rather than the copy.
			return assembly.CodeBase.GetPathFromUri();	// fix for shadow copies https://connect.microsoft.com/VisualStudio/feedback/details/636119/system-reflection-assembly-codebase-and-location-ignores-shadowcopyfiles
		}

		/// <summary>
		/// Get local path from URI.
		/// </summary>
		/// <param name="uriString">URI.</param>
		/// <returns>Local path.</returns>
		public static string GetPathFromUri(this string uriString)
		{
			try
			{
				// The query and fragment are joined back onto the path because a file name
				// containing '#' or '?' would otherwise be split off into those parts.
				var uri = new Uri(Uri.EscapeUriString(uriString));
				return Path.GetFullPath(Uri.UnescapeDataString(uri.AbsolutePath) + Uri.UnescapeDataString(uri.Query) + Uri.UnescapeDataString(uri.Fragment));
			}
			catch (Exception ex)
			{
				throw new Exception("Error parsing URI " + uriString + ": " + ex.Message, ex);
			}
		}

		/// <summary>
		/// Get a resource URI from the specified <paramref name="type"/> assembly.
		/// </summary>
		/// <param name="type">The type, specifying the needed assembly.</param>
		/// <param name="name">The name of the resource.</param>
		/// <returns>Resource URI.</returns>
		public static Uri GetResourceUri(this Type type, string name)
		{
			if (type == null)
				throw new ArgumentNullException(nameof(type));

			if (StringExtensions.IsNullOrEmpty(name))
				throw new ArgumentNullException(nameof(name));

			return type.Assembly.GetResourceUri(name);
		}

		private static Uri GetResourceUri(this Assembly assembly, string name)
		{
			if (assembly == null)
				throw new ArgumentNullException(nameof(assembly));

			if (StringExtensions.IsNullOrEmpty(name))
				throw new ArgumentNullException(nameof(name));

			// The assembly's simple name is the part of FullName before the first comma, giving a
			// pack-style relative URI such as "/MyAsm;component/Images/logo.png".
			return new Uri("/" + assembly.FullName.Substring(0, assembly.FullName.IndexOf(',')) + ";component/" + name, UriKind.Relative);
		}

		/// <summary>
		/// Get reflection attribute of the specified type.
		/// </summary>
		/// <typeparam name="T">Type of attribute.</typeparam>
		/// <param name="type">The type, containing attribute.</param>
		/// <returns><see cref="Attribute"/> instance.</returns>
		public static T GetAttribute<T>(this Type type)
		{
			if (type == null)
				throw new ArgumentNullException(nameof(type));

			return type.GetCustomAttributes(typeof(T), true).OfType<T>().FirstOrDefault();
		}

		/// <summary>
		/// Get reflection attribute of the specified type.
		/// </summary>
		/// <typeparam name="T">Type of attribute.</typeparam>
		/// <param name="info">The member, containing attribute.</param>
		/// <returns><see cref="Attribute"/> instance.</returns>
		public static T GetAttribute<T>(this MemberInfo info)
		{
			if (info == null)
				throw new ArgumentNullException(nameof(info));

			return info.GetCustomAttributes(typeof(T), true).OfType<T>().FirstOrDefault();
		}

		/// <summary>
		/// Get all reflection attributes of the specified type <typeparamref name="T"/>.
		/// </summary>
		/// <typeparam name="T">The type of attribute.</typeparam>
		/// <param name="info">Member <see cref="MemberInfo"/> containing the attributes.</param>
		/// <returns>All the attributes, existing in the member.</returns>
		public static IEnumerable<T> GetAttributes<T>(this MemberInfo info)
		{
			if (info == null)
				throw new ArgumentNullException(nameof(info));

			// The result is an array, so every call reflects over the attributes once.
			return info.GetCustomAttributes(typeof(T), true).OfType<T>().ToArray();
		}

		/// <summary>
		/// Get display name for the given <paramref name="type"/>.
		/// </summary>
		/// <param name="type">The type, having display name.</param>
		/// <returns>Entity display name.</returns>
		public static string GetDisplayName(this Type type)
		{
			if (type == null)
				throw new ArgumentNullException(nameof(type));

			var displayNameAttr = GetAttribute<DisplayNameAttribute>(type);
			return displayNameAttr == null ? type.Name : displayNameAttr.DisplayName;
		}

		/// <summary>
		/// Get description for the given <paramref name="type"/>.
		/// </summary>
		/// <param name="type">The type, having description.</param>
		/// <returns>Entity description.</returns>
		public static string GetDescription(this Type type)
		{
			if (type == null)
				throw new ArgumentNullException(nameof(type));

			var descriptionAttr = GetAttribute<DescriptionAttribute>(type);
			return descriptionAttr == null ? string.Empty : descriptionAttr.Description;
		}

		/// <summary>
		/// Get category for the given <paramref name="type"/>.
		/// </summary>
		public static string GetCategory(this Type type)
		{
			if (type == null)
				throw new ArgumentNullException(nameof(type));

			var categoryAttr = GetAttribute<CategoryAttribute>(type);
			return categoryAttr == null ? string.Empty : categoryAttr.Category;
		}

		/// <summary>
		/// Get logo URI for the given <paramref name="type"/>.
		/// </summary>
		/// <param name="type">The type, having logo.</param>
		/// <returns>Logo URI.</returns>
		public static Uri GetLogoUri(this Type type)
		{
			if (type == null)
				throw new ArgumentNullException(nameof(type));

			var logoAttr = GetAttribute<LogoAttribute>(type);
			// The logo path is resolved as a resource of the type's own assembly.
			return logoAttr == null ? null : type.GetResourceUri(logoAttr.Path);
		}

		/// <summary>
		/// Returns the display name for <see cref="Enum"/> value.
		/// </summary>
		/// <param name="value"><see cref="Enum"/> value.</param>
		/// <returns>Display name.</returns>
		public static string GetDisplayName(this Enum value)
		{
			var strValue = value.ToString();
			// A combined flags value or an undefined number has no field with that name and falls
			// back to the plain ToString text.
			var field = value.GetType().GetField(strValue);

			if (field == null)
				return strValue;

			var displayAttr = GetAttribute<DisplayAttribute>(field);

			if (displayAttr != null)
				return displayAttr.GetName() ?? strValue;

			var local = GetAttribute<LocalizedDisplayNameAttribute>(field);
			return local != null ? local.DisplayName : strValue;
		}

		/// <summary>
		/// Get help URL for the given <paramref name="type"/>.
		/// </summary>
		/// <param name="type">The type, having help URL.</param>
		/// <returns>Help URL.</returns>
		public static string GetHelpLink(this Type type)
		{
			if (type == null)
				throw new ArgumentNullException(nameof(type));

			var helpLinkAttr = GetAttribute<HelpLinkAttribute>(type);
			return helpLinkAttr == null ? null : helpLinkAttr.Url;
		}

		/// <summary>
		/// Get display name for the given <paramref name="member"/>.
		/// </summary>
		/// <param name="member">The member, having display name.</param>
		/// <returns>Member display name.</returns>
		public static string GetDisplayName(this MemberInfo member)
		{
			if (member == null)
				throw new ArgumentNullException(nameof(member));

			// Attribute order decides which of DisplayAttribute and DisplayNameAttribute wins when
			// both are present; a DisplayAttribute without a Name returns null, not the member
			// name.
			foreach (var attr in member.GetCustomAttributes(true))
			{
				DisplayAttribute displayAttr;

				if ((displayAttr = attr as DisplayAttribute) != null)
					return displayAttr.GetName();

				DisplayNameAttribute displayNameAttr;

				if ((displayNameAttr = attr as DisplayNameAttribute) != null)
					return displayNameAttr.DisplayName;
			}

			return member.Name;
		}

		/// <summary>
		/// Get group name for the given <paramref name="member"/>.
		/// </summary>
		/// <param name="member">The member, having group name.</param>
		/// <returns>Group name.</returns>
		public static string GetCategory(this MemberInfo member)
		{
			if (member == null)
				throw new ArgumentNullException(nameof(member));

			foreach (var attr in member.GetCustomAttributes(true))
			{
				DisplayAttribute displayAttr;

				// A DisplayAttribute found first returns its GroupName even when it is null, and
				// any CategoryAttribute after it is not used.
				if ((displayAttr = attr as DisplayAttribute) != null)
					return displayAttr.GetGroupName();

				CategoryAttribute categoryAttr;

				if ((categoryAttr = attr as CategoryAttribute) != null)
					return categoryAttr.Category;
			}

			return null;
		}

		/// <summary>
		/// Get description text for the given <paramref name="member"/>.
		/// </summary>
		/// <param name="member">The member, having description.</param>
		/// <returns>Member description.</returns>
		public static string GetDescription(this MemberInfo member)
		{
			if (member == null)
				throw new ArgumentNullException(nameof(member));

			foreach (var attr in member.GetCustomAttributes(true))
			{
				DisplayAttribute displayAttr;

				// The same rule applies here: a DisplayAttribute without a Description returns
				// null and hides a DescriptionAttribute that follows it.
				if ((displayAttr = attr as DisplayAttribute) != null)
					return displayAttr.GetDescription();

				DescriptionAttribute descriptionAttr;

				if ((descriptionAttr = attr as DescriptionAttribute) != null)
					return descriptionAttr.Description;
			}

			return null;
		}

		#endregion
	}
}
