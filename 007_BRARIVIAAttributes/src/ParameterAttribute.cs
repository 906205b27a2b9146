/*
 * A property-only subclass of the base library's ParameterAttribute that adds no members.
 */
namespace BRARIVIA.Attributes
{
	using System;

	[AttributeUsage(AttributeTargets.Property)]
	public class ParameterAttribute : Utils.Common.Attributes.ParameterAttribute
	{
	}
}
