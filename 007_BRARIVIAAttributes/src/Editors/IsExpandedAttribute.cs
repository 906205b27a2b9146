/*
 * A marker attribute with no data: only its presence on a property matters.
 */
namespace BRARIVIA.Attributes.Editors
{
	using System;

	[AttributeUsage(AttributeTargets.Property)]
	public class IsExpandedAttribute : Attribute
	{
	}
}
