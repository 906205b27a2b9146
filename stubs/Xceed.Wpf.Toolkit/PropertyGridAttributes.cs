// Stand-in for the Extended WPF Toolkit's property grid attributes (Xceed.Wpf.Toolkit); not the real library.
using System;

namespace Xceed.Wpf.Toolkit.PropertyGrid.Attributes
{
	/// <summary>Order of a property in the property grid.</summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
	public class PropertyOrderAttribute : Attribute
	{
		public PropertyOrderAttribute(int order)
		{
			Order = order;
		}

		public int Order { get; }
	}

	/// <summary>Shows a property's own properties as a nested grid.</summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Class, AllowMultiple = false)]
	public class ExpandableObjectAttribute : Attribute
	{
	}
}
