/*
 * Describes a combo-box editor for a property, whose items come either from a fixed list or from
 * an enumerable type built on request. GetItemsSource returns the fixed list when it is set.
 * Otherwise it builds the source type by reflection, preferring a one-parameter constructor that
 * accepts the given instance and falling back to a parameterless one.
 */
namespace BRARIVIA.Attributes.Editors
{
	using System;
	using System.Collections;
	using System.Linq;
	using System.Reflection;
	using Utils.Common.Logging;

	[AttributeUsage(AttributeTargets.Property)]
	public class ComboBoxEditorAttribute : Attribute
	{
		/// <summary>
		/// Set only by the Type constructor; it stays null when a fixed list is given.
		/// </summary>
		private readonly Type typeSource;

		public ComboBoxEditorAttribute(params object[] itemsSource)
		{
			this.ItemsSource = itemsSource;
		}

		public ComboBoxEditorAttribute(Type typeSource)
		{
			if (typeSource == null)
			{
				throw new ArgumentNullException(nameof(typeSource));
			}

			if (!typeof(IEnumerable).IsAssignableFrom(typeSource))
			{
				throw new ArgumentException("The type source is not of type: " + typeof(IEnumerable).FullName, nameof(typeSource));
			}

			// Only checks that some constructor takes one parameter or none (GenerateItemsSource's
			// fallback); the exact one-argument match against the instance happens there later.
			if (!typeSource.GetConstructors().Any(x => x.GetParameters().Length <= 1))
			{
				throw new ArgumentException(
					"Provided type of type source, do not contain a constructor, which takes a instance of the containing type.",
					nameof(typeSource));
			}

			this.typeSource = typeSource;
		}

		public string DisplayMember { get; set; }

		public string ValueMember { get; set; }

		public object[] ItemsSource { get; set; }

		public bool IsTextEditable { get; set; }

		public bool AutoComplete { get; set; }

		public IEnumerable GetItemsSource(object instance)
		{
			IEnumerable items = this.ItemsSource;
			// Only a null ItemsSource falls through to reflection. The params constructor called
			// with no arguments stores an empty array, which is returned as is.
			return items ?? this.GenerateItemsSource(instance, this.typeSource);
		}

		private IEnumerable GenerateItemsSource(object instance, Type source)
		{
			ConstructorInfo[] constructors = source.GetConstructors();
			ConstructorInfo constructor = constructors.FirstOrDefault(x =>
			{
				ParameterInfo[] parameters = x.GetParameters();
				// IsInstanceOfType is false for a null instance, so a null instance can only use
				// the parameterless constructor.
				return parameters.Length == 1 && parameters[0].ParameterType.IsInstanceOfType(instance);
			}) ?? constructors.FirstOrDefault(x => x.GetParameters().Length == 0);

			if (constructor == null)
			{
				LoggerHelper.LogWarn(this, "No suitable constructor found to create the items source.");
				return Enumerable.Empty<object>();
			}

			// The instance is passed only to the one-parameter match; the parameterless
			// constructor gets null arguments.
			object[] arguments = constructor.GetParameters().Any() ? new[] { instance } : null;
			IEnumerable items = constructor.Invoke(arguments) as IEnumerable;
			return items ?? Enumerable.Empty<object>();
		}
	}
}
