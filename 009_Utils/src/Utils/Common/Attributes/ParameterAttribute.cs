using System;

namespace Utils.Common.Attributes
{
	/// <summary>
	/// Marks a property as a parameter.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class ParameterAttribute : Attribute
	{
	}
}
